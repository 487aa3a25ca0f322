/*
 * Drives CustomTabViewModel and CustomTabGraphsWindowViewModel on the Avalonia UI thread against
 * the HTTP backend of BackendFixture, using real DashboardService, CustomTabService, TagService,
 * LanguageService and CsvExportService. OpenPageAsync first creates a tab through
 * CustomTabService, then builds the page and applies the four-hour range before InitializeAsync
 * receives the stored tab. Saved state is read back through DashboardService.GetCustomTabsAsync,
 * so the assertions see what reached the backend rather than only the in-memory configuration. The
 * export test depends on the file dialog answering with this instance's temporary path.
 */
using Avalonia.Headless.XUnit;
using LiveChartsCore.Kernel.Sketches;
using Microsoft.Extensions.Logging.Abstractions;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Application.Services.NewBE;
using SellaTra.Presentation.Models.Charts;
using SellaTra.Presentation.Models.Dashboard;
using SellaTra.Presentation.Models.Timeline;
using SellaTra.Presentation.ViewModels.Dashboard;

namespace SellaTra.Tests.Dashboard;

/// <summary>
/// A custom tab page against the backend stand-in: its graphs, the settings panel's view model and the
/// graphs window. On the UI thread, as in the app (the legend brushes are Avalonia objects).
/// </summary>
public class CustomTabPageTests : IClassFixture<BackendFixture>
{
    private const string Machine = "TBM-01";
    private readonly BackendFixture _backend;
    /// <summary>
    /// The keys follow CLR member names, with get_ for property getters; both the selected and the
    /// current machine code answer TBM-01.
    /// </summary>
    private readonly IProjectMachineContext _context =
        Fake<IProjectMachineContext>.With(new() { ["get_SelectedMachineCode"] = Machine, ["GetCurrentMachineCode"] = Machine });
    private readonly DashboardService _dashboard;
    private readonly CustomTabService _tabs;
    private readonly DateTime _start;
    /// <summary>
    /// xUnit builds a new instance per test, so each test exports into its own temporary file.
    /// </summary>
    private readonly string _csvPath = Path.GetTempFileName();

    public CustomTabPageTests(BackendFixture backend)
    {
        _backend = backend;
        _dashboard = new DashboardService(backend.HttpClientFactory, NullLogger<DashboardService>.Instance, _context, new AppTimeProvider(), null!);
        _tabs = new CustomTabService(_dashboard, _context, NullLogger<CustomTabService>.Instance);
        // 08:00-12:00 UTC of a simulated day, when the machine works.
        _start = backend.State.Simulation.Start.UtcDateTime.AddDays(1).AddHours(8).ToLocalTime();
    }

    private ILanguageService Language() =>
        new LanguageService(NullLogger<LanguageService>.Instance, Fake<IConfigurationService>.With(new()), _context, _backend.HttpClientFactory);

    /// <summary>A new tab with one graph of the tags (the last one on the right axis), opened over four hours.</summary>
    private async Task<(CustomTabViewModel Page, CustomTabConfiguration Tab)> OpenPageAsync(params int[] tagIds)
    {
        // The title carries a fresh Guid because the class fixture, and with it the backend state,
        // is shared by every test in the class, so tabs stored by earlier tests remain.
        var tab = await _tabs.AddCustomTabAsync(new CustomTabConfiguration
        {
            Title = "Page " + Guid.NewGuid(),
            Graphs = [new GraphConfiguration { Id = "g1", Title = "Graph 1", TagIds = [.. tagIds], TagAxisIds = { [tagIds[^1]] = "right" } }]
        });
        var page = new CustomTabViewModel(_dashboard, _tabs, new TagService(_backend.HttpClientFactory, NullLogger<TagService>.Instance, _context),
            Language(), Fake<IFileDialogService>.With(new() { ["PickSavePathAsync"] = Task.FromResult<string?>(_csvPath) }),
            new CsvExportService(NullLogger<CsvExportService>.Instance), NullLogger<CustomTabViewModel>.Instance);
        page.ApplyDateRangeToCustomTab(_start, _start.AddHours(4));
        await page.InitializeAsync(tab, false);
        return (page, tab);
    }

    [AvaloniaFact]
    public async Task GraphsLoadTagHistoryWithTheSharedTimelineSections()
    {
        var (page, _) = await OpenPageAsync(7859, 4638);
        var graph = Assert.Single(page.Graphs);
        // Set before the shared analysis arrives. Of the two segments, only the advance one is
        // expected as a section, starting at _start.
        graph.Configuration.ShowAdvanceSegment = true;

        page.SetSharedAnalysis(new TimelineAnalysis
        {
            Segments =
            [
                new TimelineSegment { Type = SegmentType.Advance, Start = _start, End = _start.AddHours(1) },
                new TimelineSegment { Type = SegmentType.Maintenance, Start = _start.AddHours(1), End = _start.AddHours(2) }
            ]
        });

        Assert.Equal(["Thrust force", "Advance speed"], graph.Legend.Select(l => l.Name));
        Assert.All(graph.Series, s => Assert.NotEmpty((IEnumerable<CustomDataPoint>)s.Values!));
        // Series 0 is on the left axis and series 1 on the right axis, matching the TagAxisIds
        // entry for the last tag, 4638.
        Assert.Equal([0, 1], graph.Series.Cast<ICartesianSeries>().Select(s => s.ScalesYAt));
        Assert.Equal(_start.Ticks, Assert.Single(graph.Sections).Xi);
        // Hiding a legend entry hides the series at the same index.
        graph.Legend[1].IsVisible = false;
        Assert.False(graph.Series[1].IsVisible);
    }

    [AvaloniaFact]
    public async Task SettingsAreSavedWithTheDataPointSelection()
    {
        var (page, tab) = await OpenPageAsync(7859);
        var graph = page.SelectedGraph!;

        page.SearchText = "speed advance";
        page.MatchAllWords = false;
        // With MatchAllWords off, either word matches, which brings in tag 56 as well as 4638.
        // With it on, only 4638 matches both words.
        Assert.Equal([56, 4638], page.FilteredDataPoints.Select(t => t.TagID));
        page.MatchAllWords = true;
        var speed = Assert.Single(page.FilteredDataPoints);
        speed.SelectedAxisId = "right";
        speed.IsSelected = true;
        // Awaits the command run that is in progress after the tick, so the read-back below sees
        // the stored tag list.
        await page.StoreSelectedGraphTagsCommand.ExecutionTask!;
        Assert.Equal([7859, 4638], (await _dashboard.GetCustomTabsAsync(Machine))!.Single(t => t.Id == tab.Id).Graphs.Single().TagIds);
        graph.Configuration.Title = "Speed and thrust";
        graph.Configuration.XAxisDisplayMode = XAxisDisplayMode.Ring;
        page.AddReferenceLineCommand.Execute(null);
        graph.ReferenceLines[0].Value = 40;
        graph.YAxes[0].MaxLimit = 5000;
        // Title, X axis mode, reference line and left-axis limit have been changed in memory only;
        // after SaveSettings all four are expected back from the backend.
        await page.SaveSettingsCommand.ExecuteAsync(null);

        var stored = (await _dashboard.GetCustomTabsAsync(Machine))!.Single(t => t.Id == tab.Id).Graphs.Single();
        Assert.Equal(2, graph.Series.Count);
        Assert.Equal("Speed and thrust", stored.Title);
        Assert.Equal("right", stored.TagAxisIds[4638]);
        Assert.Equal(XAxisDisplayMode.Ring, stored.XAxisDisplayMode);
        Assert.Equal(40, Assert.Single(stored.ReferenceLines).Value);
        Assert.Equal(5000, stored.AxisConfigurations.Single(a => a.Id == "left").MaxLimit);
    }

    [AvaloniaFact]
    public async Task TheTickedGraphsAreExportedToTheChosenCsvFile()
    {
        var (page, _) = await OpenPageAsync(7859);
        // The added graph is expected to be titled Graph 2 and to be the one the data point list
        // edits, so tag 4638 goes to it.
        await page.AddGraphCommand.ExecuteAsync(null);
        page.FilteredDataPoints.Single(t => t.TagID == 4638).IsSelected = true;
        await page.StoreSelectedGraphTagsCommand.ExecutionTask!;

        // Only the first graph is ticked, so the CSV header holds just its Thrust force column.
        page.Graphs[0].IsSelected = true;
        await page.ExportCsvCommand.ExecuteAsync(null);

        var lines = File.ReadAllLines(_csvPath);
        Assert.Equal(("Graph 2", 1), (page.Graphs[1].Configuration.Title, page.Graphs[1].Series.Count));
        Assert.Equal("Datetime;Thrust force", lines[0]);
        // Four hours of history should give more than ten rows; the exact count is not fixed.
        Assert.True(lines.Length > 10);
    }

    [AvaloniaFact]
    public async Task GraphsWindowKeepsZoomAndHoverInStepAndDeletesAGraph()
    {
        // Two graphs of the same tag, built with a tag lookup that returns null for every id.
        var copies = new[] { "Graph 1", "Graph 2" }.Select(title =>
            new GraphViewModel(new GraphConfiguration { Title = title, TagIds = [7859] }, _dashboard, _ => null, NullLogger.Instance));
        var window = new CustomTabGraphsWindowViewModel(copies, "Page", Language());
        await window.ApplyDateRangeAsync(_start, _start.AddHours(4));
        var (first, second) = (window.Graphs[0], window.Graphs[1]);

        // Zooming the first graph's X axis to the second hour and hovering at 90 minutes must be
        // mirrored on the second graph.
        first.XAxes[0].MinLimit = _start.AddHours(1).Ticks;
        first.XAxes[0].MaxLimit = _start.AddHours(2).Ticks;
        first.ReportHover(_start.AddMinutes(90), 1000);

        Assert.Equal(_start.AddHours(1).Ticks, second.XAxes[0].MinLimit);
        Assert.Equal(_start.AddHours(2).Ticks, second.XAxes[0].MaxLimit);
        Assert.Equal(_start.AddMinutes(90), second.SyncedHoverTime);
        // The hover text begins with the hovered time in day.month.year hour:minute:second form.
        Assert.StartsWith(_start.AddMinutes(90).ToString("dd.MM.yyyy HH:mm:ss"), second.HoverText);
        // A section spanning the hover time marks it on the second chart.
        Assert.Contains(second.Sections, s => s.Xi < _start.AddMinutes(90).Ticks && s.Xj > _start.AddMinutes(90).Ticks);

        // Deleting the second graph through its own command removes it from the window's list.
        second.DeleteGraphCommand.Execute(null);
        Assert.Equal([first], window.Graphs);
    }
}
