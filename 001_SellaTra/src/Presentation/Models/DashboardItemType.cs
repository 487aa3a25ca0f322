using System;

namespace SellaTra.Presentation.Models;

/// <summary>
/// Dashboard item type definitions
/// </summary>
public enum DashboardItemType
{
    /// <summary>
    /// Separator is layout only and carries no metric value.
    /// </summary>
    Progress,
    RingBuildingTime,
    RingsPerDay,
    Separator,
    TagBasedMetric
}
