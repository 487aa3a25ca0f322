/*
 * Declares alarm and warning queries over a time window, plus current alarms and selectable
 * configurations.
 */
using SellaTra.Presentation.Models;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Service interface for handling all alarm and warning related logic.
    /// </summary>
    public interface IAlarmService
    {
        /// <summary>
        /// Returns warnings and alarms as two separate lists in a tuple. The selectedTagIds
        /// parameter defaults to null when omitted.
        /// </summary>
        Task<(List<WarningAlarm> Warnings, List<WarningAlarm> Alarms)> GetWarningAndAlarmSummariesAsync(DateTime start, DateTime end, IEnumerable<int> selectedTagIds = null);
        /// <summary>
        /// Fetches detail rows for one summary item within the start–end window.
        /// </summary>
        Task<List<WarningAlarmDetail>> GetWarningAlarmDetailsAsync(WarningAlarm alarmItem, DateTime start, DateTime end);
        Task<IEnumerable<WarningAlarm>> GetCurrentAlarmsAsync(IEnumerable<int> selectedTagIds = null);
        Task<IEnumerable<SelectableAlarmConfig>> GetAllSelectableConfigsAsync();
    }
}
