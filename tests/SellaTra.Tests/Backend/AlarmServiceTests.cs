/*
 * Checks AlarmService against the in-process backend from BackendFixture: alerts over the second
 * simulated day split into one warning and two alarms, and the warning's detail rows add up to its
 * summary.
 */
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.Logging.Abstractions;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Application.Services.NewBE;

namespace SellaTra.Tests.Backend;

public class AlarmServiceTests : IClassFixture<BackendFixture>
{
    private readonly BackendFixture _backend;

    public AlarmServiceTests(BackendFixture backend) => _backend = backend;

    [AvaloniaFact]
    public async Task AlertsOverARangeSplitIntoWarningsAndAlarmsWithTheirOccurrences()
    {
        // The context fake answers only the SelectedMachineCode getter, so the service reads
        // TBM-01 from it; every other member returns a default.
        var context = Fake<IProjectMachineContext>.With(new() { ["get_SelectedMachineCode"] = "TBM-01" });
        var service = new AlarmService(_backend.HttpClientFactory, NullLogger<AlarmService>.Instance, context,
            Fake<ILanguageService>.With(new()), Fake<ITagService>.With(new()));
        var start = _backend.State.Simulation.Start.UtcDateTime.AddDays(1);

        var (warnings, alarms) = await service.GetWarningAndAlarmSummariesAsync(start, start.AddDays(1));
        var warning = Assert.Single(warnings);
        var details = await service.GetWarningAlarmDetailsAsync(warning, start, start.AddDays(1));

        Assert.Equal([301, 302], alarms.Select(a => a.SensorId).Order());
        Assert.True(warning.NrOfTimesOccurred > 0);
        // Each occurrence is one detail row, and the per-row durations must add up to the
        // summary's total duration.
        Assert.Equal(warning.NrOfTimesOccurred, details.Count);
        Assert.Equal(warning.DurationInSeconds, details.Sum(d => d.DurationInSeconds));
    }
}
