namespace SellaTra.Presentation.Models.Tags;

/// <summary>
/// One PLC data tag of a machine (PlcDataTag.json is a bare array of these).
/// </summary>
public class PlcDataTag
{
    public int TagID { get; set; }

    public string TagName { get; set; } = string.Empty;

    public string TagDesc { get; set; } = string.Empty;

    /// <summary>
    /// Value data type (BOOL, INT, REAL, ...).
    /// </summary>
    public string TagType { get; set; } = string.Empty;

    public string TagUnit { get; set; } = string.Empty;

    /// <summary>
    /// How the tag's samples are aggregated in charts.
    /// </summary>
    public TagAggregationMode AggregationMode { get; set; }
}
