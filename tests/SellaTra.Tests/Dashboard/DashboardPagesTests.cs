/*
 * Checks the Project, Downtime and Errors pages and FilterSynchronizationService against the HTTP
 * backend of BackendFixture. Their output is compared with the segments the backend simulation
 * produces for TBM-01 on the day after the simulation starts. The constructor computes those
 * segments for each test, and Hours sums their durations per machine mode, so each card total can
 * be checked to six decimal places. The analysis comes from AnalysisService over the whole local
 * day. The ring and chainage tests derive their expected dates, rings and strokes from the segment
 * list and the machine's ring geometry.
 */
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.Logging.Abstractions;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Application.Services.NewBE;
using SellaTra.Presentation.Models.Machines;
using SellaTra.Presentation.Models.Timeline;
using SellaTra.Presentation.ViewModels.Dashboard;
using SellaTra.Presentation.ViewModels.Shared;
using StubBackend.State;

namespace SellaTra.Tests.Dashboard;

/// <summary>
/// The Project, Downtime and Errors pages and the filter range synchronisation against the backend stand-in,
/// over one simulated day of TBM-01 (a day with maintenance and a standstill).
/// </summary>
public class DashboardPagesTests : IClassFixture<BackendFixture>
{
    private const string Machine = "TBM-01";
    private readonly BackendFixture _backend;
    private readonly IProjectMachineContext _context =
        Fake<IProjectMachineContext>.With(new() { ["get_SelectedMachineCode"] = Machine, ["GetCurrentMachineCode"] = Machine });
    private readonly ILanguageService _language = Fake<ILanguageService>.With(new());
    private readonly DateTimeOffset _day;
    private readonly List<Segment> _segments;

    public DashboardPagesTests(BackendFixture backend)
    {
        _backend = backend;
        _day = backend.State.Simulation.Start.AddDays(1);
        _segments = backend.State.Simulation.Segments(backend.State.FindMachine(Machine)!, _day, _day.AddDays(1));
    }

    /// <summary>
    /// Total hours of the segments in any of the given modes; for example, Advance plus
    /// RingBuilding is what the production card should show.
    /// </summary>
    private double Hours(params MachineMode[] modes) =>
        _segments.Where(s => modes.Contains(s.Mode)).Sum(s => (s.End - s.Start).TotalHours);

    /// <summary>
    /// Runs the analysis over the full day in local time, the same form in which the segments'
    /// LocalDateTime values are compared below.
    /// </summary>
    private Task<TimelineAnalysis> AnalyzeDayAsync() =>
        new AnalysisService(_backend.HttpClientFactory, NullLogger<AnalysisService>.Instance, _context)
            .AnalyzeTimelineAsync(_day.LocalDateTime, _day.AddDays(1).LocalDateTime);

    private FilterSynchronizationService Sync() => new(_backend.HttpClientFactory, NullLogger<FilterSynchronizationService>.Instance);

    [AvaloniaFact]
    public async Task ProjectPageSplitsThePeriodIntoProductionMaintenanceNoDataAndDowntime()
    {
        var page = new ProjectOverviewViewModel(_language, _context, NullLogger<ProjectOverviewViewModel>.Instance);

        await page.LoadDataWithAnalysisAsync(await AnalyzeDayAsync(), false);

        var cards = page.CardsData;
        Assert.Equal(Hours(MachineMode.Advance, MachineMode.RingBuilding), cards.ProductionCard.Hours, 6);
        Assert.Equal(Hours(MachineMode.Maintenance), cards.MaintenanceCard.Hours, 6);
        Assert.Equal(Hours(MachineMode.NoData), cards.NoDataCard.Hours, 6);
        Assert.Equal(Hours(MachineMode.Standstill), cards.DowntimeCard.Hours, 6);
        // The overview items' percentages must add up to 100, so no part of the period is left
        // unassigned.
        Assert.Equal(100, page.ProjectOverviewData.Items.Sum(i => i.Percentage), 6);
    }

    [AvaloniaFact]
    public async Task DowntimePageShowsTheStandstillsWithTheirDetectedCauses()
    {
        var analysis = await AnalyzeDayAsync();
        var page = new DowntimeViewModel(_language, NullLogger<DowntimeViewModel>.Instance);

        await page.LoadDataWithAnalysisAsync(analysis, false);

        // Every calculated downtime part must match one standstill segment, one to one and in
        // order.
        Assert.Equal(
            _segments.Where(s => s.Mode == MachineMode.Standstill).Select(s => (s.Start.LocalDateTime, s.End.LocalDateTime)),
            analysis.DowntimeParts.Where(p => p.Source == DowntimeSource.Calculated).Select(p => (p.Start, p.End)));
        Assert.Equal(Hours(MachineMode.Standstill), page.Cards.Sum(c => c.Hours), 6);
        // The first card lists each distinct reason of the error-severity resolved parts once;
        // both sides are sorted, so their order does not matter.
        Assert.Equal(
            analysis.GetResolvedDowntimeParts().Where(p => p.Severity == Severity.Error).Select(p => p.Reason).Distinct().Order(),
            page.Cards[0].Items.Select(i => i.Name).Order());
    }

    [AvaloniaFact]
    public async Task ErrorsPageLoadsSummariesDetailsAndFollowsTheFilterRows()
    {
        var alarms = new AlarmService(_backend.HttpClientFactory, NullLogger<AlarmService>.Instance, _context, _language,
            new TagService(_backend.HttpClientFactory, NullLogger<TagService>.Instance, _context));
        var errors = new ErrorsService(_backend.HttpClientFactory, NullLogger<ErrorsService>.Instance, _context);
        var page = new ErrorsViewModel(errors, alarms, _language, NullLogger<ErrorsViewModel>.Instance);
        var (start, end) = (_day.LocalDateTime, _day.AddDays(1).LocalDateTime);

        await page.LoadInitialDataAsync();
        // Only the date range and the time range are filled in, both covering the whole day; the
        // other FilterData arguments are null or zero.
        await page.UpdateDataWithFilterCommand.ExecuteAsync(
            new FilterData(null!, new DateRange(start, end), null!, new TimeRange(start.TimeOfDay, end.TimeOfDay), 0, 0, 0, 0, 0, 0));
        var error = page.ErrorSummaries[0];
        await page.ViewErrorDetailsCommand.ExecuteAsync(error);

        // Expected sensor ids from the backend data: errors 400 and 401, warning 300, and alarms
        // 301 and 302.
        Assert.Equal([400, 401], page.ErrorSummaries.Select(e => e.SensorId));
        Assert.Equal([300], page.WarningSummaries.Select(w => w.SensorId));
        Assert.Equal([301, 302], page.AlarmSummaries.Select(a => a.SensorId));
        // Details of the first error have one row per occurrence, and their durations add up to
        // the summary's duration in seconds.
        Assert.Equal(error.NrOfTimesError, page.Details.Count);
        Assert.Equal(error.Duration, page.Details.Sum(d => d.DurationInSeconds));

        // Each untick reruns the filter command, awaited through ExecutionTask. Unticking every
        // alarm row empties both the warning and the alarm lists, as the last asserts show.
        page.ErrorFilters.Single(t => t.TagID == 401).IsSelected = false;
        await page.UpdateDataWithFilterCommand.ExecutionTask!;
        page.AlarmFilters.ToList().ForEach(c => c.IsSelected = false);
        await page.UpdateDataWithFilterCommand.ExecutionTask!;

        Assert.Equal([400], page.ErrorSummaries.Select(e => e.SensorId));
        Assert.Empty(page.WarningSummaries);
        Assert.Empty(page.AlarmSummaries);
    }

    [AvaloniaFact]
    public async Task RingRangeRunsFromTheStartOfItsFirstRingToTheEndOfItsLast()
    {
        // One past the ring of the first advance segment; its own first and last segments give the
        // expected dates.
        var ring = _segments.First(s => s.Mode == MachineMode.Advance).Ring + 1;

        var ranges = await Sync().UpdateRangesFromRingAsync(Machine, ring, ring + 4);

        Assert.Equal(_segments.First(s => s.Ring == ring).Start.LocalDateTime, ranges.FromDate);
        Assert.Equal(_segments.Last(s => s.Ring == ring + 4).End.LocalDateTime, ranges.ToDate);
        // A whole-ring range is expected to run from stroke 0 to stroke 1500.
        Assert.Equal((ring, ring + 4, 0, 1500), (ranges.FromRing, ranges.ToRing, ranges.FromStroke, ranges.ToStroke));
    }

    [AvaloniaFact]
    public async Task ChainageRangeGivesTheDatesWhoseRangesMatchIt()
    {
        var machine = _backend.State.FindMachine(Machine)!;
        var ring = _segments.First(s => s.Mode == MachineMode.Advance).Ring + 1;
        // Chainage at the start of the ring: start chainage plus the rings since the start ring,
        // times the ring length.
        var ringStart = machine.StartChainage + (ring - machine.StartRing) * machine.RingLength;

        var byChainage = await Sync().UpdateRangesFromChainageAsync(Machine, ringStart + 0.75, ringStart + 5.25);
        var byDate = await Sync().UpdateRangesFromDateAsync(Machine, byChainage.FromDate, byChainage.ToDate);

        // Offsets 0.75 and 5.25 are expected at stroke 750 in ring and in ring+3. So 4.5 metres
        // span three rings, which is 1.5 metres per ring, and half a ring gives stroke 750 of
        // 1500.
        Assert.Equal((ring, ring + 3, 750, 750), (byChainage.FromRing, byChainage.ToRing, byChainage.FromStroke, byChainage.ToStroke));
        Assert.Equal((byChainage.FromRing, byChainage.ToRing), (byDate.FromRing, byDate.ToRing));
        // Converting the chainage result's dates back must give the same rings and, to two
        // decimals, the same chainages.
        Assert.Equal(ringStart + 0.75, byDate.FromChainage, 2);
        Assert.Equal(ringStart + 5.25, byDate.ToChainage, 2);
    }
}
