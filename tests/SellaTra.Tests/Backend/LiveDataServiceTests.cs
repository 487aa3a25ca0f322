/*
 * Checks that LiveDataService reads the latest values of three TBM-01 sensors from the in-process
 * backend and puts each value in the slot of its data type: double, integer or boolean.
 */
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.Logging.Abstractions;
using SellaTra.Application.Services;
using SellaTra.Presentation.Models.Cockpit;

namespace SellaTra.Tests.Backend;

public class LiveDataServiceTests : IClassFixture<BackendFixture>
{
    private readonly BackendFixture _backend;

    public LiveDataServiceTests(BackendFixture backend) => _backend = backend;

    [AvaloniaFact]
    public async Task LatestSensorDataCarriesEachValueInItsTypedSlot()
    {
        var service = new LiveDataService(_backend.HttpClientFactory, NullLogger<LiveDataService>.Instance, null!);

        var data = (await service.GetSensorDataAsync([65, 2, 200], "TBM-01")).ToDictionary(d => d.SensorId);

        Assert.Equal(SensorDataType.Double, data[65].DataType);
        Assert.NotNull(data[65].ValueNumeric);
        Assert.Equal(SensorDataType.Integer, data[2].DataType);
        // The integer sensor's value is at least the machine's start ring from the backend's
        // seeded state.
        Assert.True(data[2].ValueInteger >= _backend.State.FindMachine("TBM-01")!.StartRing);
        Assert.Equal(SensorDataType.Boolean, data[200].DataType);
        Assert.NotNull(data[200].ValueBoolean);
    }
}
