/*
 * Holds the settings for one cockpit field: the kind of item, the sensor id and data type behind
 * it, its label, unit, format or fixed text, and optional alignment, colour, font, padding and
 * width overrides.
 */
using Avalonia.Layout;
using Avalonia.Media;

namespace SellaTra.Presentation.Models.Cockpit;

public class FieldDefinition
{
    public SensorItemType ItemType { get; set; } = SensorItemType.DynamicValue;
    public string Label { get; set; } = string.Empty;
    public int SensorId { get; set; }
    public SensorDataType DataType { get; set; } = SensorDataType.Double;
    public string Unit { get; set; } = string.Empty;
    public string DisplayFormat { get; set; } = string.Empty;
    public string StaticText { get; set; } = string.Empty;
    public TextAlignment TextAlignment { get; set; } = TextAlignment.Start;
    public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Center;
    /// <summary>
    /// These stay null when unset, so an absent style can be told apart from a set one; colours,
    /// font values and width are kept as unparsed strings.
    /// </summary>
    public string? BackgroundColor { get; set; }
    public string? ForegroundColor { get; set; }
    public string? OnColor { get; set; }
    public string? OffColor { get; set; }
    public string? FontSize { get; set; }
    public string? FontWeight { get; set; }
    public int? Padding { get; set; }
    public string? Width { get; set; }
}
