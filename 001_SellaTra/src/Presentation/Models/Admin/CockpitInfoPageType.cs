using System;

namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// Enum representing the types of Cockpit information pages
/// </summary>
public enum CockpitInfoPageType
{
    /// <summary>
    /// Each value selects one kind of Cockpit information page.
    /// </summary>
    Topography,
    TBMSensorInfo,
    Data
}
