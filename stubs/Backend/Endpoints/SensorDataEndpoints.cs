// Stand-in for the client's HTTP backend: the live data paths (LiveDataService): the latest value of chosen
// sensors (GET for a few, POST for many), of all sensors of a machine, and a release tag's current state.
using StubBackend.State;

namespace StubBackend.Endpoints;

public static class SensorDataEndpoints
{
    public sealed record LatestBody(string? ServerName, string? MachineCode, List<int>? SensorIds, string? PlcSource, int? SensorType);

    public static IEndpointRouteBuilder MapSensorDataEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapGet("api/SensorData/latest", (string machineCode, int[]? sensorIds, BackendState state) =>
            Latest(state, machineCode, sensorIds ?? []));

        app.MapPost("api/SensorData/latest", (LatestBody body, BackendState state) =>
            Latest(state, body.MachineCode, body.SensorIds ?? []));

        app.MapGet("api/SensorData/latest-all", (string machineCode, BackendState state) =>
            state.FindMachine(machineCode) is not { } machine
                ? Results.NotFound()
                : Results.Ok(state.Tags.Values.Select(t => ToDto(state, machine, t)).OfType<object>().ToList()));

        app.MapGet("api/releases/{tagId:int}", (int tagId, string machineCode, BackendState state) =>
        {
            if (state.FindMachine(machineCode) is not { } machine || !state.Tags.TryGetValue(tagId, out var tag) || tag.Kind != "release")
                return Results.NotFound();
            var latest = state.Simulation.Latest(machine, tag, state.Now);
            return Results.Ok(new
            {
                SensorId = tag.Id,
                machine.MachineCode,
                tag.PlcSource,
                tag.Description,
                ValueBoolean = latest?.Value > 0.5,
                Timestamp = latest?.Time
            });
        });
        return app;
    }

    private static IResult Latest(BackendState state, string? machineCode, IEnumerable<int> sensorIds)
    {
        if (state.FindMachine(machineCode) is not { } machine) return Results.NotFound();
        return Results.Ok(sensorIds.Distinct()
            .Select(id => state.Tags.TryGetValue(id, out var tag) ? ToDto(state, machine, tag) : null)
            .OfType<object>()
            .ToList());
    }

    /// <summary>The client's SensorType number for a tag kind (IO, Release, Error, Warning, Alert, General).</summary>
    public static int SensorType(Tag tag) => tag.Kind switch
    {
        "io" => 0,
        "release" => 1,
        "error" => 2,
        "alert" => tag.IsWarning ? 3 : 4,
        _ => 5
    };

    /// <summary>
    /// The latest sample of a tag as the client's TimeSeriesDataDto (value in the slot its DataType names), or
    /// null if the machine has no sample of it yet.
    /// </summary>
    public static object? ToDto(BackendState state, Machine machine, Tag tag)
    {
        if (state.Simulation.Latest(machine, tag, state.Now) is not { } latest) return null;
        return new
        {
            // Unique per sample: minutes since 1970 and the tag id.
            Id = (long)(latest.Time - DateTimeOffset.UnixEpoch).TotalMinutes * 100_000 + tag.Id,
            SensorId = tag.Id,
            ServerName = $"{machine.MachineCode}-{tag.PlcSource}",
            machine.MachineCode,
            tag.PlcSource,
            SensorType = SensorType(tag),
            tag.DataType,
            ValueNumeric = tag.DataType == "double" ? latest.Value : (double?)null,
            ValueBoolean = tag.DataType == "bool" ? latest.Value > 0.5 : (bool?)null,
            ValueInteger = tag.DataType == "int" ? (int)latest.Value : (int?)null,
            Timestamp = latest.Time
        };
    }
}
