// Stand-in for the client's HTTP backend: the alert paths (AlarmService): per-alert summaries over a time
// range (all alerts, or chosen ones by POST), the occurrences of one alert, and the alerts' current state.
// An alert is a bool tag of kind "alert" that is on while its source tag is beyond its threshold.
using System.Globalization;
using StubBackend.State;

namespace StubBackend.Endpoints;

public static class AlertEndpoints
{
    public sealed record TimeRangeBody(string? MachineCode, List<int>? TagIds, string? StartTime, string? EndTime);

    /// <summary>The occurrences of one alert or error tag (of the given kind) of a machine over a range.</summary>
    internal static IResult Occurrences(BackendState state, string machineCode, int tagId, string kind, DateTimeOffset startTime, DateTimeOffset endTime)
    {
        if (state.FindMachine(machineCode) is not { } machine || !state.Tags.TryGetValue(tagId, out var tag) || tag.Kind != kind)
            return Results.NotFound();
        var to = endTime > state.Now ? state.Now : endTime;
        return Results.Ok(state.Simulation.Occurrences(machine, tag, startTime, to).Select(o => new
        {
            StartTime = o.Start,
            // Still on at the range end: open only when that end is now.
            EndTime = o.End ?? (to < state.Now ? to : null),
            DurationInSeconds = (int)o.Duration.TotalSeconds
        }));
    }

    public static IEndpointRouteBuilder MapAlertEndpoints(this IEndpointRouteBuilder app)
    {
        var alerts = app.MapGroup("api/alerts");

        alerts.MapGet("timerange", (string machineCode, DateTimeOffset startTime, DateTimeOffset endTime, BackendState state) =>
            Summaries(state, machineCode, null, startTime, endTime));

        alerts.MapPost("timerange", (TimeRangeBody body, BackendState state) =>
            DateTimeOffset.TryParse(body.StartTime, CultureInfo.InvariantCulture, out var start) &&
            DateTimeOffset.TryParse(body.EndTime, CultureInfo.InvariantCulture, out var end)
                ? Summaries(state, body.MachineCode, body.TagIds, start, end)
                : Results.Problem(detail: "startTime and endTime must be ISO 8601 times.", statusCode: 400));

        alerts.MapGet("details", (int tagId, DateTimeOffset startTime, DateTimeOffset endTime, string machineCode, BackendState state) =>
            Occurrences(state, machineCode, tagId, "alert", startTime, endTime));

        alerts.MapGet("live", (string machineCode, BackendState state) =>
            state.FindMachine(machineCode) is not { } machine
                ? Results.NotFound()
                : Results.Ok(AlertTags(state, null).Select(t => SensorDataEndpoints.ToDto(state, machine, t)).OfType<object>().ToList()));
        return app;
    }

    private static IEnumerable<Tag> AlertTags(BackendState state, List<int>? tagIds) =>
        state.Tags.Values.Where(t => t.Kind == "alert" && (tagIds == null || tagIds.Contains(t.Id))).OrderBy(t => t.Id);

    private static IResult Summaries(BackendState state, string? machineCode, List<int>? tagIds, DateTimeOffset from, DateTimeOffset to)
    {
        if (state.FindMachine(machineCode) is not { } machine) return Results.NotFound();
        if (to > state.Now) to = state.Now;
        var withData = state.Simulation.SampleTimes(from, to).Count(t => state.Simulation.SegmentAt(machine, t)?.Mode is not (null or MachineMode.NoData));
        return Results.Ok(AlertTags(state, tagIds).Select(tag =>
        {
            var occurrences = state.Simulation.Occurrences(machine, tag, from, to);
            return new
            {
                SensorId = tag.Id,
                tag.Description,
                tag.ReferenceId,
                tag.Unit,
                NrOfTimesAlert = occurrences.Count,
                Duration = (int)occurrences.Sum(o => o.Duration.TotalSeconds),
                // Seconds of the range with data from the machine, and seconds of the whole range.
                SumTimeAppeared = withData * (int)Simulation.Step.TotalSeconds,
                SumTime = (int)Math.Max(0, (to - from).TotalSeconds),
                tag.IsWarning,
                IsGreaterThanThreshold = tag.IsGreater,
                ThresholdValue = (int)Math.Round(tag.Threshold)
            };
        }).ToList());
    }
}
