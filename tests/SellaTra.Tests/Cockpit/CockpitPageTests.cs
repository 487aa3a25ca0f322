/*
 * Drives CockpitViewModel for TBM-01 against the in-process backend and compares what its pages
 * show with the values the backend's simulation reports for the same instant. Services wires the
 * view model the way the app registers it, and OpenAsync makes a fresh scope per test and loads
 * the cockpit. WaitUntilAsync polls until the page's refresh, set to 0.2 s, has caught up. Latest
 * and CurrentRing read expected values straight from BackendState, so the checks hold at whatever
 * moment the test runs.
 */
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Api;
using SellaTra.Presentation.Models.Cockpit;
using SellaTra.Presentation.Models.Configuration;
using SellaTra.Presentation.Models.Localization;
using SellaTra.Presentation.ViewModels.Cockpit;
using SellaTra.Tests.Maintenance;
using StubBackend.State;

namespace SellaTra.Tests.Cockpit;

/// <summary>
/// The Cockpit page against the backend stand-in, joined as the app registers it (the page and the
/// custom page provider in a session scope), for TBM-01 of P100, refreshing every 0.2 s.
/// Runs alone (no other test touches Avalonia meanwhile).
/// </summary>
[Collection(SellaTra.Tests.Dashboard.UiThread.Collection)]
public class CockpitPageTests : IClassFixture<BackendFixture>
{
    private const string MachineCode = "TBM-01";
    private readonly BackendFixture _backend;
    private readonly Machine _machine;
    /// <summary>
    /// Scope of the most recent OpenAsync; tests use it to resolve scoped services such as the
    /// language service.
    /// </summary>
    private IServiceProvider _session = null!;

    public CockpitPageTests(BackendFixture backend)
    {
        _backend = backend;
        // The machine record is looked up once, because Latest and CurrentRing need it to query
        // the simulation.
        _machine = backend.State.FindMachine(MachineCode)!;
    }

    private async Task<CockpitViewModel> OpenAsync()
    {
        // Each call builds a new provider and scope, so scoped services such as the cockpit and
        // its custom page provider are fresh per test.
        _session = Services().BuildServiceProvider().CreateScope().ServiceProvider;
        var cockpit = _session.GetRequiredService<CockpitViewModel>();
        // Tests read tabs and pages only after LoadAsync has completed.
        await cockpit.LoadAsync();
        return cockpit;
    }

    private ServiceCollection Services()
    {
        // The same 3600 appears as the divisor in the Home test's progress check, and 1.5 appears
        // again in the theoretical ring volume check.
        var machine = new MachineConfigDto(11, MachineCode, 1, 1, null, "TBM 1 East", true, 2400, 1.5, 3600, new TagConfiguration());
        var services = _backend.Services();
        // In-memory configuration sets the cockpit refresh to 0.2 s, so WaitUntilAsync's 50 ms
        // polls see new values within a few rounds.
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["RefreshIntervals:Lan:CockpitSeconds"] = "0.2"
        }).Build());
        // The context fake answers the SelectedMachineCode getter, GetCurrentMachineCode and the
        // SelectedMachine getter with the record above; unlisted members return defaults.
        services.AddSingleton(Fake<IProjectMachineContext>.With(new()
        {
            ["get_SelectedMachineCode"] = MachineCode, ["GetCurrentMachineCode"] = MachineCode, ["get_SelectedMachine"] = machine
        }));
        services.AddSingleton(Fake<IConfigurationService>.With(new()));
        // ConfirmAsync returns a completed true, so any confirmation resolves at once without a
        // dialog.
        services.AddSingleton(Fake<IDialogService>.With(new() { ["ConfirmAsync"] = Task.FromResult(true) }));
        services.AddSingleton(LanguageFake.Create(SupportedLanguage.En));
        services.AddSingleton(new AuthenticationStateManager { IsAuthenticated = true, IsConnected = true });
        services.AddSingleton<INavigationMessenger, NavigationMessenger>();
        services.AddSingleton<IInfoCenterService, InfoCenterService>();
        services.AddSingleton<IRefreshIntervalProvider, RefreshIntervalProvider>();
        services.AddSingleton<IUserMachineApiService, UserMachineApiService>();
        services.AddSingleton<ILiveDataService, LiveDataService>();
        services.AddSingleton<ITagService, TagService>();
        services.AddSingleton<ICockpitService, CockpitService>();
        // These two are scoped rather than singleton, so they live per session scope, and
        // OpenAsync creates one such scope per test.
        services.AddScoped<ICockpitCustomPageVmProvider, CockpitCustomPageVmProvider>();
        services.AddScoped<CockpitViewModel>();
        return services;
    }

    /// <summary>
    /// The expected value of a tag is the simulation's latest sample for this machine at the
    /// backend's current time, or null when there is none.
    /// </summary>
    private double? Latest(int tagId) => _backend.State.Simulation.Latest(_machine, _backend.State.Tags[tagId], _backend.State.Now)?.Value;

    /// <summary>
    /// The ring of the simulation segment at the backend's current time; the null-forgiving
    /// operator assumes a segment exists at that time.
    /// </summary>
    private int CurrentRing => _backend.State.Simulation.SegmentAt(_machine, _backend.State.Now)!.Ring;

    private static async Task WaitUntilAsync(Func<bool> condition)
    {
        // Polls every 50 ms and fails with "timed out" once 20 s pass without the condition
        // holding.
        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            await Task.Delay(50);
        }
    }

    [AvaloniaFact]
    public async Task HomeShowsTheMachineStateAndGaugesAndTheExchangeButtonSwitchesAGauge()
    {
        using var cockpit = await OpenAsync();
        // The cockpit has three fixed tabs before any custom page exists.
        Assert.Equal(["Home", "Information", "Excavation analysis"], cockpit.Tabs.Select(t => t.DisplayName));
        var home = Assert.IsType<CockpitStartViewModel>(cockpit.CurrentPage);

        // Waits until four gauges exist and the ring, the chainage (tag 3) and the second gauge
        // (tag 7859) equal the simulation's latest values.
        await WaitUntilAsync(() => home.GaugeDisplays.Count == 4 && home.RingNumber == CurrentRing
            && home.Chainage == Latest(3) && home.GaugeDisplays[1].Gauge.Value == Latest(7859));
        Assert.NotEqual("Initializing...", home.TbmMode);
        // Progress is the chainage as a percentage of 3600, compared to six decimals; for example,
        // a chainage of 900 gives 25.
        Assert.Equal(home.Chainage / 3600 * 100, home.CurrentProgress, 6);
        // A language switch keeps the bar's own labels.
        Assert.Equal(("#324", "#323"), (home.RingLabelText, home.ChainageLabelText));
        // Switching to German after the first check must leave both label texts unchanged.
        _session.GetRequiredService<ILanguageService>().CurrentLanguage = SupportedLanguage.De;
        Assert.Equal(("#324", "#323"), (home.RingLabelText, home.ChainageLabelText));

        var slot = home.GaugeDisplays[0];
        // Only the first slot can switch; executing the switch replaces its gauge with sensor
        // 6352, whose live value arrives on a later refresh.
        Assert.True(slot.CanSwitchGauge);
        Assert.False(home.GaugeDisplays[1].CanSwitchGauge);
        slot.SwitchGaugeCommand.Execute(null);
        Assert.Equal(6352, slot.Gauge.SensorId);
        await WaitUntilAsync(() => slot.Gauge.Value == Latest(6352));

        // Leaving the cockpit clears its current page.
        cockpit.Leave();
        Assert.Null(cockpit.CurrentPage);
    }

    [AvaloniaFact]
    public async Task AHomePageLeftWhileItsGaugesLoadStartsNoLiveReads()
    {
        // The gauge list is held back until the page has been disposed, then released as an empty
        // list.
        var gauges = new TaskCompletionSource<IReadOnlyList<GaugeDisplayViewModel>>();
        var services = Services();
        services.AddSingleton(Fake<ICockpitService>.With(new() { ["GetGaugeDisplaysAsync"] = gauges.Task }));
        // The page is built directly, and the later AddSingleton wins over the CockpitService
        // registration when ICockpitService is resolved, so the page gets the withheld gauges.
        var home = ActivatorUtilities.CreateInstance<CockpitStartViewModel>(services.BuildServiceProvider());

        home.Dispose();
        gauges.SetResult([]);
        // After a one-second wait TbmMode still holds its initial text, so no live read updated
        // the disposed page.
        await Task.Delay(1000);

        Assert.Equal("Initializing...", home.TbmMode);
    }

    [AvaloniaFact]
    public async Task InfoPagesShowTheirConfigurationWithLiveValues()
    {
        using var cockpit = await OpenAsync();
        // Tabs[1] is the Information tab, which opens the first info page.
        cockpit.SelectTabCommand.Execute(cockpit.Tabs[1]);
        Assert.True(cockpit.IsInfoPageTabSelected);

        // The sensor page counts as ready once its roll gauge maximum is 20 and its roll value
        // equals tag 80's latest value.
        await WaitUntilAsync(() => cockpit.CurrentPage is TBMSensorInfoViewModel { RollGaugeMaximum: 20 } tbm && tbm.RollGaugeValue == Latest(80));
        var sensors = (TBMSensorInfoViewModel)cockpit.CurrentPage!;
        Assert.Equal(("TBM | Sensors", "Roll", "Pitch"), (sensors.InfoPageLabel, sensors.GaugeLabel, sensors.PitchBarLabel));
        // Pitch is the bar value converted with InfoPageMath.MillimetresPerMetreToDegrees,
        // compared to nine decimals.
        Assert.Equal(InfoPageMath.MillimetresPerMetreToDegrees(sensors.PitchBarValue), sensors.Pitch, 9);

        cockpit.SelectInfoPageCommand.Execute(cockpit.InfoPages[1]);
        // InfoPages[1] is the topography page, whose X1 and Y2 follow tags 82 and 85.
        await WaitUntilAsync(() => cockpit.CurrentPage is TopographyInfoViewModel topo && topo.X1 == Latest(82) && topo.Y2 == Latest(85));

        cockpit.SelectInfoPageCommand.Execute(cockpit.InfoPages[2]);
        // On the generic page, boolean sensor 200 must show true exactly when the simulation's
        // latest value is above 0.5.
        await WaitUntilAsync(() => cockpit.CurrentPage is GenericInfoViewModel generic
            && generic.SensorData.FirstOrDefault(d => d.SensorId == 200)?.ValueBoolean == Latest(200) > 0.5);
        Assert.Equal("Face and conditioning", ((GenericInfoViewModel)cockpit.CurrentPage!).Title);
    }

    [AvaloniaFact]
    public async Task ExcavationAnalysisChartsTheLastRingsWithReferenceLinesAndPopupTexts()
    {
        using var cockpit = await OpenAsync();
        cockpit.SelectTabCommand.Execute(cockpit.Tabs[2]);
        var page = Assert.IsType<ExcavationAnalysisViewModel>(cockpit.CurrentPage);

        // Both charts must fill with 15 points before any check runs.
        await WaitUntilAsync(() => page.ExcavationBeltScale1Values.Count == 15 && page.GroutChartValues.Count == 15);
        // Expected belt-scale samples, taken from the backend's cockpit state for the same 15-ring
        // window at the same instant.
        var samples = _backend.State.Cockpit.Samples(_backend.State.Simulation, _machine, _backend.State.Now, 15, "belt1");
        var firstRing = samples[0].Ring;
        // The first chart point is the volume of the last sample taken in the first ring.
        Assert.Equal(samples.Where(s => s.Ring == firstRing).Last().Volume, page.ExcavationBeltScale1Values[0]);
        Assert.Equal(5, page.ExcavationReferenceSeries.Count());
        Assert.Equal(2, page.GroutReferenceSeries.Count());
        // Theoretical ring volume: π/4 × 6.4² × 1.5 ≈ 48.25, checked to six decimals.
        Assert.Equal(Math.PI / 4 * 6.4 * 6.4 * 1.5, page.TheoreticalRingVolume!.Value, 6);
        Assert.Equal(CurrentRing, page.CurrentRing);

        Assert.StartsWith($"Ring {firstRing}\nBelt scale 1: ", page.BuildExcavationHistoryTooltipText(0).ReplaceLineEndings("\n"));
        Assert.Contains("Theoretical volume", page.BuildGroutHistoryTooltipText(14));
        // Index 15 lies past the 15 grout points (0 to 14), so the tooltip text is empty.
        Assert.Equal("", page.BuildGroutHistoryTooltipText(15));
    }

    [AvaloniaFact]
    public async Task ACustomPageIsAddedEditedSavedCancelledAndDeleted()
    {
        using var cockpit = await OpenAsync();
        await cockpit.AddCustomPageCommand.ExecuteAsync(null);
        var page = cockpit.CurrentCustomPage!;
        Assert.True(page.IsEditMode);
        // A new page starts in edit mode with six sections.
        Assert.Equal(6, page.CustomSections.Count);

        page.TagTreeViewModel.SearchText = "pressure";
        Assert.NotEmpty(page.TagTreeViewModel.FilteredRoots);
        // Every leaf left by the search has "pressure" in its title, ignoring case.
        Assert.All(page.TagTreeViewModel.FilteredRoots.SelectMany(g => g.FilteredChildren), l => Assert.Contains("pressure", l.Title, StringComparison.OrdinalIgnoreCase));

        var (face, drive) = (page.CustomSections[0], page.CustomSections[1]);
        // Tags 65 and 200 go into the first section in that order; tag 57 goes into the second by
        // double click once that section is selected.
        await page.AddTagToSectionCommand.ExecuteAsync(new AddTagToSectionArgs(face, 65));
        await page.AddTagToSectionCommand.ExecuteAsync(new AddTagToSectionArgs(face, 200));
        page.SelectedSection = drive;
        await page.AddTagByDoubleClickCommand.ExecuteAsync(57);
        // Moving the first row down swaps the two rows, so the stored order becomes 200, 65.
        face.MoveItemDownCommand.Execute(face.Items[0]);
        face.Title = "Face";
        page.CustomSections[5].Visible = false;
        page.TabName = "Shield";
        await page.SaveCommand.ExecuteAsync(null);

        Assert.False(page.IsEditMode);
        Assert.Equal("Shield", cockpit.CustomPages.Single().DisplayName);
        var stored = _backend.State.Cockpit.CustomPages.Single(p => p.Id == page.PageId);
        Assert.Equal("Shield", stored.Name);
        Assert.Equal([200, 65], stored.Sections[0].Items.Select(i => i.TagId));
        Assert.Equal([57], stored.Sections[1].Items.Select(i => i.TagId));
        Assert.False(stored.Sections[5].Visible);
        // After saving, the boolean tag's row is a BooleanSensorItemVm, and the numeric row shows
        // something other than "-" once live data arrives.
        Assert.IsType<BooleanSensorItemVm>(face.Items[0]);
        await WaitUntilAsync(() => ((NumericSensorItemVm)face.Items[1]).Value != "-");

        await page.EditCommand.ExecuteAsync(null);
        drive.RemoveItemCommand.Execute(drive.Items[0]);
        // Cancel drops edits made after Edit, so the removed row for tag 57 comes back.
        page.CancelCommand.Execute(null);
        Assert.Equal(57, page.CustomSections[1].Items.Single().TagId);

        // Deleting removes the page from the cockpit and from the backend, and the selection
        // returns to the Home tab.
        await page.DeletePageCommand.ExecuteAsync(null);
        Assert.Empty(cockpit.CustomPages);
        Assert.DoesNotContain(_backend.State.Cockpit.CustomPages, p => p.Id == page.PageId);
        Assert.Same(cockpit.Tabs[0], cockpit.SelectedTab);
    }
}
