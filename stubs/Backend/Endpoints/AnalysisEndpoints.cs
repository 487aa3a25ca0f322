// Stand-in for the client's HTTP backend: the timeline, filter-range and error paths (AnalysisService,
// FilterSynchronizationService, ErrorsService). The timeline is the simulation's mode segments with ring and
// chainage, plus the errors and alerts that were on while the machine stood still; filter ranges turn a date,
// ring or chainage range into all three; an error is a bool tag of kind "error" that is on while its source
// tag is beyond its threshold.
using System.Globalization;
using StubBackend.State;

namespace StubBackend.Endpoints;

/// <summary>
/// Maps the dashboard timeline and filter-range routes and the error routes onto the shared
/// BackendState, answering 404 when the machine code is unknown. The filter-range route first turns
/// a ring or chainage pair into times: the first segment whose ring is at least fromRing, the last
/// whose ring is at most toRing, or TimeAt interpolating linearly inside a segment. Ranges then
/// reads ring, chainage and stroke at both times from the segments with data, so a time halfway
/// through a segment reads halfway between its start and end chainage. Ends later than now are cut
/// to now before timelines and error summaries are built. Downtimes list only occurrences inside
/// standstill segments, and an occurrence still on ends with its segment.
/// </summary>
public static class AnalysisEndpoints
{
    public sealed record ErrorTimeRangeBody(string? MachineCode, List<int>? TagIds, string? StartTime, string? EndTime);

    public static IEndpointRouteBuilder MapAnalysisEndpoints(this IEndpointRouteBuilder app)
    {
        var dashboard = app.MapGroup("api/dashboard");

        dashboard.MapGet("{machineCode}/timeline", (string machineCode, DateTimeOffset startDate, DateTimeOffset endDate, BackendState state) =>
            state.FindMachine(machineCode) is not { } machine
                ? Results.NotFound()
                : Results.Ok(Timeline(state, machine, startDate, endDate > state.Now ? state.Now : endDate)));

        dashboard.MapGet("{machineCode}/filter-ranges", (string machineCode, DateTimeOffset? startDate, DateTimeOffset? endDate,
            int? fromRing, int? toRing, double? fromChainage, double? toChainage, BackendState state) =>
        {
            if (state.FindMachine(machineCode) is not { } machine) return Results.NotFound();
            var segments = Analysis.SegmentsWithData(state, machine, state.Simulation.Start, state.Now);
            if (segments.Count == 0) return Results.NotFound();
            if (startDate.HasValue && endDate.HasValue) return Results.Ok(Ranges(machine, segments, startDate.Value, endDate.Value));
            if (fromRing.HasValue && toRing.HasValue)
            {
                var from = segments.FirstOrDefault(s => s.Ring >= fromRing)?.Start ?? segments[^1].End;
                var to = segments.LastOrDefault(s => s.Ring <= toRing)?.End ?? segments[0].Start;
                return Results.Ok(Ranges(machine, segments, from, to));
            }
            if (fromChainage.HasValue && toChainage.HasValue)
                return Results.Ok(Ranges(machine, segments, TimeAt(segments, fromChainage.Value), TimeAt(segments, toChainage.Value)));
            return Results.Problem(detail: "Give startDate and endDate, fromRing and toRing, or fromChainage and toChainage.", statusCode: 400);
        });

        var errors = app.MapGroup("api/alerts/errors");

        errors.MapGet("timerange", (string machineCode, DateTimeOffset startTime, DateTimeOffset endTime, BackendState state) =>
            ErrorSummaries(state, machineCode, null, startTime, endTime));

        errors.MapPost("timerange", (ErrorTimeRangeBody body, BackendState state) =>
            DateTimeOffset.TryParse(body.StartTime, CultureInfo.InvariantCulture, out var start) &&
            DateTimeOffset.TryParse(body.EndTime, CultureInfo.InvariantCulture, out var end)
                ? ErrorSummaries(state, body.MachineCode, body.TagIds, start, end)
                : Results.Problem(detail: "startTime and endTime must be ISO 8601 times.", statusCode: 400));

        errors.MapGet("details", (int tagId, DateTimeOffset startTime, DateTimeOffset endTime, string machineCode, BackendState state) =>
            AlertEndpoints.Occurrences(state, machineCode, tagId, "error", startTime, endTime));

        // The errors on now, with the start of their current occurrence (looked for over the last day).
        errors.MapGet("live", (string machineCode, int[]? tagIds, BackendState state) =>
        {
            if (state.FindMachine(machineCode) is not { } machine) return Results.NotFound();
            var now = state.Now;
            return Results.Ok(ErrorTags(state, tagIds is { Length: > 0 } ? tagIds.ToList() : null)
                .Select(tag => (Tag: tag, Open: state.Simulation.Occurrences(machine, tag, now.AddDays(-1), now).LastOrDefault(o => o.End == null)))
                .Where(x => x.Open.Duration > TimeSpan.Zero)
                .Select(x => new
                {
                    TagId = x.Tag.Id,
                    x.Tag.Description,
                    ErrorDateTime = x.Open.Start,
                    x.Tag.Unit,
                    IsError = true
                })
                .ToList());
        });

        errors.MapGet("tags", (string machineCode, BackendState state) =>
            state.FindMachine(machineCode) is null
                ? Results.NotFound()
                : Results.Ok(ErrorTags(state, null).Select(t => new { TagId = t.Id, TagDesc = t.Description }).ToList()));
        return app;
    }

    /// <summary>The client's SegmentType for a mode; null for a standstill, which is downtime.</summary>
    private static string? SegmentType(MachineMode mode) => mode switch
    {
        MachineMode.Advance => "Advance",
        MachineMode.RingBuilding => "RingBuilding",
        MachineMode.Maintenance => "Maintenance",
        MachineMode.NoData => "NoDataAnalyzed",
        _ => null
    };

    private static string ModeName(MachineMode mode) => mode switch
    {
        MachineMode.RingBuilding => "Ring building",
        MachineMode.NoData => "No data",
        _ => mode.ToString()
    };

    /// <summary>Severity of a downtime caused by an error (Error) or by an alarm or a warning (Warning).</summary>
    private static string Severity(Tag tag) => tag.Kind == "error" ? "Error" : "Warning";

    private static object Timeline(BackendState state, Machine machine, DateTimeOffset from, DateTimeOffset to)
    {
        var segments = state.Simulation.Segments(machine, from, to);
        var causes = state.Tags.Values.Where(t => t.Kind is "error" or "alert").OrderBy(t => t.Id).ToList();
        return new
        {
            Segments = segments.Select(s => new
            {
                Type = SegmentType(s.Mode),
                Mode = ModeName(s.Mode),
                s.Start,
                s.End,
                Ring = s.Mode == MachineMode.NoData ? (int?)null : s.Ring,
                StartChainage = s.Mode == MachineMode.NoData ? (double?)null : Math.Round(s.StartChainage, 3),
                EndChainage = s.Mode == MachineMode.NoData ? (double?)null : Math.Round(s.EndChainage, 3)
            }),
            Downtimes = segments
                .Where(s => s.Mode == MachineMode.Standstill)
                .SelectMany(s => causes.SelectMany(tag => state.Simulation.Occurrences(machine, tag, s.Start, s.End).Select(o => new
                {
                    o.Start,
                    End = o.End ?? s.End,
                    Reason = tag.Description,
                    Severity = Severity(tag)
                })))
                .ToList()
        };
    }

    /// <summary>
    /// Ring, chainage and stroke (mm into the ring's advance) at both ends of [from, to): at from the segment
    /// running then (or the next one), at to the segment running just before (or the last one before).
    /// </summary>
    private static object Ranges(Machine machine, List<Segment> segments, DateTimeOffset from, DateTimeOffset to)
    {
        var start = segments.FirstOrDefault(s => s.End > from) ?? segments[^1];
        var end = segments.LastOrDefault(s => s.Start < to) ?? segments[0];
        var fromChainage = ChainageAt(start, from);
        var toChainage = ChainageAt(end, to);
        return new
        {
            FromDate = from,
            ToDate = to,
            FromRing = start.Ring,
            ToRing = end.Ring,
            FromStroke = Stroke(machine, start.Ring, fromChainage),
            ToStroke = Stroke(machine, end.Ring, toChainage),
            FromChainage = Math.Round(fromChainage, 3),
            ToChainage = Math.Round(toChainage, 3)
        };
    }

    private static double ChainageAt(Segment s, DateTimeOffset time)
    {
        if (time <= s.Start || s.End <= s.Start) return s.StartChainage;
        if (time >= s.End) return s.EndChainage;
        return s.StartChainage + (s.EndChainage - s.StartChainage) * ((time - s.Start) / (s.End - s.Start));
    }

    private static int Stroke(Machine machine, int ring, double chainage) =>
        (int)Math.Round(Math.Max(0, chainage - (machine.StartChainage + (ring - machine.StartRing) * machine.RingLength)) * 1000);

    /// <summary>When the machine first reached a chainage: inside the advance that passed it, else the data's start or end.</summary>
    private static DateTimeOffset TimeAt(List<Segment> segments, double chainage)
    {
        var s = segments.FirstOrDefault(x => x.EndChainage >= chainage);
        if (s == null) return segments[^1].End;
        if (s.StartChainage >= chainage || s.EndChainage <= s.StartChainage) return s.Start;
        return s.Start + (s.End - s.Start) * ((chainage - s.StartChainage) / (s.EndChainage - s.StartChainage));
    }

    private static IEnumerable<Tag> ErrorTags(BackendState state, List<int>? tagIds) =>
        state.Tags.Values.Where(t => t.Kind == "error" && (tagIds == null || tagIds.Contains(t.Id))).OrderBy(t => t.Id);

    private static IResult ErrorSummaries(BackendState state, string? machineCode, List<int>? tagIds, DateTimeOffset from, DateTimeOffset to)
    {
        if (state.FindMachine(machineCode) is not { } machine) return Results.NotFound();
        if (to > state.Now) to = state.Now;
        return Results.Ok(ErrorTags(state, tagIds).Select(tag =>
        {
            var occurrences = state.Simulation.Occurrences(machine, tag, from, to);
            return new
            {
                SensorId = tag.Id,
                tag.Description,
                NrOfTimesError = occurrences.Count,
                Duration = (int)occurrences.Sum(o => o.Duration.TotalSeconds),
                tag.ReferenceId,
                tag.Unit
            };
        }).ToList());
    }
}
