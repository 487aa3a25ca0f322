/*
 * Asks the backend for a machine's full filter ranges from one kind of range. Each public method
 * builds its own query string and hands it to GetRangesAsync. GetRangesAsync requests the
 * endpoint, maps the private record to FilterRanges and converts both dates into the time zone
 * read at construction. Dates go out through FormatForApi; chainages go out in invariant culture.
 */
using System.Globalization;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Filter;

namespace SellaTra.Application.Services;

/// <summary>
/// Full filter ranges of a machine from the backend (api/dashboard/{machineCode}/filter-ranges),
/// given a date, ring or chainage range. The backend answers in UTC; the dates come back in local
/// time of the app's time zone. Null without a machine or when the backend has no answer.
/// </summary>
public class FilterSynchronizationService : BaseApiService, IFilterSynchronizationService
{
    private readonly TimeZoneInfo _localTimeZone;

    public FilterSynchronizationService(
        IHttpClientFactory httpClientFactory,
        ILogger<FilterSynchronizationService> logger,
        AppTimeProvider? appTimeProvider = null,
        IInfoCenterService? infoCenterService = null)
        : base(httpClientFactory.CreateClient("ApiClient"), logger, appTimeProvider, infoCenterService)
    {
        // The zone is read once here and used for every answer of this instance.
        _localTimeZone = (appTimeProvider ?? TimeProvider.System).LocalTimeZone;
    }

    public Task<FilterRanges> UpdateRangesFromDateAsync(string machineCode, DateTime fromDate, DateTime toDate) =>
        GetRangesAsync(machineCode, $"startDate={FormatForApi(fromDate)}&endDate={FormatForApi(toDate)}");

    public Task<FilterRanges> UpdateRangesFromRingAsync(string machineCode, int fromRing, int toRing) =>
        GetRangesAsync(machineCode, $"fromRing={fromRing}&toRing={toRing}");

    /// <summary>
    /// Invariant culture keeps the decimal point, so 12.5 is sent as 12.5 and not as 12,5 under a
    /// culture with a decimal comma.
    /// </summary>
    public Task<FilterRanges> UpdateRangesFromChainageAsync(string machineCode, double fromChainage, double toChainage) =>
        GetRangesAsync(machineCode,
            $"fromChainage={fromChainage.ToString(CultureInfo.InvariantCulture)}&toChainage={toChainage.ToString(CultureInfo.InvariantCulture)}");

    private async Task<FilterRanges> GetRangesAsync(string machineCode, string query)
    {
        // An empty machine code returns null without any request, as an empty backend answer does
        // below.
        if (string.IsNullOrEmpty(machineCode)) return null;

        // The machine code is escaped because it becomes a path segment. The query is appended
        // exactly as the calling method built it.
        var ranges = await GetAsync<FilterRangesDto>($"api/dashboard/{Uri.EscapeDataString(machineCode)}/filter-ranges?{query}");
        if (ranges == null) return null;

        // ConvertTime keeps the instant and only shifts the offset; .DateTime then drops the
        // offset and gives Kind Unspecified. Example: a FromDate of 22:00 at offset +00:00 becomes
        // 23:00 in a zone one hour ahead.
        return new FilterRanges(
            TimeZoneInfo.ConvertTime(ranges.FromDate, _localTimeZone).DateTime,
            TimeZoneInfo.ConvertTime(ranges.ToDate, _localTimeZone).DateTime,
            ranges.FromRing,
            ranges.ToRing,
            ranges.FromStroke,
            ranges.ToStroke,
            ranges.FromChainage,
            ranges.ToChainage);
    }

    private sealed record FilterRangesDto(
        DateTimeOffset FromDate,
        DateTimeOffset ToDate,
        int FromRing,
        int ToRing,
        int FromStroke,
        int ToStroke,
        double FromChainage,
        double ToChainage);
}
