/*
 * Each query reads the selected machine code and builds its URL from it, with times passed through
 * FormatForApi. It calls the base class's GetAsync or PostAsync and turns a null answer (an error
 * status or an empty body) into an empty list. The FilterData overloads build a start and end from
 * the filter bar, then call the DateTime overloads. Live errors and error tags come in as private
 * DTOs and are mapped to display models; live error times are shifted into the app's time zone.
 */
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models;
using SellaTra.Presentation.Models.Charts;
using SellaTra.Presentation.Models.Machines;

namespace SellaTra.Application.Services;

/// <summary>
/// The selected machine's errors from the backend (api/alerts/errors/...): summaries over a
/// period, the occurrences of one error, the errors active now and the error tags; an error tag's
/// raw history comes from the dashboard's tag history. A filter with tag ids goes by POST with the
/// ids in the body; without ids (null or empty) every error is returned. An empty answer gives an
/// empty list.
/// </summary>
public class ErrorsService : BaseApiService, IErrorsService
{
    /// <summary>
    /// The machine code is read again on every request, so after a machine change the next call
    /// asks for the new machine.
    /// </summary>
    private readonly IProjectMachineContext _projectMachineContext;
    /// <summary>
    /// Taken once at construction, from the app's time provider when one is registered, otherwise
    /// from the system's.
    /// </summary>
    private readonly TimeZoneInfo _localTimeZone;

    public ErrorsService(
        IHttpClientFactory httpClientFactory,
        ILogger<ErrorsService> logger,
        IProjectMachineContext projectMachineContext,
        AppTimeProvider? appTimeProvider = null,
        IInfoCenterService? infoCenterService = null)
        : base(httpClientFactory.CreateClient("ApiClient"), logger, appTimeProvider, infoCenterService)
    {
        _projectMachineContext = projectMachineContext;
        _localTimeZone = (appTimeProvider ?? TimeProvider.System).LocalTimeZone;
    }

    private string MachineCode => _projectMachineContext.SelectedMachineCode;

    public async Task<IEnumerable<ErrorSummary>> GetErrorSummariesAsync(DateTime startDateTime, DateTime endDateTime, IEnumerable<int>? selectedTagIds = null)
    {
        const string url = "api/alerts/errors/timerange";
        // Materialised once, so the count check and the POST body use the same list.
        var tagIds = selectedTagIds?.ToList();

        // A null list and an empty list both fail this pattern and go to the GET without tag ids.
        var summaries = tagIds is { Count: > 0 }
            ? await PostAsync<ErrorTimeRangeRequest, List<ErrorSummary>>(url, new ErrorTimeRangeRequest
            {
                MachineCode = MachineCode,
                TagIds = tagIds,
                StartTime = FormatForApi(startDateTime),
                EndTime = FormatForApi(endDateTime)
            })
            : await GetAsync<List<ErrorSummary>>(
                $"{url}?startTime={FormatForApi(startDateTime)}&endTime={FormatForApi(endDateTime)}&machineCode={MachineCode}");

        return summaries ?? [];
    }

    public Task<IEnumerable<ErrorSummary>> GetErrorSummariesAsync(FilterData filterData, IEnumerable<int>? selectedTagIds = null) =>
        GetErrorSummariesAsync(StartOf(filterData), EndOf(filterData), selectedTagIds);

    public async Task<IEnumerable<CurrentError>> GetCurrentErrorsAsync(IEnumerable<int>? selectedTagIds = null)
    {
        // Each id becomes a repeated query parameter: ids 3 and 7 give "&tagIds=3&tagIds=7".
        // Without ids the filter is an empty string, so the request has no tag filter.
        var filter = string.Concat((selectedTagIds ?? []).Select(id => $"&tagIds={id}"));
        var errors = await GetAsync<List<CurrentErrorDto>>($"api/alerts/errors/live?machineCode={MachineCode}{filter}");

        // A null ErrorDateTime stays null. Otherwise an offset time of 10:00+00:00 becomes 12:00
        // in a UTC+02:00 zone; .DateTime drops the offset and leaves the Kind Unspecified.
        return (errors ?? []).Select(e => new CurrentError
        {
            TagID = e.TagId,
            Description = e.Description ?? string.Empty,
            ErrorDateTime = e.ErrorDateTime is { } since ? TimeZoneInfo.ConvertTime(since, _localTimeZone).DateTime : null,
            Unit = e.Unit ?? string.Empty,
            IsError = e.IsError
        }).ToList();
    }

    public async Task<IEnumerable<WarningAlarmDetail>> GetErrorDetailsAsync(int tagId, DateTime startDateTime, DateTime endDateTime)
    {
        var url = $"api/alerts/errors/details?tagId={tagId}&startTime={FormatForApi(startDateTime)}&endTime={FormatForApi(endDateTime)}&machineCode={MachineCode}";
        return await GetAsync<List<WarningAlarmDetail>>(url) ?? [];
    }

    /// <summary>
    /// Same period rule as the summaries overload, so details match the summaries shown for one
    /// filter.
    /// </summary>
    public Task<IEnumerable<WarningAlarmDetail>> GetErrorDetailsAsync(int tagId, FilterData filterData) =>
        GetErrorDetailsAsync(tagId, StartOf(filterData), EndOf(filterData));

    /// <summary>
    /// Every error tag starts selected, so an untouched filter shows all errors.
    /// </summary>
    public async Task<IEnumerable<SelectableTag>> GetAvailableTagsAsync()
    {
        var tags = await GetAsync<List<ErrorTagDto>>($"api/alerts/errors/tags?machineCode={MachineCode}");
        return (tags ?? []).Select(t => new SelectableTag(t.TagId, t.TagDesc ?? string.Empty, isSelected: true)).ToList();
    }

    public async Task<IEnumerable<ChartDataPoint>> GetErrorTagHistoryAsync(int tagId, DateTime startDateTime, DateTime endDateTime)
    {
        var url = $"api/dashboard/{MachineCode}/tag-history/{tagId}?startDate={FormatForApi(startDateTime)}&endDate={FormatForApi(endDateTime)}&bucketSizeMs=0";
        return await GetAsync<List<ChartDataPoint>>(url) ?? [];
    }

    /// <summary>
    /// The filter bar's period: DateRange.From.Date + TimeRange.From to DateRange.To.Date + TimeRange.To.
    /// </summary>
    private static DateTime StartOf(FilterData filterData) => filterData.DateRange.From.Date + filterData.TimeRange.From;

    /// <summary>
    /// .Date drops any time of day on the To date, so a TimeRange.To of 18:00 gives 18:00 on that
    /// day, whatever time DateRange.To held.
    /// </summary>
    private static DateTime EndOf(FilterData filterData) => filterData.DateRange.To.Date + filterData.TimeRange.To;

    /// <summary>
    /// Shapes the backend JSON. The web defaults match camelCase names case-insensitively, and each
    /// nullable field may be absent.
    /// </summary>
    private sealed record CurrentErrorDto(int TagId, string? Description, DateTimeOffset? ErrorDateTime, string? Unit, bool IsError);

    private sealed record ErrorTagDto(int TagId, string? TagDesc);
}
