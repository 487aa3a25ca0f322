namespace SellaTra.Presentation.Models.Dashboard;

/// <summary>
/// Defines the type of time segment in the shift
/// </summary>
public enum SegmentType
{
    /// <summary>
    /// Tunnel advance period
    /// </summary>
    Advance,
    
    /// <summary>
    /// Ring building period
    /// </summary>
    RingBuilding,

    /// <summary>
    /// Maintenance period
    /// </summary>
    Maintenance,

    /// <summary>
    /// No data analyzed for this period
    /// </summary>
    NoDataAnalyzed

}
