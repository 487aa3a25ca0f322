using SellaTra.Presentation.Models.Api;
using SellaTra.Presentation.Models.Charts;
using SellaTra.Presentation.Models.Dashboard;
using SellaTra.Presentation.Models.Filter;
using SellaTra.Presentation.Models.Machines;
using SellaTra.Presentation.Models.ServiceResult;
using SellaTra.Presentation.Models.Tags;
using SellaTra.Application.Utilities;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Dashboard data for the selected machine: KPI averages, tag history at several levels of
    /// detail, production chart settings and custom tab storage.
    /// </summary>
    public interface IDashboardService
    {
        /// <summary>
        /// Returns null when the machine has no dashboard configuration, so callers need a fallback
        /// layout.
        /// </summary>
        Task<DashboardConfigDto?> GetDashboardConfigAsync(string machineCode);
        /// <summary>
        /// Gets the average ring building time (seconds per ring)
        /// </summary>
        Task<IServiceResult> GetAverageRingBuildingTimeAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the average rings per day for the selected period
        /// </summary>
        Task<IServiceResult> GetAverageRingsPerDayAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets average values for multiple tags
        /// </summary>
        Task<IEnumerable<TagAverageResult>> GetTagAveragesAsync(IEnumerable<int> tagIds, DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets historical data for a specific tag
        /// </summary>
        Task<IEnumerable<ChartDataPoint>> GetTagHistoryAsync(int tagId, DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Gets tag history with automatic aggregation for large date ranges
        /// </summary>
        Task<IEnumerable<ChartDataPoint>> GetTagHistoryForRangeAsync(int tagId, DateTime startDate, DateTime endDate, TimeSpan aggregationInterval, AggregationMethod aggregationMethod, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Gets tag history with adaptive LOD based on visible range and density preset
        /// </summary>
        Task<IEnumerable<ChartDataPoint>> GetTagHistoryWithAdaptiveLODAsync(int tagId, DateTime startDate, DateTime endDate, TimeSpan? visibleRange = null, TagAggregationMode? aggregationMode = null, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Gets tag history with adaptive LOD using custom target points (simple spacing algorithm)
        /// </summary>
        Task<IEnumerable<ChartDataPoint>> GetTagHistoryWithCustomTargetAsync(int tagId, DateTime startDate, DateTime endDate, TimeSpan? visibleRange, int targetPoints, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets available shifts
        /// </summary>
        Task<IEnumerable<ShiftInfo>> GetShiftsAsync();

        /// <summary>
        /// Gets average values for multiple metrics based on filters
        /// </summary>
        Task<AverageValues> GetAverageValuesAsync(FilterData filters, Dictionary<string, int> metricsToFetch);
        
        /// <summary>
        /// Gets the list of available average values for the current filter period (for fast overlay rendering).
        /// Returns raw average values without chart-specific grouping or values.
        /// </summary>
        Task<List<AverageValueDto>> GetAverageValuesListAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Gets average values conditioned on another tag value (e.g. speed > 40).
        /// The condition is applied at database level before aggregation.
        /// 
        /// Parameters:
        /// - tagIds: Tag IDs to get averages for
        /// - startDate/endDate: Date range
        /// - conditionTagId: The tag ID to apply condition on (must be a valid TAG_ID from the database)
        /// - conditionValue: Minimum value threshold - inclusive (maps to >= convergence in backend)
        /// - useMedian: If true, uses median (50% trim) instead of average
        /// 
        /// Example: GetConditionalTagAveragesAsync(tagIds, start, end, SpeedTagId, 40.0) returns averages where speed >= 40
        /// </summary>
        Task<IDictionary<int, double>> GetConditionalTagAveragesAsync(IEnumerable<int> tagIds, DateTime startDate, DateTime endDate, int conditionTagId, double conditionValue, bool useMedian = false, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Gets conditional ring building time (avg or median) - convenience method for common case
        /// </summary>
        Task<IServiceResult> GetConditionalAverageRingBuildingTimeAsync(DateTime startDate, DateTime endDate, int conditionTagId, double conditionValue, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Gets average values with conditional filtering (backend only)
        /// </summary>
        Task<AverageValues> GetConditionalAverageValuesAsync(FilterData filters, Dictionary<string, int> metricsToFetch, CancellationToken cancellationToken = default);

        #region Production Dashboard Chart Configuration

        /// <summary>
        /// Gets the production dashboard charts configuration for the selected machine
        /// </summary>
        /// <returns>Charts configuration or null if not available</returns>
        Task<ProductionDashboardChartsConfiguration?> GetProductionDashboardChartsConfigurationAsync();

        #endregion

        #region Custom Tabs API

        /// <summary>
        /// Custom tab calls take the machine code on every call instead of reading the selected
        /// machine. A null list means the load failed or returned nothing, which is not the same as
        /// an empty list.
        /// </summary>
        Task<List<CustomTabConfigDto>?> GetCustomTabsAsync(string machineCode);
        /// <summary>
        /// Returns the tab as stored, or null if the save did not succeed. Callers should keep the
        /// returned tab rather than the one they sent.
        /// </summary>
        Task<CustomTabConfigDto?> SaveCustomTabAsync(string machineCode, CustomTabConfigDto tab);
        /// <summary>
        /// False means the tab was not deleted, so the caller should keep it in the UI.
        /// </summary>
        Task<bool> DeleteCustomTabAsync(string machineCode, string tabId);
        /// <summary>
        /// Shares an existing tab by its id. Null means no shared template was created.
        /// </summary>
        Task<SharedTemplateCreatedDto?> ShareCustomTabAsync(string machineCode, string tabId, ShareGraphRequest request);
        /// <summary>
        /// Null means the template list could not be read. An empty list means none are shared.
        /// </summary>
        Task<List<SharedTemplateSummaryDto>?> GetSharedTemplatesAsync(string machineCode);
        /// <summary>
        /// Null means no template with this id was returned for the machine.
        /// </summary>
        Task<SharedTemplateDetailDto?> GetSharedTemplateAsync(string machineCode, string templateId);
        /// <summary>
        /// Accepting yields a custom tab config, or null if nothing was created.
        /// </summary>
        Task<CustomTabConfigDto?> AcceptSharedTemplateAsync(string machineCode, string templateId);

        /// <summary>
        /// Users of the project that owns this machine, as candidates for sharing. Null when they
        /// could not be read.
        /// </summary>
        Task<List<ProjectUserDto>?> GetProjectUsersAsync(string machineCode);

        #endregion
    }
}
