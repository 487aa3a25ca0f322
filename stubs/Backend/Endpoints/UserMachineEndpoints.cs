// Stand-in for the client's HTTP backend: the signed-in user (from the bearer token, see Caller), the user's
// projects and their machines, project features (less those denied to the caller) and machine disabled features,
// a machine's tag lists, and the live status of a machine (mode, ring, chainage, stroke, advance, PLC connection,
// last data, cutter-head rotation angle), computed from the simulation at the current time.
using StubBackend.State;

namespace StubBackend.Endpoints;

public static class UserMachineEndpoints
{
    public static IEndpointRouteBuilder MapUserMachineEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapGet("api/users/me", (HttpContext context, BackendState state) =>
            Caller.SignedIn(context, state) is { } user
                ? Results.Ok(new { user.Id, user.Email, user.DisplayName, user.CompanyName })
                : Results.Unauthorized());

        app.MapGet("api/users/me/projects", (HttpContext context, BackendState state) =>
        {
            if (Caller.SignedIn(context, state) is not { } user) return Results.Unauthorized();
            lock (state.Sync)
            {
                return Results.Ok(state.Projects.Where(p => user.ProjectIds.Contains(p.Id))
                    .Select(p => new { p.Id, p.ProjectCode, p.Name }).ToList());
            }
        });

        app.MapGet("api/projects/{projectId:int}/machines", (int projectId, HttpContext context, BackendState state) =>
        {
            if (Caller.SignedIn(context, state) is not { } user) return Results.Unauthorized();
            if (!user.ProjectIds.Contains(projectId)) return Results.StatusCode(StatusCodes.Status403Forbidden);
            lock (state.Sync)
            {
                return Results.Ok(state.Machines.Where(m => m.ProjectId == projectId).Select(m => new
                {
                    m.Id, m.MachineCode, m.Type, m.ProjectId, m.Description, m.DisplayName, m.IsActive,
                    m.RingTotal, m.RingLength, m.TunnelLength, TagConfiguration = new { }, m.MachineTypeName
                }).ToList());
            }
        });

        app.MapGet("api/projects/{projectId:int}/features", (int projectId, HttpContext context, BackendState state) =>
        {
            lock (state.Sync)
            {
                var denied = Caller.User(context, state).DeniedFeatures.GetValueOrDefault(projectId) ?? [];
                return state.Projects.FirstOrDefault(p => p.Id == projectId) is { } project
                    ? Results.Ok(project.Features.Except(denied, StringComparer.OrdinalIgnoreCase).ToList())
                    : Results.NotFound();
            }
        });

        var machines = app.MapGroup("api/machines/{machineCode}");

        machines.MapGet("disabled-features", (string machineCode, BackendState state) =>
            WithMachine(state, machineCode, m => m.DisabledFeatures.ToList()));

        machines.MapGet("tags", (string machineCode, string kind, BackendState state) =>
            WithMachine(state, machineCode, _ => state.Tags.Values.Where(t => t.Kind == kind).OrderBy(t => t.Id).Select(t => TagJson(t, kind)).ToList()));

        machines.MapGet("mode-status", (string machineCode, BackendState state) =>
            WithMachine(state, machineCode, m => ModeStatus(state, m) is { } s
                ? new { Mode = ModeText(s.Mode), ModeId = (int)s.Mode, s.Since }
                : null));

        machines.MapGet("plc-connected", (string machineCode, BackendState state) =>
            WithMachine(state, machineCode, m => new { IsConnected = HasData(state.Simulation.SegmentAt(m, state.Now)) }));

        machines.MapGet("advance", (string machineCode, BackendState state) =>
            WithMachine(state, machineCode, m =>
            {
                var segment = state.Simulation.SegmentAt(m, state.Now);
                return new { IsAdvance = HasData(segment) ? segment!.Mode == MachineMode.Advance : (bool?)null };
            }));

        machines.MapGet("ring", (string machineCode, BackendState state) =>
            WithMachine(state, machineCode, m => new { Ring = (int?)LatestOf(state, m, "ring") }));

        machines.MapGet("chainage", (string machineCode, BackendState state) =>
            WithMachine(state, machineCode, m => new { Chainage = LatestOf(state, m, "chainage") }));

        machines.MapGet("stroke", (string machineCode, BackendState state) =>
            WithMachine(state, machineCode, m => new { Stroke = Stroke(state, m) }));

        machines.MapGet("last-updated", (string machineCode, BackendState state) =>
            WithMachine(state, machineCode, m => new
            {
                LastUpdated = state.Tags.Values.FirstOrDefault(t => t.Signal == "mode") is { } tag
                    ? state.Simulation.Latest(m, tag, state.Now)?.Time
                    : null
            }));

        machines.MapGet("rotation-angle", (string machineCode, BackendState state) =>
            WithMachine(state, machineCode, m => new { Angle = RotationAngle(state, m) }));

        return app;
    }

    private static IResult WithMachine(BackendState state, string machineCode, Func<Machine, object?> answer)
    {
        lock (state.Sync)
        {
            return state.FindMachine(machineCode) is { } machine ? Results.Ok(answer(machine)) : Results.NotFound();
        }
    }

    private static bool HasData(Segment? segment) => segment is { } s && s.Mode != MachineMode.NoData;

    private static string ModeText(MachineMode mode) => mode switch
    {
        MachineMode.RingBuilding => "Ring building",
        MachineMode.NoData => "No data",
        _ => mode.ToString()
    };

    /// <summary>The current mode and since when the machine has been in it without a break.</summary>
    private static (MachineMode Mode, DateTimeOffset Since)? ModeStatus(BackendState state, Machine machine)
    {
        var now = state.Now;
        var segments = state.Simulation.Segments(machine, now.AddDays(-2), now.AddTicks(1));
        if (segments.Count == 0) return null;
        var i = segments.Count - 1;
        while (i > 0 && segments[i - 1].Mode == segments[i].Mode && segments[i - 1].End == segments[i].Start) i--;
        return (segments[^1].Mode, segments[i].Start);
    }

    /// <summary>The latest value of the tag whose simulation signal is <paramref name="signal"/>.</summary>
    private static double? LatestOf(BackendState state, Machine machine, string signal) =>
        state.Tags.Values.FirstOrDefault(t => t.Signal == signal) is { } tag
            ? state.Simulation.Latest(machine, tag, state.Now)?.Value
            : null;

    /// <summary>Thrust cylinder stroke (mm): how far the machine has advanced within its current ring.</summary>
    private static double? Stroke(BackendState state, Machine machine)
    {
        if (LatestOf(state, machine, "ring") is not { } ring || LatestOf(state, machine, "chainage") is not { } chainage) return null;
        var ringStart = machine.StartChainage + (ring - machine.StartRing) * machine.RingLength;
        return Math.Round((chainage - ringStart) * 1000, 1);
    }

    /// <summary>
    /// Cutter-head angle (degrees): the turns of the rotation speed tag (rpm, one sample a minute) summed over the
    /// current mode period; 0 while the cutter head stands.
    /// </summary>
    private static double? RotationAngle(BackendState state, Machine machine)
    {
        if (state.Tags.Values.FirstOrDefault(t => t.Unit == "rpm") is not { } speed || ModeStatus(state, machine) is not { } status) return null;
        var turns = state.Simulation.Samples(machine, speed, status.Since, state.Now).Sum(s => s.Value);
        return Math.Round(turns * 360 % 360, 1);
    }

    /// <summary>A tag in the client's shape for its kind (PlcDataTag, IoDataTag, AlertDataTag; errors as PlcDataTag).</summary>
    private static object TagJson(Tag tag, string kind) => kind switch
    {
        "io" => new { TagID = tag.Id, TagName = tag.Name, TagDesc = tag.Description, TagType = tag.DataType, TagUnit = tag.Unit, OPCServer = $"{tag.PlcSource}.{tag.Name}" },
        "alert" => new
        {
            TagID = tag.Id, TagName = tag.Name, tag.Unit, Precision = "", Min = tag.IsGreater ? 0 : tag.Threshold, Max = tag.IsGreater ? tag.Threshold : 0,
            tag.Description, AddressPlc = tag.PlcSource, tag.DataType, SensorType = SensorDataEndpoints.SensorType(tag)
        },
        _ => new
        {
            TagID = tag.Id, TagName = tag.Name, TagDesc = tag.Description, TagType = tag.DataType, TagUnit = tag.Unit,
            // 0 InterpolatedAverage for measured values, 1 LastValue for counters and states.
            AggregationMode = tag.DataType == "double" ? 0 : 1
        }
    };
}
