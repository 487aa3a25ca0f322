using System;

namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// Enum representing the types of Dashboard configuration pages
/// </summary>
public enum DashboardConfigPageType
{
    /// <summary>
    /// One value per configurable Dashboard page; mirrors the fixed Dashboard tabs.
    /// </summary>
    Project,
    Production,
    Downtime,
    Errors
}
