/*
 * Exercises DashboardService against the in-process backend for TBM-01. A custom tab makes a full
 * save, list and delete round trip, and hourly averaged tag history over four working hours lines
 * up with the direct average query. Each test class instance builds one service, with a context
 * fake that answers GetCurrentMachineCode.
 */
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.Logging.Abstractions;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Application.Services.NewBE;
using SellaTra.Application.Utilities;
using SellaTra.Presentation.Models.Api;
using SellaTra.Presentation.Models.Dashboard;

namespace SellaTra.Tests.Backend;

public class DashboardServiceTests : IClassFixture<BackendFixture>
{
    private readonly BackendFixture _backend;
    private readonly DashboardService _service;

    public DashboardServiceTests(BackendFixture backend)
    {
        _backend = backend;
        var context = Fake<IProjectMachineContext>.With(new() { ["GetCurrentMachineCode"] = "TBM-01" });
        _service = new DashboardService(backend.HttpClientFactory, NullLogger<DashboardService>.Instance, context, new AppTimeProvider(), null!);
    }

    [AvaloniaFact]
    public async Task CustomTabIsSavedListedAndDeleted()
    {
        // The tab carries one graph, so the listing is checked to bring back the nested graph
        // titles as well as the tab's own title.
        var tab = new CustomTabConfigDto { Id = "tab-1", Title = "Thrust", Graphs = [new GraphConfiguration { Title = "Thrust force" }] };

        await _service.SaveCustomTabAsync("TBM-01", tab);
        var listed = Assert.Single(await _service.GetCustomTabsAsync("TBM-01"));

        Assert.Equal("Thrust", listed.Title);
        Assert.Equal("Thrust force", Assert.Single(listed.Graphs).Title);
        // Delete returns true for an existing tab, after which the machine's list is empty again.
        Assert.True(await _service.DeleteCustomTabAsync("TBM-01", "tab-1"));
        Assert.Empty(await _service.GetCustomTabsAsync("TBM-01"));
    }

    [AvaloniaFact]
    public async Task TagHistoryOverARangeHasOneAverageBucketPerInterval()
    {
        // 08:00-12:00 UTC of a simulated day: the machine works then, so every hour has data.
        var start = _backend.State.Simulation.Start.UtcDateTime.AddDays(1).AddHours(8);

        // A four-hour range with a one-hour interval yields four buckets one hour apart, the first
        // covering start to start plus one hour.
        var points = (await _service.GetTagHistoryForRangeAsync(7859, start, start.AddHours(4), TimeSpan.FromHours(1), AggregationMethod.Average)).ToList();
        var firstHour = Assert.Single(await _service.GetTagAveragesAsync([7859], start, start.AddHours(1)));

        Assert.Equal(4, points.Count);
        Assert.Equal(TimeSpan.FromHours(1), points[1].Timestamp - points[0].Timestamp);
        // The first bucket's average must match GetTagAveragesAsync over the same first hour to
        // two decimal places.
        Assert.Equal(firstHour.Average, points[0].Value!.Value, 2);
    }
}
