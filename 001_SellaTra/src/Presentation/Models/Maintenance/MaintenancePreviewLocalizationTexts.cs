/*
 * Bundles the wording and culture for maintenance preview states such as due, overdue, pulled
 * forward or never.
 */
using System.Globalization;

namespace SellaTra.Presentation.Models.Maintenance;

public sealed record MaintenancePreviewLocalizationTexts(
    string ActiveInToday,
    string DueToday,
    string DueInOneDay,
    string DueInDays,
    string OneDayOverdue,
    string DaysOverdue,
    string Never,
    string PullForward,
    string Active,
    CultureInfo Culture)
{
    /// <summary>
    /// English labels under the en-GB culture; DueInDays and DaysOverdue contain the token
    /// &lt;&lt;Days&gt;&gt; where the day count goes.
    /// </summary>
    public static MaintenancePreviewLocalizationTexts Default { get; } = new(
        "Active in Today",
        "Due today",
        "Due in one day",
        "Due in <<Days>> days",
        "One day overdue",
        "<<Days>> days overdue",
        "Never",
        "Pull forward",
        "Active",
        CultureInfo.GetCultureInfo("en-GB"));
}
