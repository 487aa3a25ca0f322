/*
 * JSON shape of a tag definition. Each property has its wire name fixed by JsonPropertyName.
 * Precision arrives as text, and the string fields default to empty rather than null when absent.
 */
using System.Text.Json.Serialization;

using SellaTra.Presentation.Converters;

namespace SellaTra.Presentation.Models;

public class AlertDataTag
{

    [JsonPropertyName("TagID")]
    public int TagID { get; set; }

    [JsonPropertyName("TagName")]
    public string TagName { get; set; } = string.Empty;

    [JsonPropertyName("Unit")]
    public string Unit { get; set; } = string.Empty;

    [JsonPropertyName("Precision")]
    public string Precision { get; set; } = string.Empty;

    [JsonPropertyName("Min")]
    public double Min { get; set; }

    [JsonPropertyName("Max")]
    public double Max { get; set; }

    [JsonPropertyName("Description")]
    public string Description { get; set; } = string.Empty;

    [JsonPropertyName("AddressPlc")]
    public string AddressPlc { get; set; } = string.Empty;

    [JsonPropertyName("DataType")]
    public string DataType { get; set; } = string.Empty;

    /// <summary>
    /// Only SensorType goes through FlexibleIntConverter; every other property uses default
    /// System.Text.Json handling.
    /// </summary>
    [JsonPropertyName("SensorType")]
    [JsonConverter(typeof(FlexibleIntConverter))]
    public int SensorType { get; set; }
}
