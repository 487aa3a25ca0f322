using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace SellaTra.Presentation.Controls;

/// <summary>
/// A round gauge: a 270° track (PrimaryBrush) open at the bottom, the value as an arc from
/// Minimum (ValueBrush) or, with IsPointView, as a dot on the track; a WarningBrush tick at
/// WarningValue when WarningEnabled, a TextBrush tick at NominalValue, and the value with its unit
/// in the middle. Marks outside Minimum..Maximum are not drawn; the value is drawn clamped to it.
/// </summary>
public class CustomGaugeControl : Control
{
    private const double StartAngle = 135;
    private const double SweepAngle = 270;

    public static readonly StyledProperty<double> ValueProperty =
        AvaloniaProperty.Register<CustomGaugeControl, double>(nameof(Value));

    public static readonly StyledProperty<double> MinimumProperty =
        AvaloniaProperty.Register<CustomGaugeControl, double>(nameof(Minimum));

    public static readonly StyledProperty<double> MaximumProperty =
        AvaloniaProperty.Register<CustomGaugeControl, double>(nameof(Maximum), 100);

    public static readonly StyledProperty<string> UnitProperty =
        AvaloniaProperty.Register<CustomGaugeControl, string>(nameof(Unit), string.Empty);

    public static readonly StyledProperty<double> StrokeSizeProperty =
        AvaloniaProperty.Register<CustomGaugeControl, double>(nameof(StrokeSize), 14);

    public static readonly StyledProperty<double> TextSizeProperty =
        AvaloniaProperty.Register<CustomGaugeControl, double>(nameof(TextSize), 16);

    public static readonly StyledProperty<IBrush?> TextBrushProperty =
        AvaloniaProperty.Register<CustomGaugeControl, IBrush?>(nameof(TextBrush), Brushes.White);

    public static readonly StyledProperty<IBrush?> PrimaryBrushProperty =
        AvaloniaProperty.Register<CustomGaugeControl, IBrush?>(nameof(PrimaryBrush), Brushes.LightGray);

    public static readonly StyledProperty<IBrush?> ValueBrushProperty =
        AvaloniaProperty.Register<CustomGaugeControl, IBrush?>(nameof(ValueBrush), Brushes.Green);

    public static readonly StyledProperty<IBrush?> WarningBrushProperty =
        AvaloniaProperty.Register<CustomGaugeControl, IBrush?>(nameof(WarningBrush), Brushes.Red);

    public static readonly StyledProperty<bool> WarningEnabledProperty =
        AvaloniaProperty.Register<CustomGaugeControl, bool>(nameof(WarningEnabled));

    public static readonly StyledProperty<double> WarningValueProperty =
        AvaloniaProperty.Register<CustomGaugeControl, double>(nameof(WarningValue));

    public static readonly StyledProperty<double> NominalValueProperty =
        AvaloniaProperty.Register<CustomGaugeControl, double>(nameof(NominalValue));

    public static readonly StyledProperty<bool> IsPointViewProperty =
        AvaloniaProperty.Register<CustomGaugeControl, bool>(nameof(IsPointView));

    /// <summary>Fill of the gauge's disc behind track and text.</summary>
    public static readonly StyledProperty<IBrush?> BackgroundColorProperty =
        AvaloniaProperty.Register<CustomGaugeControl, IBrush?>(nameof(BackgroundColor));

    static CustomGaugeControl()
    {
        AffectsRender<CustomGaugeControl>(ValueProperty, MinimumProperty, MaximumProperty, UnitProperty, StrokeSizeProperty,
            TextSizeProperty, TextBrushProperty, PrimaryBrushProperty, ValueBrushProperty, WarningBrushProperty,
            WarningEnabledProperty, WarningValueProperty, NominalValueProperty, IsPointViewProperty, BackgroundColorProperty);
    }

    public double Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public double Minimum { get => GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
    public double Maximum { get => GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
    public string Unit { get => GetValue(UnitProperty); set => SetValue(UnitProperty, value); }
    public double StrokeSize { get => GetValue(StrokeSizeProperty); set => SetValue(StrokeSizeProperty, value); }
    public double TextSize { get => GetValue(TextSizeProperty); set => SetValue(TextSizeProperty, value); }
    public IBrush? TextBrush { get => GetValue(TextBrushProperty); set => SetValue(TextBrushProperty, value); }
    public IBrush? PrimaryBrush { get => GetValue(PrimaryBrushProperty); set => SetValue(PrimaryBrushProperty, value); }
    public IBrush? ValueBrush { get => GetValue(ValueBrushProperty); set => SetValue(ValueBrushProperty, value); }
    public IBrush? WarningBrush { get => GetValue(WarningBrushProperty); set => SetValue(WarningBrushProperty, value); }
    public bool WarningEnabled { get => GetValue(WarningEnabledProperty); set => SetValue(WarningEnabledProperty, value); }
    public double WarningValue { get => GetValue(WarningValueProperty); set => SetValue(WarningValueProperty, value); }
    public double NominalValue { get => GetValue(NominalValueProperty); set => SetValue(NominalValueProperty, value); }
    public bool IsPointView { get => GetValue(IsPointViewProperty); set => SetValue(IsPointViewProperty, value); }
    public IBrush? BackgroundColor { get => GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }

    /// <summary>200 × 200 unless the layout gives less (or a size is set).</summary>
    protected override Size MeasureOverride(Size availableSize) =>
        new(Math.Min(200, availableSize.Width), Math.Min(200, availableSize.Height));

    public override void Render(DrawingContext context)
    {
        var size = Math.Min(Bounds.Width, Bounds.Height);
        var radius = size / 2 - StrokeSize / 2 - 2;
        if (radius <= 0 || Maximum <= Minimum) return;
        var center = new Point(Bounds.Width / 2, Bounds.Height / 2);

        if (BackgroundColor is { } background) context.DrawEllipse(background, null, center, size / 2, size / 2);
        context.DrawGeometry(null, new Pen(PrimaryBrush, StrokeSize, lineCap: PenLineCap.Round), Arc(center, radius, Minimum, Maximum));

        var value = Math.Clamp(Value, Minimum, Maximum);
        if (IsPointView)
            context.DrawEllipse(ValueBrush, null, PointAt(center, radius, value), StrokeSize / 2 + 2, StrokeSize / 2 + 2);
        else if (value > Minimum)
            context.DrawGeometry(null, new Pen(ValueBrush, StrokeSize, lineCap: PenLineCap.Round), Arc(center, radius, Minimum, value));

        if (WarningEnabled && InRange(WarningValue)) DrawTick(context, center, radius, WarningValue, WarningBrush);
        if (InRange(NominalValue) && NominalValue != Minimum) DrawTick(context, center, radius, NominalValue, TextBrush);

        var text = new FormattedText($"{Value.ToString("0.#", CultureInfo.CurrentCulture)} {Unit}".Trim(), CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight, Typeface.Default, TextSize, TextBrush);
        context.DrawText(text, new Point(center.X - text.Width / 2, center.Y - text.Height / 2));
    }

    private bool InRange(double value) => value >= Minimum && value <= Maximum;

    private double AngleOf(double value) => StartAngle + SweepAngle * (value - Minimum) / (Maximum - Minimum);

    private Point PointAt(Point center, double radius, double value)
    {
        var radians = AngleOf(value) * Math.PI / 180;
        return new Point(center.X + radius * Math.Cos(radians), center.Y + radius * Math.Sin(radians));
    }

    private Geometry Arc(Point center, double radius, double from, double to)
    {
        var geometry = new StreamGeometry();
        using var ctx = geometry.Open();
        ctx.BeginFigure(PointAt(center, radius, from), false);
        ctx.ArcTo(PointAt(center, radius, to), new Size(radius, radius), 0, AngleOf(to) - AngleOf(from) > 180, SweepDirection.Clockwise);
        ctx.EndFigure(false);
        return geometry;
    }

    private void DrawTick(DrawingContext context, Point center, double radius, double value, IBrush? brush)
    {
        var radians = AngleOf(value) * Math.PI / 180;
        var inner = radius - StrokeSize;
        var outer = radius + StrokeSize / 2 + 2;
        context.DrawLine(new Pen(brush, 3),
            new Point(center.X + inner * Math.Cos(radians), center.Y + inner * Math.Sin(radians)),
            new Point(center.X + outer * Math.Cos(radians), center.Y + outer * Math.Sin(radians)));
    }
}
