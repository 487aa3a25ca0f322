/*
 * Resolves DashboardViewModel from DashboardServices.Build and waits on the UI thread until its
 * first load has finished before acting on it. Expected values are not hard-coded. Each test asks
 * the same IFilterSynchronizationService or IDashboardService the dashboard uses for ranges and
 * averages, and compares the answers with the dashboard's properties. Commands run through
 * UiThread.RunAsync, and reloads started by property changes are awaited with
 * UiThread.WaitUntilAsync. Each test instance builds its own provider and disposes it afterwards.
 */
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.DependencyInjection;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.ViewModels.Dashboard;

namespace SellaTra.Tests.Dashboard;

/// <summary>
/// The dashboard opened in its view against the backend stand-in (machine TBM-01): configuration, filters,
/// period navigation, averages and the built-in pages.
/// </summary>
[Collection(UiThread.Collection)]
public class DashboardViewModelTests : IClassFixture<BackendFixture>, IDisposable
{
    private const string Machine = DashboardServices.Machine;
    private readonly BackendFixture _backend;
    private readonly ServiceProvider _app;
    private readonly IFilterSynchronizationService _sync;

    public DashboardViewModelTests(BackendFixture backend)
    {
        _backend = backend;
        _app = DashboardServices.Build(backend);
        _sync = _app.GetRequiredService<IFilterSynchronizationService>();
    }

    /// <summary>
    /// Period bounds combine the date picker with the time-of-day picker; for example, FromDate at
    /// midnight plus a FromTime of 14:00 gives 14:00 on that day.
    /// </summary>
    private static DateTime Start(DashboardViewModel d) => d.FromDate + d.FromTime;
    private static DateTime End(DashboardViewModel d) => d.ToDate + d.ToTime;

    /// <summary>The dashboard as MainViewModel opens it, once its first load has finished.</summary>
    private async Task<DashboardViewModel> OpenAsync()
    {
        var dashboard = _app.GetRequiredService<DashboardViewModel>();
        await UiThread.WaitUntilAsync(() => Loaded(dashboard));
        return dashboard;
    }

    /// <summary>
    /// Counts as loaded once the tag 4638 item shows something other than the underscore
    /// placeholder and none of the loading flags is set.
    /// </summary>
    private static bool Loaded(DashboardViewModel d) =>
        d.Items.Any(i => i.TagId == 4638 && i.BotText != "_") && !d.IsDataLoading && !d.IsFilterLoading && !d.IsAnalysisLoading &&
        !d.IsProjectOverviewLoading && !d.IsProductionLoading && !d.IsDowntimeLoading;

    [AvaloniaFact]
    public async Task OpeningLoadsTheTabsShiftsRangesAndAverageValues()
    {
        var dashboard = await OpenAsync();
        var ranges = await _sync.UpdateRangesFromDateAsync(Machine, Start(dashboard), End(dashboard));
        var averages = await _app.GetRequiredService<IDashboardService>().GetAverageValuesListAsync(Start(dashboard), End(dashboard));
        var format = _app.GetRequiredService<INumberFormatService>().GetNumberFormatInfo();

        Assert.Equal(["PROJECT", "PRODUCTION", "DOWNTIME", "ERRORS"], dashboard.Tabs.Select(t => t.Header));
        Assert.True(dashboard.CanUseCustomTabs);
        Assert.IsType<ProjectOverviewViewModel>(dashboard.CurrentPageContent);
        Assert.Equal(_backend.State.Shifts.Select(s => s.Id), dashboard.Shifts.Select(s => s.Id));
        Assert.Equal((ranges.FromRing, ranges.ToRing, ranges.FromChainage, ranges.ToChainage),
            (dashboard.FromRings, dashboard.ToRings, dashboard.FromChainage, dashboard.ToChainage));
        // The sidebar text is the average formatted with two decimals in the app's number format.
        Assert.Equal(averages.Single(a => a.TagId == 4638).Value!.Value.ToString("F2", format),
            dashboard.NonSeparatorItems.Single(i => i.TagId == 4638).BotText);
        Assert.True(dashboard.IsSidebarVisible);
    }

    [AvaloniaFact]
    public async Task RingChainageAndShiftFiltersSetTheOtherRangesAndTheTotals()
    {
        var dashboard = await OpenAsync();

        var (fromRing, toRing) = (dashboard.FromRings + 2, dashboard.FromRings + 6);
        (dashboard.FromRings, dashboard.ToRings) = (fromRing, toRing);
        await UiThread.RunAsync(dashboard.RefreshDataCommand.ExecuteAsync(null));
        var byRing = await _sync.UpdateRangesFromRingAsync(Machine, fromRing, toRing);
        Assert.Equal((byRing.FromDate, byRing.ToDate), (Start(dashboard), End(dashboard)));
        Assert.Equal(Math.Abs(byRing.ToRing - byRing.FromRing), dashboard.TotalRingsValue);
        Assert.Equal((byRing.ToDate - byRing.FromDate).TotalHours, dashboard.TotalHoursValue, 6);

        var (fromChainage, toChainage) = (dashboard.FromChainage + 1, dashboard.FromChainage + 4);
        (dashboard.FromChainage, dashboard.ToChainage) = (fromChainage, toChainage);
        await UiThread.RunAsync(dashboard.RefreshDataCommand.ExecuteAsync(null));
        var byChainage = await _sync.UpdateRangesFromChainageAsync(Machine, fromChainage, toChainage);
        Assert.Equal((byChainage.FromRing, byChainage.ToRing), (dashboard.FromRings, dashboard.ToRings));
        // The metres total is the absolute span of the chainages the service returns for the
        // requested range.
        Assert.Equal(Math.Abs(byChainage.ToChainage - byChainage.FromChainage), dashboard.TotalMetersValue, 6);

        dashboard.ToDate = dashboard.FromDate.AddDays(1);
        // Picking the late shift sets the time pickers to 14:00 and 22:00.
        dashboard.SelectedShift = dashboard.Shifts.Single(s => s.Id == "late");
        await UiThread.WaitUntilAsync(() => !dashboard.IsFilterLoading);
        Assert.Equal((TimeSpan.FromHours(14), TimeSpan.FromHours(22)), (dashboard.FromTime, dashboard.ToTime));
    }

    [AvaloniaFact]
    public async Task PreviousAndNextMoveThePeriodByItsWholeDays()
    {
        var dashboard = await OpenAsync();
        dashboard.ToDate = dashboard.FromDate.AddDays(2);
        // days is the number of whole days in End minus Start, so with equal from and to times it
        // is 2. Previous moves both dates back by that many days, and next restores them.
        var (from, to, days) = (dashboard.FromDate, dashboard.ToDate, (End(dashboard) - Start(dashboard)).Days);

        await UiThread.RunAsync(dashboard.NavigateDateCommand.ExecuteAsync("previous"));
        var previous = (dashboard.FromDate, dashboard.ToDate);
        await UiThread.RunAsync(dashboard.NavigateDateCommand.ExecuteAsync("next"));

        Assert.Equal((from.AddDays(-days), to.AddDays(-days)), previous);
        Assert.Equal((from, to), (dashboard.FromDate, dashboard.ToDate));
    }

    [AvaloniaFact]
    public async Task ProductionTabShowsItsLoadedChartsWithTheAveragesAndDowntimeHidesThem()
    {
        var dashboard = await OpenAsync();

        // SelectTabCommand is given the tab object here and the header string DOWNTIME below; it
        // accepts both forms.
        await UiThread.RunAsync(dashboard.SelectTabCommand.ExecuteAsync(dashboard.Tabs.Single(t => t.Header == "PRODUCTION")));
        var production = Assert.IsType<ProductionViewModel>(dashboard.CurrentPageContent);
        var sidebarOnProduction = dashboard.IsSidebarVisible;
        await UiThread.RunAsync(dashboard.SelectTabCommand.ExecuteAsync("DOWNTIME"));

        Assert.True(sidebarOnProduction);
        Assert.Equal(2, production.AdvanceSpeedThrustForceSeries.Count);
        Assert.Equal(3, production.PenetrationRotationTorqueLegend.Count);
        Assert.True(production.OpenGraphsInNewWindowCommand.CanExecute(null));
        Assert.IsType<DowntimeViewModel>(dashboard.CurrentPageContent);
        // On Downtime the sidebar is hidden, and the main content spans two columns.
        Assert.False(dashboard.IsSidebarVisible);
        Assert.Equal(2, dashboard.MainContentColumnSpan);
    }

    /// <summary>
    /// Disposes the provider and, with it, the singletons it created.
    /// </summary>
    public void Dispose() => _app.Dispose();
}
