using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Api;
using SellaTra.Presentation.Models.Dashboard;
using SellaTra.Presentation.Models.Timeline;

namespace SellaTra.Application.Services;

/// <summary>
/// The timeline analysis of the selected machine from the backend's timeline
/// (api/dashboard/{machineCode}/timeline). Segments whose type is a SegmentType become the
/// analysis' segments; the other modes (standstills) become Calculated downtime parts named after
/// the mode, with Info severity; the downtime the backend detected comes in as Detected parts.
/// Times are turned into local time of the app's time zone.
/// </summary>
public class AnalysisService : BaseApiService, IAnalysisService
{
    private readonly IProjectMachineContext _projectMachineContext;
    private readonly TimeZoneInfo _localTimeZone;

    public AnalysisService(
        IHttpClientFactory httpClientFactory,
        ILogger<AnalysisService> logger,
        IProjectMachineContext projectMachineContext,
        AppTimeProvider? appTimeProvider = null,
        IInfoCenterService? infoCenterService = null)
        : base(httpClientFactory.CreateClient("ApiClient"), logger, appTimeProvider, infoCenterService)
    {
        _projectMachineContext = projectMachineContext;
        _localTimeZone = (appTimeProvider ?? TimeProvider.System).LocalTimeZone;
    }

    /// <summary>
    /// Without a selected machine, or when the backend has no timeline, the analysis is empty (its
    /// period still set).
    /// </summary>
    public async Task<TimelineAnalysis> AnalyzeTimelineAsync(DateTime startTime, DateTime endTime, AnalysisOptions options = null, CancellationToken cancellationToken = default)
    {
        options ??= new AnalysisOptions();
        var analysis = new TimelineAnalysis
        {
            StartTime = startTime,
            EndTime = endTime,
            OverlapStrategy = options.OverlapStrategy
        };

        var machineCode = _projectMachineContext.SelectedMachineCode;
        if (string.IsNullOrEmpty(machineCode)) return analysis;

        var timeline = await GetAsync<TimelineDataDto>(
            $"api/dashboard/{Uri.EscapeDataString(machineCode)}/timeline?startDate={FormatForApi(startTime)}&endDate={FormatForApi(endTime)}");
        cancellationToken.ThrowIfCancellationRequested();
        if (timeline == null) return analysis;

        foreach (var segment in timeline.Segments ?? [])
        {
            if (Enum.TryParse<SegmentType>(segment.Type, out var type))
            {
                analysis.Segments.Add(new TimelineSegment
                {
                    Type = type,
                    Start = ToLocal(segment.Start),
                    End = ToLocal(segment.End),
                    Mode = segment.Mode,
                    Ring = segment.Ring,
                    StartChainage = segment.StartChainage,
                    EndChainage = segment.EndChainage
                });
            }
            else
            {
                analysis.DowntimeParts.Add(new DowntimePart
                {
                    Start = ToLocal(segment.Start),
                    End = ToLocal(segment.End),
                    Reason = segment.Mode ?? string.Empty,
                    Severity = Severity.Info,
                    Source = DowntimeSource.Calculated
                });
            }
        }

        foreach (var downtime in timeline.Downtimes ?? [])
        {
            analysis.DowntimeParts.Add(new DowntimePart
            {
                Start = ToLocal(downtime.Start),
                End = ToLocal(downtime.End),
                Reason = downtime.Reason ?? string.Empty,
                Severity = Enum.TryParse<Severity>(downtime.Severity, out var severity) ? severity : Severity.Info,
                Source = DowntimeSource.Detected
            });
        }

        Logger.LogDebug("Timeline of {MachineCode}: {Segments} segments, {Parts} downtime parts",
            machineCode, analysis.Segments.Count, analysis.DowntimeParts.Count);
        return analysis;
    }

    private DateTime ToLocal(DateTimeOffset time) => TimeZoneInfo.ConvertTime(time, _localTimeZone).DateTime;
}
