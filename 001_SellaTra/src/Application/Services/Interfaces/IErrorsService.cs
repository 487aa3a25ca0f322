using SellaTra.Presentation.Models;
using SellaTra.Presentation.Models.Charts;
using SellaTra.Presentation.Models.Machines;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Service for managing errors, warnings, and alarms data.
    /// </summary>
    public interface IErrorsService
    {
        /// <summary>
        /// Gets error summaries from backend for the specified date range
        /// </summary>
        Task<IEnumerable<ErrorSummary>> GetErrorSummariesAsync(DateTime startDateTime, DateTime endDateTime, IEnumerable<int>? selectedTagIds = null);

        /// <summary>
        /// Gets error summaries using filter data from the errors page filter bar
        /// </summary>
        Task<IEnumerable<ErrorSummary>> GetErrorSummariesAsync(FilterData filterData, IEnumerable<int>? selectedTagIds = null);
        
        /// <summary>
        /// Gets current active errors (time_end is NULL).
        /// </summary>
        Task<IEnumerable<CurrentError>> GetCurrentErrorsAsync(IEnumerable<int>? selectedTagIds = null);
        
        /// <summary>
        /// Gets historical occurrences of a specific tag within the specified date range
        /// </summary>
        Task<IEnumerable<WarningAlarmDetail>> GetErrorDetailsAsync(int tagId, DateTime startDateTime, DateTime endDateTime);

        /// <summary>
        /// Gets error details using filter data from the errors page filter bar
        /// </summary>
        Task<IEnumerable<WarningAlarmDetail>> GetErrorDetailsAsync(int tagId, FilterData filterData);
        
        /// <summary>
        /// Gets all available error/warning/alarm tags
        /// </summary>
        Task<IEnumerable<SelectableTag>> GetAvailableTagsAsync();
        
        /// <summary>
        /// Gets historical data for a specific error tag (shows only the value)
        /// </summary>
        Task<IEnumerable<ChartDataPoint>> GetErrorTagHistoryAsync(int tagId, DateTime startDateTime, DateTime endDateTime);
    }
}
