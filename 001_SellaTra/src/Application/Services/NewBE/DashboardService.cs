/*
 * Wraps the backend's dashboard HTTP API for the current project and machine. Each method builds a
 * relative URL, usually under api/dashboard/{machineCode}, calls the GET, POST, PUT or DELETE
 * helpers inherited from BaseApiService, and maps the response to the type its caller expects.
 * Most methods catch every exception, log it, and return an empty list, an empty result, null or
 * false, so dashboard pages get a usable value when a call fails. GetDashboardConfigAsync and
 * SaveCustomTabAsync instead throw to the caller. GetAverageValuesAsync is the only method that
 * composes others: it runs the ring-rate, ring-time and tag-average calls in parallel and merges
 * their results into one AverageValues record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Application.Utilities;
using SellaTra.Presentation.Models.Api;
using SellaTra.Presentation.Models.ServiceResult;
using SellaTra.Presentation.Models.Charts;
using SellaTra.Presentation.Models.Machines;
using SellaTra.Presentation.Models.Dashboard;
using SellaTra.Presentation.Models.Tags;
using Microsoft.Extensions.Logging;

namespace SellaTra.Application.Services.NewBE
{
    /// <summary>
    /// Service for retrieving dashboard data from the new backend
    /// </summary>
    public class DashboardService : BaseApiService, IDashboardService
    {
        /// <summary>
        /// Supplies the machine code, project id and machine id that most endpoints need. It is
        /// read again on every call, so the current selection is used at the moment of each
        /// request.
        /// </summary>
        private readonly IProjectMachineContext _projectMachineContext;

        /// <summary>
        /// Takes the named "ApiClient" client from the factory and passes it to the base class. Its
        /// base address and handlers decide where the relative endpoints below resolve.
        /// </summary>
        public DashboardService(
            IHttpClientFactory httpClientFactory,
            ILogger<DashboardService> logger,
            IProjectMachineContext projectMachineContext,
            AppTimeProvider appTimeProvider,
            IInfoCenterService infoCenterService)
            : base(httpClientFactory.CreateClient("ApiClient"), logger, appTimeProvider, infoCenterService)
        {
            // Only the machine context is null-checked here; the other dependencies are checked,
            // if at all, by the base constructor.
            _projectMachineContext = projectMachineContext ?? throw new ArgumentNullException(nameof(projectMachineContext));
        }

        /// <inheritdoc/>
        public async Task<DashboardConfigDto?> GetDashboardConfigAsync(string machineCode)
        {
            // The machine code is inserted into the URL path as given, so the caller must pass a
            // code the backend accepts.
            var endpoint = $"api/dashboard/{machineCode}/config";
            var result = await GetAsync<DashboardConfigDto>(endpoint);
            // There is no try/catch here. A null response becomes an InvalidOperationException,
            // and any exception from GetAsync also reaches the caller, which must handle both.
            return result ?? throw new InvalidOperationException($"Dashboard config not found for machine {machineCode}");
        }

        /// <inheritdoc/>
        public async Task<IServiceResult> GetAverageRingBuildingTimeAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default)
        {
            // Any failure, including a failure to read the machine code from the context, is
            // logged and returned as an empty DoubleServiceResult rather than thrown.
            try
            {
                // Get machine code from context
                string machineCode = _projectMachineContext.GetCurrentMachineCode();
                
                // Both dates go through FormatForApi so their string form matches what the backend
                // parses. GetAverageRingsPerDayAsync calls the same timeline-analysis endpoint and
                // reads a different field.
                string endpoint = $"api/dashboard/{machineCode}/timeline-analysis?startDate={FormatForApi(startDate)}&endDate={FormatForApi(endDate)}";
                
                // Call the API
                var result = await GetAsync<TimelineAnalysisDto>(endpoint);
                
                // A response without this field is treated like no response at all: a warning is
                // logged and an empty result is returned.
                if (result != null && result.AverageRingBuildingTimeMinutes.HasValue)
                {
                    // The value is a duration in minutes, passed on unchanged.
                    return new DoubleServiceResult(result.AverageRingBuildingTimeMinutes.Value);
                }
                
                // Logged as a warning and not an error, because an empty period is a normal
                // result.
                Logger.LogWarning("No ring building time data found for period {StartDate} to {EndDate}", startDate, endDate);
                // The caller tells this result apart from a real value by its type and state.
                // GetAverageValuesAsync checks Success on this result before using its Value.
                return new DoubleServiceResult();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error getting average ring building time for period {StartDate} to {EndDate}", startDate, endDate);
                // Both exceptions and missing data produce the same empty result, so callers
                // cannot tell the two apart without the log.
                return new DoubleServiceResult();
            }
        }

        /// <inheritdoc/>
        public async Task<IServiceResult> GetAverageRingsPerDayAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default)
        {
            // Follows the same pattern as GetAverageRingBuildingTimeAsync: read the context, query
            // timeline-analysis, and return an empty result on a miss or an error.
            try
            {
                // Get machine code from context
                string machineCode = _projectMachineContext.GetCurrentMachineCode();

                // Each call makes its own HTTP request to this endpoint. When both averages are
                // needed, as in GetAverageValuesAsync, the endpoint is queried twice for the same
                // period.
                string endpoint = $"api/dashboard/{machineCode}/timeline-analysis?startDate={FormatForApi(startDate)}&endDate={FormatForApi(endDate)}";

                var result = await GetAsync<TimelineAnalysisDto>(endpoint);

                // Only RingsPerDay is read from the shared timeline DTO.
                if (result != null && result.RingsPerDay.HasValue)
                {
                    // Wraps the daily ring count as a double, so fractional averages such as 7.5
                    // are kept.
                    return new DoubleServiceResult(result.RingsPerDay.Value);
                }

                // Missing data is logged as a warning, and an empty result is returned.
                Logger.LogWarning("No rings per day data found for period {StartDate} to {EndDate}", startDate, endDate);
                return new DoubleServiceResult();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error getting average rings per day for period {StartDate} to {EndDate}", startDate, endDate);
                // Any exception is logged and an empty result is returned instead of throwing.
                return new DoubleServiceResult();
            }
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<TagAverageResult>> GetTagAveragesAsync(IEnumerable<int> tagIds, DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default)
        {
            // The tag list is materialised once, so a lazy sequence is enumerated only once here.
            // A null sequence is treated as empty.
            try
            {
                // Validate input
                var tagList = tagIds?.ToList() ?? [];
                // When there are no tags, the method returns before reading the machine context or
                // making any request.
                if (!tagList.Any())
                {
                    // A warning is logged so that an empty call shows up in the logs.
                    Logger.LogWarning("No tag IDs provided for GetTagAveragesAsync");
                    // An empty sequence, not null, keeps the caller's enumeration simple.
                    return [];
                }
                
                // Get machine code from context
                string machineCode = _projectMachineContext.GetCurrentMachineCode();
                
                // The dates go in the query string, while the tag ids go in the POST body. This
                // keeps a long id list out of the URL.
                string endpoint = $"api/dashboard/{machineCode}/tag-averages?startDate={FormatForApi(startDate)}&endDate={FormatForApi(endDate)}";
                
                // Create the request DTO
                var request = new TagAveragesRequestDto(tagList);
                
                // Call the API
                var result = await PostAsync<TagAveragesRequestDto, Dictionary<int, double?>>(endpoint, request);
                
                // A null body from the POST is treated as no averages at all.
                if (result == null)
                {
                    // An empty sequence is returned when the backend sends no body.
                    return [];
                }
                
                // Convert double? results to TagAverageResult, skipping tags without an average
                var tagIdResults = result.Where(kvp => kvp.Value.HasValue)
                           .Select(kvp => new TagAverageResult { 
                               TagId = kvp.Key,
                               Average = kvp.Value!.Value 
                           })
                           .ToList();
                
                // The response is keyed by tag id, so each id appears at most once in the result.
                // Ids that are absent from the response, or that map to null, are left out.
                // Callers must not assume one result for each requested id.
                return tagIdResults;
            }
            catch (Exception ex)
            {
                // The ids are taken from the original argument rather than tagList, because the
                // exception may have happened before tagList was assigned. Null becomes an empty
                // list, so the log call itself cannot throw here.
                Logger.LogError(ex, "Error getting tag averages for {TagIds}", string.Join(",", tagIds ?? []));
                // Failures give the same empty sequence as "no data".
                return [];
            }
        }
        
        /// <inheritdoc/>
        public async Task<IEnumerable<ChartDataPoint>> GetTagHistoryAsync(int tagId, DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default)
        {
            // Any failure is logged with the tag id and turned into an empty point list.
            try
            {
                // Get machine code from context
                string machineCode = _projectMachineContext.GetCurrentMachineCode();
                
                // A bucketSizeMs of 0 is sent here. GetTagHistoryWithCustomTargetAsync also sends
                // 0 when targetPoints is zero or negative, so both request the same series.
                string endpoint = $"api/dashboard/{machineCode}/tag-history/{tagId}?startDate={FormatForApi(startDate)}&endDate={FormatForApi(endDate)}&bucketSizeMs=0";
                
                // Call the API
                var result = await GetAsync<List<ChartDataPoint>>(endpoint);
                
                // A null response becomes an empty list, so chart code never receives null.
                return result ?? [];
            }
            catch (Exception ex)
            {
                // Only the tag id is logged, not the date range.
                Logger.LogError(ex, "Error getting tag history for TagId {TagId}", tagId);
                // An empty series is returned on error.
                return [];
            }
        }
        
        /// <inheritdoc/>
        public async Task<IEnumerable<ChartDataPoint>> GetTagHistoryForRangeAsync(
            int tagId, 
            DateTime startDate, 
            DateTime endDate, 
            TimeSpan aggregationInterval,
            AggregationMethod aggregationMethod,
            CancellationToken cancellationToken = default)
        {
            // Follows the same pattern as GetTagHistoryAsync, with a bucket size taken from the
            // interval.
            try
            {
                // Get machine code from context
                string machineCode = _projectMachineContext.GetCurrentMachineCode();
                
                // Convert interval to milliseconds for bucketSizeMs parameter
                var bucketSizeMs = (long)aggregationInterval.TotalMilliseconds;
                
                // Format dates and add bucket size
                string endpoint = $"api/dashboard/{machineCode}/tag-history/{tagId}?startDate={FormatForApi(startDate)}&endDate={FormatForApi(endDate)}&bucketSizeMs={bucketSizeMs}";
                
                // Call the API
                var result = await GetAsync<List<ChartDataPoint>>(endpoint);
                
                // A null response becomes an empty list.
                return result ?? [];
            }
            catch (Exception ex)
            {
                // Any exception is logged and an empty series is returned.
                Logger.LogError(ex, "Error getting aggregated tag history for TagId {TagId}", tagId);
                return [];
            }
        }
        
        /// <inheritdoc/>
        public async Task<IEnumerable<ChartDataPoint>> GetTagHistoryWithAdaptiveLODAsync(
            int tagId, 
            DateTime startDate, 
            DateTime endDate, 
            TimeSpan? visibleRange = null, 
            TagAggregationMode? aggregationMode = null,
            CancellationToken cancellationToken = default)
        {
            // The optional aggregation mode is added to the URL only when it is given, and it is
            // sent as the enum's integer value.
            try
            {
                // Get machine code from context
                string machineCode = _projectMachineContext.GetCurrentMachineCode();
                
                // Use special bucket size -1 to let backend calculate optimal size based on time range
                string aggregationModeParam = aggregationMode.HasValue 
                    ? $"&aggregationMode={(int)aggregationMode.Value}" 
                    : string.Empty;
                // The -1 bucket size sits in the fixed part of the URL, so the mode parameter is
                // always appended after it.
                string endpoint = $"api/dashboard/{machineCode}/tag-history/{tagId}?startDate={FormatForApi(startDate)}&endDate={FormatForApi(endDate)}&bucketSizeMs=-1{aggregationModeParam}";
                
                // Call the API
                var result = await GetAsync<List<ChartDataPoint>>(endpoint);
                
                // A null response becomes an empty list.
                return result ?? [];
            }
            catch (Exception ex)
            {
                // Errors are logged with the tag id, and an empty series is returned.
                Logger.LogError(ex, "Error getting adaptive LOD tag history for TagId {TagId}", tagId);
                return [];
            }
        }
        
        /// <inheritdoc/>
        public async Task<IEnumerable<ChartDataPoint>> GetTagHistoryWithCustomTargetAsync(
            int tagId, 
            DateTime startDate, 
            DateTime endDate, 
            TimeSpan? visibleRange, 
            int targetPoints,
            CancellationToken cancellationToken = default)
        {
            // The bucket size is derived from visibleRange when it is given, and otherwise from
            // the span between the two dates. The dates in the URL are always startDate and
            // endDate. Worked example: a one-hour range is 3,600,000 ms; with 500 target points
            // the division gives 7200 ms per bucket.
            try
            {
                // Get machine code from context
                string machineCode = _projectMachineContext.GetCurrentMachineCode();
                
                // Calculate bucket size based on visible range and target points
                TimeSpan totalRange = visibleRange ?? (endDate - startDate);
                
                // Calculate bucket size in milliseconds - target specified number of points
                long bucketSizeMs = targetPoints > 0
                    ? (long)(totalRange.TotalMilliseconds / targetPoints)
                    : 0;
                
                // Format dates and add bucket size
                string endpoint = $"api/dashboard/{machineCode}/tag-history/{tagId}?startDate={FormatForApi(startDate)}&endDate={FormatForApi(endDate)}&bucketSizeMs={bucketSizeMs}";
                
                // Call the API
                var result = await GetAsync<List<ChartDataPoint>>(endpoint);
                
                // A null response becomes an empty list.
                return result ?? [];
            }
            catch (Exception ex)
            {
                // Any exception is logged and an empty series is returned.
                Logger.LogError(ex, "Error getting custom target tag history for TagId {TagId}", tagId);
                return [];
            }
        }
        
        /// <inheritdoc/>
        public async Task<IEnumerable<ShiftInfo>> GetShiftsAsync()
        {
            // The shifts endpoint is the only dashboard call here without a machine code in its
            // path, so it does not read the machine context.
            try
            {
                // Fetch shift information from the API
                var shifts = await GetAsync<List<ShiftInfo>>("api/dashboard/shifts");
                // A null response becomes an empty list.
                return shifts ?? [];
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error getting shifts");
                // An empty sequence is returned when an exception occurs.
                return [];
            }
        }
        
        /// <inheritdoc/>
        public async Task<AverageValues> GetAverageValuesAsync(FilterData filters, Dictionary<string, int> metricsToFetch)
        {
            // Any exception from the filter arithmetic or from the parallel calls is logged in the
            // catch below, and an all-zero AverageValues is returned.
            try
            {
                // Convert date and time filters to actual DateTime
                DateTime startDateTime = filters.DateRange.From.Date.Add(filters.TimeRange.From);
                // Each bound is the midnight of its date plus the time-of-day offset. A To date
                // with a TimeRange.To of 18:00 ends at 18:00 on that day. A TimeSpan longer than a
                // day would move the bound onto a later date.
                DateTime endDateTime = filters.DateRange.To.Date.Add(filters.TimeRange.To);
                
                // Get unique tag IDs from metrics
                var tagIdsToFetch = metricsToFetch.Values.Distinct().ToList();
                
                // Use Task.WhenAll for running all requests in parallel
                var ringsTask = GetAverageRingsPerDayAsync(startDateTime, endDateTime);
                // These calls start without awaiting, so their HTTP requests overlap. Each called
                // method handles its own failures and returns an empty value, so one failed
                // request does not cancel the others.
                var ringBuildingTimeTask = GetAverageRingBuildingTimeAsync(startDateTime, endDateTime);
                // When the metrics map holds no tag ids, a completed task with a null result
                // stands in for the POST. The null-conditional ToDictionary below depends on this.
                var tagAveragesTask = tagIdsToFetch.Count > 0 ? GetTagAveragesAsync(tagIdsToFetch, startDateTime, endDateTime) : Task.FromResult<IEnumerable<TagAverageResult>>(null);

                // Wait for all tasks to complete
                await Task.WhenAll(ringsTask, ringBuildingTimeTask, tagAveragesTask);

                // Get results
                var ringsResult = await ringsTask;
                // The tasks have already finished after WhenAll, so these awaits only read their
                // results.
                var ringBuildingTimeResult = await ringBuildingTimeTask;
                // This result may be null, as noted at the WhenAll step.
                var tagAveragesResults = await tagAveragesTask;

                // Extract values from results
                double ringsPerDay = ringsResult is DoubleServiceResult doubleResult ? doubleResult.Value : 0;
                
                // Get ring building time value if valid
                var ringBuildingTimeMinutes = ringBuildingTimeResult is DoubleServiceResult ringBuildingTimeMinutesResult && ringBuildingTimeMinutesResult.Success ? ringBuildingTimeMinutesResult.Value : 0;

                // Convert tag averages to a dictionary for easier lookup
                var tagAveragesDict = tagAveragesResults?.ToDictionary(ta => ta.TagId, ta => ta.Average) ?? new Dictionary<int, double>();

                // Helper function to safely get average value from results
                double GetAverageValue(string metricKey, double defaultValue = 0)
                {
                    // A metric gives a value only if it is named in metricsToFetch and its tag id
                    // came back with a non-null average. For example, if "Torque" maps to tag 12
                    // and tag 12 is missing from the response, the result is 0.
                    if (metricsToFetch.TryGetValue(metricKey, out int tagId) && tagAveragesDict.TryGetValue(tagId, out double value))
                    {
                        // This is the average returned by the backend for that tag.
                        return value;
                    }
                    // Missing data and a true zero average cannot be told apart in the returned
                    // record.
                    return defaultValue; // Default value if not found or average not available
                }
                
                // Construct AverageValues object with real data
                return new AverageValues(
                    RingBuilding: 0,
                    RingsPerDay: ringsPerDay,
                    AverageRingBuildingTimeMinutes: ringBuildingTimeMinutes > 0 ? ringBuildingTimeMinutes : null,
                    AdvanceSpeed: GetAverageValue("AdvanceSpeed"), 
                    Penetration: GetAverageValue("Penetration"),   
                    ThrustForce: GetAverageValue("ThrustForce"),     
                    Torque: GetAverageValue("Torque"),           
                    ChRotation: GetAverageValue("ChRotation"), 
                    Pressure: GetAverageValue("Pressure")
                );
            }
            catch (Exception ex)
            {
                // A failure anywhere in the aggregation is logged once, and a record with all zero
                // values is returned.
                Logger.LogError(ex, "Error calculating average values");
                
                // Return empty AverageValues object
                return new AverageValues(
                    RingBuilding: 0, 
                    RingsPerDay: 0, 
                    AverageRingBuildingTimeMinutes: null,
                    AdvanceSpeed: 0,
                    Penetration: 0,
                    ThrustForce: 0,
                    Torque: 0,
                    ChRotation: 0,
                    Pressure: 0
                );
            }
        }

        /// <inheritdoc/>
        public Task<IDictionary<int, double>> GetConditionalTagAveragesAsync(
            IEnumerable<int> tagIds,
            DateTime startDate,
            DateTime endDate,
            int conditionTagId,
            double conditionValue,
            bool useMedian = false,
            CancellationToken cancellationToken = default)
        {
            // No backend implementation yet in NewBE
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public Task<IServiceResult> GetConditionalAverageRingBuildingTimeAsync(
            DateTime startDate,
            DateTime endDate,
            int conditionTagId,
            double conditionValue,
            CancellationToken cancellationToken = default)
        {
            // No backend implementation yet in NewBE
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public Task<AverageValues> GetConditionalAverageValuesAsync(
            FilterData filters,
            Dictionary<string, int> metricsToFetch,
            CancellationToken cancellationToken = default)
        {
            // No backend implementation yet in NewBE
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public async Task<List<AverageValueDto>> GetAverageValuesListAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default)
        {
            // Any failure is logged with the period and returned as an empty list.
            try
            {
                // Get machine code from context
                string machineCode = _projectMachineContext.GetCurrentMachineCode();
                
                // Format dates and build endpoint
                string endpoint = $"api/dashboard/{machineCode}/average-values?startDate={FormatForApi(startDate)}&endDate={FormatForApi(endDate)}";
                
                // Call the API
                var result = await GetAsync<List<AverageValueDto>>(endpoint);
                
                // A null response becomes an empty list.
                return result ?? new List<AverageValueDto>();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error getting average values for period {StartDate} to {EndDate}", startDate, endDate);
                // An empty list is returned on error.
                return new List<AverageValueDto>();
            }
        }
        
        /// <inheritdoc/>
        public async Task<ProductionDashboardChartsConfiguration?> GetProductionDashboardChartsConfigurationAsync()
        {
            // Unlike the dashboard endpoints, this call uses the numeric project and machine API
            // ids rather than the machine code.
            try
            {
                // Get current project and machine IDs from context
                int? projectId = _projectMachineContext.SelectedProjectApiId;
                // Both ids are nullable because nothing may be selected yet.
                int? machineId = _projectMachineContext.SelectedMachineApiId;
                
                // Both ids must be present, because the URL needs both path segments.
                if (!projectId.HasValue || !machineId.HasValue)
                {
                    Logger.LogWarning("Cannot fetch production charts configuration: project or machine not selected");
                    // Null here means nothing is selected. An error and an empty response from the
                    // endpoint also end as null.
                    return null;
                }
                
                // Call the specialized endpoint for production dashboard charts
                var endpoint = $"api/configuration/dashboard/{projectId}/{machineId}/production-charts";
                // The response is returned unchanged, so it may be null.
                return await GetAsync<ProductionDashboardChartsConfiguration>(endpoint);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error fetching production dashboard charts configuration");
                // Null is returned on error, the same value as for a missing selection.
                return null;
            }
        }

        // ==================== CUSTOM TABS CRUD ====================

        /// <inheritdoc/>
        public async Task<List<CustomTabConfigDto>?> GetCustomTabsAsync(string machineCode)
        {
            // Errors give an empty list, the same as a machine with no custom tabs.
            try
            {
                // The machine code is inserted into the URL path as given.
                var endpoint = $"api/dashboard/{machineCode}/custom-tabs";
                var result = await GetAsync<List<CustomTabConfigDto>>(endpoint);
                // A null response becomes an empty list.
                return result ?? new List<CustomTabConfigDto>();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error fetching custom tabs for machine {MachineCode}", machineCode);
                // An empty list is returned when an exception occurs.
                return new List<CustomTabConfigDto>();
            }
        }

        /// <inheritdoc/>
        public async Task<CustomTabConfigDto?> SaveCustomTabAsync(string machineCode, CustomTabConfigDto tab)
        {
            // The tab's Id goes into the path, and the whole tab is sent as the body of a PUT to
            // that address.
            var endpoint = $"api/dashboard/{machineCode}/custom-tabs/{tab.Id}";
            // The tab returned by the backend is passed back to the caller, so the caller should
            // use it rather than the object it sent.
            var result = await PutAsync<CustomTabConfigDto, CustomTabConfigDto>(endpoint, tab);
            // There is no try/catch here, so a null response and any exception from PutAsync both
            // reach the caller as exceptions.
            return result ?? throw new InvalidOperationException($"Failed to save custom tab {tab.Id} for machine {machineCode}");
        }

        /// <inheritdoc/>
        public async Task<bool> DeleteCustomTabAsync(string machineCode, string tabId)
        {
            // Failures are reported only as false, the same value a failed DeleteAsync gives.
            try
            {
                // The delete address matches the address used by SaveCustomTabAsync, for the same
                // tab id.
                var endpoint = $"api/dashboard/{machineCode}/custom-tabs/{tabId}";
                // The result of DeleteAsync is returned unchanged.
                return await DeleteAsync(endpoint);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error deleting custom tab {TabId} for machine {MachineCode}", tabId, machineCode);
                // False is returned when an exception is caught.
                return false;
            }
        }

        // ==================== TEMPLATE SHARING ====================

        /// <inheritdoc/>
        public async Task<SharedTemplateCreatedDto?> ShareCustomTabAsync(string machineCode, string tabId, ShareGraphRequest request)
        {
            // Sharing failures come back as null instead of an exception.
            try
            {
                // The share action sits under the tab's own address.
                var endpoint = $"api/dashboard/{machineCode}/custom-tabs/{tabId}/share";
                // The ShareGraphRequest is sent as the POST body, and the created-template
                // response is returned unchanged.
                return await PostAsync<ShareGraphRequest, SharedTemplateCreatedDto>(endpoint, request);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error sharing custom tab {TabId} for machine {MachineCode}", tabId, machineCode);
                // Null is returned when an exception is caught.
                return null;
            }
        }

        /// <inheritdoc/>
        public async Task<List<SharedTemplateSummaryDto>?> GetSharedTemplatesAsync(string machineCode)
        {
            // Errors give an empty list, the same as having no shared templates.
            try
            {
                // Templates are listed per machine, under that machine's code.
                var endpoint = $"api/dashboard/{machineCode}/shared-templates";
                var result = await GetAsync<List<SharedTemplateSummaryDto>>(endpoint);
                // A null response becomes an empty list.
                return result ?? new List<SharedTemplateSummaryDto>();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error fetching shared templates for machine {MachineCode}", machineCode);
                // An empty list is returned when an exception is caught.
                return new List<SharedTemplateSummaryDto>();
            }
        }

        /// <inheritdoc/>
        public async Task<SharedTemplateDetailDto?> GetSharedTemplateAsync(string machineCode, string templateId)
        {
            // Null is returned both when the template is missing and when the request fails.
            try
            {
                // The template id is inserted into the URL path as given.
                var endpoint = $"api/dashboard/{machineCode}/shared-templates/{templateId}";
                // The detail DTO is returned unchanged, so it may be null.
                return await GetAsync<SharedTemplateDetailDto>(endpoint);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error fetching shared template {TemplateId} for machine {MachineCode}", templateId, machineCode);
                // Null is returned when an exception is caught.
                return null;
            }
        }

        /// <inheritdoc/>
        public async Task<CustomTabConfigDto?> AcceptSharedTemplateAsync(string machineCode, string templateId)
        {
            // Accepting a template returns the custom tab it produces, or null when the request
            // fails.
            try
            {
                // The accept action is addressed to the template itself, under the machine.
                var endpoint = $"api/dashboard/{machineCode}/shared-templates/{templateId}/accept";
                // An empty anonymous object is sent, so the POST has a JSON body even though the
                // action needs no data.
                return await PostAsync<object, CustomTabConfigDto>(endpoint, new { });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error accepting shared template {TemplateId} for machine {MachineCode}", templateId, machineCode);
                // Null is returned when an exception is caught.
                return null;
            }
        }

        /// <inheritdoc/>
        public async Task<List<ProjectUserDto>?> GetProjectUsersAsync(string machineCode)
        {
            // Errors give an empty list, the same as a project with no users.
            try
            {
                // Users are looked up through the machine code and not through a project id.
                var endpoint = $"api/dashboard/{machineCode}/project-users";
                var result = await GetAsync<List<ProjectUserDto>>(endpoint);
                // A null response becomes an empty list.
                return result ?? new List<ProjectUserDto>();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error fetching project users for machine {MachineCode}", machineCode);
                // An empty list is returned when an exception is caught.
                return new List<ProjectUserDto>();
            }
        }
    }
}
