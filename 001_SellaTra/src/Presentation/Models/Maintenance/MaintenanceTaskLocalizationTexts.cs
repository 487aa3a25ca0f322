/*
 * Bundles the labels for task schedule kinds (weekly, monthly, chainage, operating hours, sensor,
 * one time, manual) and for the pulled forward and overdue states, plus the culture used with
 * them.
 */
using System.Globalization;

namespace SellaTra.Presentation.Models.Maintenance;

public sealed record MaintenanceTaskLocalizationTexts(
    string Weekly,
    string Monthly,
    string Chainage,
    string OperatingHours,
    string Sensor,
    string OneTime,
    string Manual,
    string PulledForward,
    string Overdue,
    CultureInfo Culture)
{
    /// <summary>
    /// English labels under the en-GB culture.
    /// </summary>
    public static MaintenanceTaskLocalizationTexts Default { get; } = new(
        "Weekly",
        "Monthly",
        "Chainage",
        "Operating hours",
        "Sensor",
        "One time",
        "Manual",
        "Pulled forward",
        "Overdue",
        CultureInfo.GetCultureInfo("en-GB"));
}
