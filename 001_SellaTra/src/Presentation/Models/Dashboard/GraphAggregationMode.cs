namespace SellaTra.Presentation.Models.Dashboard;

/// <summary>
/// Defines how continuous data should be aggregated in graphs.
/// </summary>
public enum GraphAggregationMode
{
    /// <summary>
    /// Mode will be determined automatically via the range of available data.
    /// </summary>
    Auto,

    /// <summary>
    /// The X axis will only display time points.
    /// </summary>
    Time
}

/// <summary>
/// Chooses what the X axis measures: time, ring number or chainage.
/// </summary>
public enum XAxisDisplayMode
{
    Time,
    Ring,
    Chainage
}
