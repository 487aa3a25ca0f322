/*
 * Opens the production dashboard page the way the dashboard does and checks it against the backend
 * fixture's configured tags and charts: both charts, zoom kept across charts and reloaded in
 * detail, hover text, and CSV export. Each test gets a new service provider from
 * DashboardServices.Build, which writes exports to a temporary path of its own, and a four-hour
 * window. OpenAsync must run before any assertion on the page. The last test calls
 * CsvExportService directly with hand-built series to pin the exact row format. Dispose frees the
 * provider and removes the export file.
 */
using Avalonia.Headless.XUnit;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Charts;
using SellaTra.Presentation.Models.Dashboard;
using SellaTra.Presentation.Models.Timeline;
using SellaTra.Presentation.ViewModels.Dashboard;

namespace SellaTra.Tests.Dashboard;

/// <summary>
/// The Production page against the backend stand-in, loaded as DashboardViewModel loads it, over four working
/// hours of a simulated day.
/// </summary>
[Collection(UiThread.Collection)]
public class ProductionPageTests : IClassFixture<BackendFixture>, IDisposable
{
    private readonly BackendFixture _backend;
    /// <summary>
    /// xUnit creates a new instance for each test, so each test writes to its own file and never
    /// reads another test's export.
    /// </summary>
    private readonly string _exportPath = Path.Combine(Path.GetTempPath(), $"production-{Guid.NewGuid():N}.csv");
    private readonly ServiceProvider _app;
    private readonly DateTime _start;
    private readonly DateTime _end;

    public ProductionPageTests(BackendFixture backend)
    {
        _backend = backend;
        _app = DashboardServices.Build(backend, _exportPath);
        // The shift is done in UTC and only then converted to local time, so the window starts one
        // day and eight hours after the simulation start whatever the machine's offset. The
        // assertions compare the points' DateTime values with these local values.
        _start = backend.State.Simulation.Start.UtcDateTime.AddDays(1).AddHours(8).ToLocalTime();
        _end = _start.AddHours(4);
    }

    /// <summary>
    /// Reads a series' points. Every series on this page is taken to be a
    /// LineSeries&lt;CustomDataPoint&gt;, so any other series type fails on the cast.
    /// </summary>
    private static List<CustomDataPoint> Points(ISeries series) => ((LineSeries<CustomDataPoint>)series).Values!.ToList();

    /// <summary>As DashboardViewModel.LoadProductionContent: range, charts, the shared analysis.</summary>
    private async Task<(ProductionViewModel Page, TimelineAnalysis Analysis)> OpenAsync(int targetPoints = 1200)
    {
        var page = _app.GetRequiredService<ProductionViewModel>();
        // Set before the first load, so that load is limited to this many points. The zoom test
        // lowers it to 100, leaving room for a detailed reload to return more points.
        page.TargetDataPointsChart1 = targetPoints;
        page.SetDateRange(_start, _end);
        await page.LoadChartDataAsync(_start, _end);
        var analysis = await _app.GetRequiredService<IAnalysisService>().AnalyzeTimelineAsync(_start, _end);
        // SetTimelineAnalysisAsync posts work to the Avalonia dispatcher. RunAsync runs the queued
        // jobs while waiting, because without a platform nothing else runs them. The charts are
        // loaded first and the graphs window data is synced last.
        await UiThread.RunAsync(page.SetTimelineAnalysisAsync(analysis));
        page.SyncGraphsWindowData();
        return (page, analysis);
    }

    [AvaloniaFact]
    public async Task BothChartsShowTheConfiguredTagsWithTheChosenSegments()
    {
        var (page, analysis) = await OpenAsync();
        // Set after loading: the test expects SectionsChart1 to reflect the flag without another
        // load.
        page.ShowRingBuildingSegmentChart1 = true;

        var charts = _backend.State.ProductionCharts;
        // Each chart has one series per configured tag, and chart 1 has one Y axis per tag.
        Assert.Equal(charts.Chart1.Count, page.AdvanceSpeedThrustForceSeries.Count);
        Assert.Equal(charts.Chart2.Count, page.PenetrationRotationTorqueSeries.Count);
        Assert.Equal(charts.Chart1.Count, page.YAxes1.Length);
        var speed = _backend.State.Tags[charts.Chart1[0]];
        // The legend entry reads "Description (Unit)" for the first configured tag of chart 1.
        Assert.Equal($"{speed.Description} ({speed.Unit})", page.AdvanceSpeedThrustForceLegend[0].Name);
        Assert.All(page.AdvanceSpeedThrustForceSeries.Concat(page.PenetrationRotationTorqueSeries), series =>
            Assert.All(Points(series), p => Assert.InRange(p.DateTime, _start, _end)));
        Assert.NotEmpty(Points(page.AdvanceSpeedThrustForceSeries[0]));
        // Compared as start ticks in segment order, so the sections must follow the analysis order
        // one to one.
        Assert.Equal(analysis.GetSegments(SegmentType.RingBuilding).Select(s => (double)s.Start.Ticks), page.SectionsChart1.Select(s => s.Xi!.Value));
        // Only chart 1's flag was set, so chart 2 has no sections.
        Assert.Empty(page.SectionsChart2);
        Assert.True(page.OpenGraphsInNewWindowCommand.CanExecute(null));
    }

    [AvaloniaFact]
    public async Task ZoomOnOneChartIsKeptOnTheOtherAndTheZoomedRangeReloadsInDetail()
    {
        var (page, _) = await OpenAsync(targetPoints: 100);
        // A 30-minute window starting one hour into the four-hour range.
        var (zoomStart, zoomEnd) = (_start.AddHours(1), _start.AddHours(1).AddMinutes(30));
        // Counted on the coarse 100-point load, before zooming, to compare with the reload.
        var before = Points(page.AdvanceSpeedThrustForceSeries[0]).Count(p => p.DateTime >= zoomStart && p.DateTime <= zoomEnd);

        // As the view does when the user zooms chart 1.
        (page.XAxesChart1[0].MinLimit, page.XAxesChart1[0].MaxLimit) = (zoomStart.Ticks, zoomEnd.Ticks);
        page.SyncZoomBetweenCharts(page.XAxesChart1[0], page.XAxesChart2[0]);
        // The reload takes its range from the current zoom, which the next assertion reads back as
        // CurrentZoomStart and CurrentZoomEnd.
        await page.ReloadDataForZoomLevelCommand.ExecuteAsync(null);
        // Ten minutes into the zoom window. The popup for chart 1 opens with a ring line and one
        // line per legend name.
        page.UpdateHoverText(zoomStart.AddMinutes(10));

        Assert.Equal((zoomStart.Ticks, zoomEnd.Ticks), (page.XAxesChart2[0].MinLimit, page.XAxesChart2[0].MaxLimit));
        Assert.Equal((zoomStart, zoomEnd), (page.CurrentZoomStart, page.CurrentZoomEnd));
        var reloaded = Points(page.AdvanceSpeedThrustForceSeries[0]);
        Assert.All(reloaded, p => Assert.InRange(p.DateTime, zoomStart, zoomEnd));
        // With the same 30 minutes now loaded in detail, more points fall in the window than the
        // coarse load gave it.
        Assert.True(reloaded.Count > before);
        Assert.True(page.IsHoverPopup1Open);
        Assert.Contains("Ring: ", page.HoverText1);
        Assert.Contains(page.AdvanceSpeedThrustForceLegend[0].Name + ": ", page.HoverText1);
    }

    [AvaloniaFact]
    public async Task ExportWritesBothChartsInTheVisibleRangeToTheChosenFile()
    {
        var (page, _) = await OpenAsync();
        // Only chart 1's axis is narrowed, to the third hour, and no sync is called. The export
        // therefore takes its visible range from chart 1.
        var (from, to) = (_start.AddHours(2), _start.AddHours(3));
        (page.XAxesChart1[0].MinLimit, page.XAxesChart1[0].MaxLimit) = (from.Ticks, to.Ticks);

        // The file written is the path the services were built with.
        await page.ExportGraphsAsync(null!);

        var lines = File.ReadAllLines(_exportPath);
        var names = page.AdvanceSpeedThrustForceSeries.Concat(page.PenetrationRotationTorqueSeries).Select(s => s.Name);
        // The header is Datetime, every series name of both charts in order, then Ring, Chainage
        // and Segment, separated by ';'.
        Assert.Equal(string.Join(';', ["Datetime", .. names, "Ring", "Chainage", "Segment"]), lines[0]);
        // One data row per point of chart 1's first series inside the hour (the header line is
        // subtracted).
        Assert.Equal(Points(page.AdvanceSpeedThrustForceSeries[0]).Count(p => p.DateTime >= from && p.DateTime <= to), lines.Length - 1);
    }

    [AvaloniaFact]
    public async Task CsvRowsMergeTheSeriesByTimestampWithinTheVisibleRange()
    {
        var t = new DateTime(2025, 3, 1, 10, 0, 0);
        // Builds a named series from (minute after t, value) pairs. A null value makes a point
        // with no value.
        LineSeries<CustomDataPoint> Series(string name, params (int Minute, double? Value)[] points) => new()
        {
            Name = name, Values = points.Select(p => new CustomDataPoint(t.AddMinutes(p.Minute), p.Value, 0, 0, "")).ToList()
        };
        var analysis = new TimelineAnalysis
        {
            Segments = [new TimelineSegment { Type = SegmentType.Advance, Start = t, End = t.AddMinutes(10), Ring = 7, StartChainage = 100, EndChainage = 101 }]
        };

        // Range t to t+5 min, so Speed's point at minute 9 is left out. The rows are the union of
        // timestamps 0, 1 and 2. A missing or null value gives an empty cell, and the reference
        // line adds a column holding its value, 4. Chainage is interpolated over the 10-minute
        // segment from 100 to 101: minute 1 gives 100.1 and minute 2 gives 100.2.
        await new CsvExportService(NullLogger<CsvExportService>.Instance).ExportProductionGraphsAsync(
            [Series("Speed; mm/min", (0, 1.5), (2, 2), (9, 5))], [Series("Torque", (1, null), (2, 30))],
            [new ReferenceLineSettings { Label = "Limit", Value = 4 }], null!, t.Ticks, t.AddMinutes(5).Ticks, analysis, _exportPath);

        Assert.Equal(
        [
            "Datetime;\"Speed; mm/min\";Torque;Limit;Ring;Chainage;Segment",
            "2025-03-01 10:00:00;1.5;;4;7;100;Advance",
            "2025-03-01 10:01:00;;;4;7;100.1;Advance",
            "2025-03-01 10:02:00;2;30;4;7;100.2;Advance"
        ], File.ReadAllLines(_exportPath));
    }

    public void Dispose()
    {
        // File.Delete does not throw when the file was never written, so tests that do not export
        // still clean up.
        _app.Dispose();
        File.Delete(_exportPath);
    }
}
