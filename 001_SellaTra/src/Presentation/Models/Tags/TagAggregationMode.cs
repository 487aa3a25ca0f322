namespace SellaTra.Presentation.Models.Tags;

/// <summary>
/// Defines how tag values are aggregated
/// </summary>
public enum TagAggregationMode
{
    /// <summary>
    /// InterpolatedAverage weights values over time; LastValue takes the latest sample.
    /// </summary>
    InterpolatedAverage,
    LastValue
}
