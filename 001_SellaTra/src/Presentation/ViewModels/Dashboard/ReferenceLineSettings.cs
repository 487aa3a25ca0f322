using CommunityToolkit.Mvvm.ComponentModel;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using SkiaSharp;

namespace SellaTra.Presentation.ViewModels.Dashboard;

/// <summary>
/// Represents configurable settings for a reference line on the chart.
/// </summary>
public partial class ReferenceLineSettings : ObservableObject
{
    /// <summary>
    /// Gets the available axis targets for reference lines.
    /// </summary>
    public List<string> AvailableAxes => AvailableAxesStatic;

    /// <summary>
    /// Static list of available axes (must be static for x:Static binding).
    /// </summary>
    public static readonly List<string> AvailableAxesStatic = new() { "left", "right" };

    /// <summary>
    /// Gets or sets the axis ID this reference line is attached to ("left" or "right").
    /// </summary>
    [ObservableProperty]
    private string _axis = "left";

    /// <summary>
    /// Gets or sets the Y-axis value for the reference line.
    /// </summary>
    [ObservableProperty]
    private double _value;

    /// <summary>
    /// Gets or sets the display label for the reference line.
    /// </summary>
    [ObservableProperty]
    private string _label = string.Empty;

    /// <summary>
    /// Gets or sets the stroke color as a hex string.
    /// </summary>
    [ObservableProperty]
    private string _strokeColor = "#FF0000";

    /// <summary>
    /// Gets or sets the stroke thickness in pixels.
    /// </summary>
    [ObservableProperty]
    private float _strokeThickness = 2f;

    /// <summary>
    /// Gets or sets whether the reference line is enabled for rendering.
    /// </summary>
    [ObservableProperty]
    private bool _isEnabled = true;

    /// <summary>
    /// Gets or sets the LiveCharts2 RectangularSection object for this reference line.
    /// </summary>
    public RectangularSection? Section { get; set; }

    /// <summary>
    /// Creates the RectangularSection if it does not exist yet and applies the current settings to it.
    /// </summary>
    public void EnsureSectionCreated()
    {
        // An existing Section is returned as is and not re-synced, so ApplyToSection must be
        // called after the settings change.
        if (Section != null) return;

        // The section is drawn with no fill and a ZIndex of -10 so it sits behind the series.
        Section = new RectangularSection
        {
            Fill = null, // No fill, just a line
            ZIndex = -10 // Ensure it renders behind series
        };

        ApplyToSection();
    }

    /// <summary>
    /// Applies the current settings to the LiveCharts2 RectangularSection.
    /// </summary>
    public void ApplyToSection()
    {
        if (Section == null) return;

        // Setting Yi equal to Yj collapses the section to a zero-height band, which is drawn as a
        // horizontal line at Value.
        Section.Yi = Value;
        Section.Yj = Value;
        // Any axis other than "left" maps to Y-axis index 1.
        Section.ScalesYAt = Axis == "left" ? 0 : 1;

        // SKColor.Parse throws on text that is not a valid colour. A zero or negative thickness
        // falls back to 2.
        var stroke = new SolidColorPaint(SKColor.Parse(StrokeColor))
        {
            StrokeThickness = StrokeThickness > 0 ? StrokeThickness : 2f
        };

        // The dash intervals mean a 6-pixel stroke, then a 6-pixel gap. A new paint replaces the
        // old one on every call.
        stroke.PathEffect = new DashEffect(new[] { 6f, 6f });
        Section.Stroke = stroke;
    }
}
