using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace SellaTra.Presentation.Controls;

/// <summary>
/// The machine's deviation from the tunnel axis seen along the axis: a target cross with rings,
/// the front point (X1, Y1; filled) and the tail point (X2, Y2; hollow) in mm, joined by a line.
/// Positive X is right, positive Y up; the outer ring is Range mm (points beyond sit on it).
/// </summary>
public class DeviationTBMControl : Control
{
    public static readonly StyledProperty<double> X1Property = AvaloniaProperty.Register<DeviationTBMControl, double>(nameof(X1));
    public static readonly StyledProperty<double> Y1Property = AvaloniaProperty.Register<DeviationTBMControl, double>(nameof(Y1));
    public static readonly StyledProperty<double> X2Property = AvaloniaProperty.Register<DeviationTBMControl, double>(nameof(X2));
    public static readonly StyledProperty<double> Y2Property = AvaloniaProperty.Register<DeviationTBMControl, double>(nameof(Y2));

    /// <summary>Deviation (mm) at the outer ring.</summary>
    public static readonly StyledProperty<double> RangeProperty = AvaloniaProperty.Register<DeviationTBMControl, double>(nameof(Range), 100);

    public static readonly StyledProperty<IBrush?> LineBrushProperty =
        AvaloniaProperty.Register<DeviationTBMControl, IBrush?>(nameof(LineBrush), Brushes.Gray);

    public static readonly StyledProperty<IBrush?> FrontBrushProperty =
        AvaloniaProperty.Register<DeviationTBMControl, IBrush?>(nameof(FrontBrush), new ImmutableSolidColorBrush(Color.Parse("#FBD73B")));

    public static readonly StyledProperty<IBrush?> TailBrushProperty =
        AvaloniaProperty.Register<DeviationTBMControl, IBrush?>(nameof(TailBrush), new ImmutableSolidColorBrush(Color.Parse("#2E86DE")));

    static DeviationTBMControl()
    {
        AffectsRender<DeviationTBMControl>(X1Property, Y1Property, X2Property, Y2Property, RangeProperty, LineBrushProperty, FrontBrushProperty, TailBrushProperty);
    }

    public double X1 { get => GetValue(X1Property); set => SetValue(X1Property, value); }
    public double Y1 { get => GetValue(Y1Property); set => SetValue(Y1Property, value); }
    public double X2 { get => GetValue(X2Property); set => SetValue(X2Property, value); }
    public double Y2 { get => GetValue(Y2Property); set => SetValue(Y2Property, value); }
    public double Range { get => GetValue(RangeProperty); set => SetValue(RangeProperty, value); }
    public IBrush? LineBrush { get => GetValue(LineBrushProperty); set => SetValue(LineBrushProperty, value); }
    public IBrush? FrontBrush { get => GetValue(FrontBrushProperty); set => SetValue(FrontBrushProperty, value); }
    public IBrush? TailBrush { get => GetValue(TailBrushProperty); set => SetValue(TailBrushProperty, value); }

    public override void Render(DrawingContext context)
    {
        var radius = Math.Min(Bounds.Width, Bounds.Height) / 2 - 8;
        if (radius <= 0 || Range <= 0) return;
        var center = new Point(Bounds.Width / 2, Bounds.Height / 2);
        var thin = new Pen(LineBrush, 1);

        foreach (var share in new[] { 1.0, 0.5 }) context.DrawEllipse(null, thin, center, radius * share, radius * share);
        context.DrawLine(thin, new Point(center.X - radius, center.Y), new Point(center.X + radius, center.Y));
        context.DrawLine(thin, new Point(center.X, center.Y - radius), new Point(center.X, center.Y + radius));
        var label = new FormattedText($"{Range.ToString("0", CultureInfo.CurrentCulture)} mm", CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight, Typeface.Default, 10, LineBrush);
        context.DrawText(label, new Point(center.X + 2, center.Y - radius));

        var front = ToScreen(center, radius, X1, Y1);
        var tail = ToScreen(center, radius, X2, Y2);
        context.DrawLine(new Pen(LineBrush, 2), tail, front);
        context.DrawEllipse(null, new Pen(TailBrush, 3), tail, 6, 6);
        context.DrawEllipse(FrontBrush, null, front, 6, 6);
    }

    private Point ToScreen(Point center, double radius, double x, double y)
    {
        var length = Math.Sqrt(x * x + y * y);
        var scale = length > Range ? Range / length : 1;
        return new Point(center.X + x * scale / Range * radius, center.Y - y * scale / Range * radius);
    }
}
