namespace SellaTra.Presentation.Models;

/// <summary>
/// Represents the different features/pages in the application
/// </summary>
public enum ApplicationFeature
{
    /// <summary>
    /// Dashboard tab
    /// </summary>
    Dashboard,

    /// <summary>
    /// Cockpit tab
    /// </summary>
    Cockpit,

    /// <summary>
    /// Diagnosis tab
    /// </summary>
    Diagnosis,

    /// <summary>
    /// Maintenance page
    /// </summary>
    Maintenance,

    /// <summary>
    /// Remote Service page
    /// </summary>
    RemoteService
}
