namespace SellaTra.Application.Utilities;

/// <summary>
/// Defines how values should be aggregated for a time interval
/// </summary>
public enum AggregationMethod
{
    /// <summary>
    /// Ways to reduce the many samples in one interval to a single value.
    /// </summary>
    First,
    Last,
    Average,
    Min,
    Max
}
