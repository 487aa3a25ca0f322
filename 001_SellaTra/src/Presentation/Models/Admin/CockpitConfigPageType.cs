using System;

namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// Enum representing the types of Cockpit configuration pages
/// </summary>
public enum CockpitConfigPageType
{
    /// <summary>
    /// Each value selects one kind of Cockpit configuration page in the admin area.
    /// </summary>
    Homepage,
    DataPage,
    SynopticPage,
    InfoPage
}
