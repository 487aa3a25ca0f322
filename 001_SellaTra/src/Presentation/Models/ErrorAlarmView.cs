namespace SellaTra.Presentation.Models;

/// <summary>
/// Enum for switching between error and warning views
/// </summary>
public enum ErrorAlarmView
{
    /// <summary>
    /// Selects which list the combined error and warning view shows.
    /// </summary>
    Errors,
    WarningsAlarms
}
