namespace SellaTra.Presentation.Models.Dashboard;

/// <summary>
/// Stored form of one reference line of a custom graph (the settings of ReferenceLineSettings).
/// </summary>
public class ReferenceLineConfiguration
{
    public string Axis { get; set; } = "left";

    public double Value { get; set; }

    public string Label { get; set; } = string.Empty;

    public string StrokeColor { get; set; } = "#FF0000";

    public float StrokeThickness { get; set; } = 2f;

    public bool IsEnabled { get; set; } = true;
}
