using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace SellaTra.Presentation.Controls;

/// <summary>
/// An attitude indicator: sky over earth in a circle, the horizon tilted by Roll (degrees,
/// positive turns the machine clockwise, so the horizon turns the other way) and shifted by Pitch
/// (degrees; the full radius is 30°), under a fixed machine symbol in ArrowColor.
/// </summary>
public class GyroscopeControl : Control
{
    /// <summary>Pitch (degrees) that moves the horizon by the whole radius.</summary>
    private const double PitchAtRadius = 30;

    public static readonly StyledProperty<IBrush?> SkyColorProperty =
        AvaloniaProperty.Register<GyroscopeControl, IBrush?>(nameof(SkyColor), Brushes.LightBlue);

    public static readonly StyledProperty<IBrush?> EarthColorProperty =
        AvaloniaProperty.Register<GyroscopeControl, IBrush?>(nameof(EarthColor), Brushes.SaddleBrown);

    public static readonly StyledProperty<IBrush?> HorizonColorProperty =
        AvaloniaProperty.Register<GyroscopeControl, IBrush?>(nameof(HorizonColor), Brushes.White);

    public static readonly StyledProperty<IBrush?> ArrowColorProperty =
        AvaloniaProperty.Register<GyroscopeControl, IBrush?>(nameof(ArrowColor), Brushes.Yellow);

    public static readonly StyledProperty<double> RollProperty =
        AvaloniaProperty.Register<GyroscopeControl, double>(nameof(Roll));

    public static readonly StyledProperty<double> PitchProperty =
        AvaloniaProperty.Register<GyroscopeControl, double>(nameof(Pitch));

    static GyroscopeControl()
    {
        AffectsRender<GyroscopeControl>(SkyColorProperty, EarthColorProperty, HorizonColorProperty, ArrowColorProperty, RollProperty, PitchProperty);
    }

    public IBrush? SkyColor { get => GetValue(SkyColorProperty); set => SetValue(SkyColorProperty, value); }
    public IBrush? EarthColor { get => GetValue(EarthColorProperty); set => SetValue(EarthColorProperty, value); }
    public IBrush? HorizonColor { get => GetValue(HorizonColorProperty); set => SetValue(HorizonColorProperty, value); }
    public IBrush? ArrowColor { get => GetValue(ArrowColorProperty); set => SetValue(ArrowColorProperty, value); }
    public double Roll { get => GetValue(RollProperty); set => SetValue(RollProperty, value); }
    public double Pitch { get => GetValue(PitchProperty); set => SetValue(PitchProperty, value); }

    public override void Render(DrawingContext context)
    {
        var radius = Math.Min(Bounds.Width, Bounds.Height) / 2;
        if (radius <= 0) return;
        var center = new Point(Bounds.Width / 2, Bounds.Height / 2);
        var circle = new EllipseGeometry(new Rect(center.X - radius, center.Y - radius, radius * 2, radius * 2));

        using (context.PushGeometryClip(circle))
        {
            context.DrawGeometry(SkyColor, null, circle);
            var shift = Math.Clamp(Pitch / PitchAtRadius, -1, 1) * radius;
            var turn = Matrix.CreateTranslation(-center.X, -center.Y) * Matrix.CreateRotation(-Roll * Math.PI / 180) * Matrix.CreateTranslation(center.X, center.Y);
            using (context.PushTransform(turn))
            {
                var horizon = center.Y + shift;
                context.DrawRectangle(EarthColor, null, new Rect(center.X - radius * 2, horizon, radius * 4, radius * 2));
                context.DrawLine(new Pen(HorizonColor, 2), new Point(center.X - radius * 2, horizon), new Point(center.X + radius * 2, horizon));
            }
        }

        var pen = new Pen(ArrowColor, Math.Max(2, radius / 25), lineCap: PenLineCap.Round);
        context.DrawLine(pen, new Point(center.X - radius * 0.6, center.Y), new Point(center.X - radius * 0.2, center.Y));
        context.DrawLine(pen, new Point(center.X + radius * 0.2, center.Y), new Point(center.X + radius * 0.6, center.Y));
        context.DrawLine(pen, new Point(center.X - radius * 0.2, center.Y), new Point(center.X, center.Y + radius * 0.12));
        context.DrawLine(pen, new Point(center.X, center.Y + radius * 0.12), new Point(center.X + radius * 0.2, center.Y));
        context.DrawGeometry(null, new Pen(HorizonColor, 2), circle);
    }
}
