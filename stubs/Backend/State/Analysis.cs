// Stand-in for the client's HTTP backend: computations over the simulated samples and segments (history in
// buckets, averages over a range, ring and advance figures), shared by the endpoints.
namespace StubBackend.State;

public static class Analysis
{
    /// <summary>Number of points aimed at when the client leaves the bucket size to the backend (-1).</summary>
    public const int TargetPoints = 500;

    /// <summary>
    /// A tag's history over [from, to) (to no later than now). bucketSizeMs 0 (or any size up to the sample step)
    /// gives the raw samples; -1 picks a size of whole steps for about <see cref="TargetPoints"/> points; otherwise
    /// one point per bucket at its start, the mean of its samples (samples are evenly spaced, so this is the
    /// time-weighted average) or, with aggregationMode 1 (LastValue), its last sample; null for a bucket without data.
    /// </summary>
    public static List<(DateTimeOffset Time, double? Value)> History(BackendState state, Machine machine, Tag tag,
        DateTimeOffset from, DateTimeOffset to, long bucketSizeMs, int? aggregationMode)
    {
        if (to > state.Now) to = state.Now;
        var result = new List<(DateTimeOffset, double?)>();
        if (to < from) return result;

        var step = Simulation.Step;
        var bucket = bucketSizeMs == -1
            ? TimeSpan.FromTicks(Math.Max(1, (long)Math.Ceiling((to - from).Ticks / (double)TargetPoints / step.Ticks)) * step.Ticks)
            : TimeSpan.FromMilliseconds(bucketSizeMs);
        var samples = state.Simulation.Samples(machine, tag, from, to);
        if (bucket <= step)
        {
            result.AddRange(samples.Select(s => (s.Time, (double?)s.Value)));
            return result;
        }

        var sums = new Dictionary<long, (double Sum, int Count, double Last)>();
        foreach (var (time, value) in samples)
        {
            var index = (time - from).Ticks / bucket.Ticks;
            var (sum, count, _) = sums.GetValueOrDefault(index);
            sums[index] = (sum + value, count + 1, value);
        }
        var buckets = ((to - from).Ticks + bucket.Ticks - 1) / bucket.Ticks;
        for (long i = 0; i < buckets; i++)
        {
            var start = from + bucket * i;
            double? value = sums.TryGetValue(i, out var b) ? (aggregationMode == 1 ? b.Last : b.Sum / b.Count) : null;
            result.Add((start, value));
        }
        return result;
    }

    /// <summary>Mean of a tag's samples in [from, to), or null without samples.</summary>
    public static double? Average(BackendState state, Machine machine, Tag tag, DateTimeOffset from, DateTimeOffset to)
    {
        if (to > state.Now) to = state.Now;
        double sum = 0;
        var count = 0;
        foreach (var (_, value) in state.Simulation.Samples(machine, tag, from, to))
        {
            sum += value;
            count++;
        }
        return count == 0 ? null : Math.Round(sum / count, 3);
    }

    /// <summary>The machine's segments with data in [from, to) (to no later than now).</summary>
    public static List<Segment> SegmentsWithData(BackendState state, Machine machine, DateTimeOffset from, DateTimeOffset to) =>
        state.Simulation.Segments(machine, from, to > state.Now ? state.Now : to).Where(s => s.Mode != MachineMode.NoData).ToList();

    /// <summary>Average ring building minutes per ring in [from, to) (the parts of one ring added up); null without ring building.</summary>
    public static double? RingBuildingMinutes(BackendState state, Machine machine, DateTimeOffset from, DateTimeOffset to)
    {
        var perRing = SegmentsWithData(state, machine, from, to)
            .Where(s => s.Mode == MachineMode.RingBuilding)
            .GroupBy(s => s.Ring, s => (s.End - s.Start).TotalMinutes)
            .Select(g => g.Sum())
            .ToList();
        return perRing.Count == 0 ? null : Math.Round(perRing.Average(), 2);
    }

    /// <summary>Rings completed in [from, to) per day of the range; null without data.</summary>
    public static double? RingsPerDay(BackendState state, Machine machine, DateTimeOffset from, DateTimeOffset to)
    {
        var segments = SegmentsWithData(state, machine, from, to);
        if (segments.Count == 0) return null;
        var days = Days(state, from, to);
        return days <= 0 ? null : Math.Round((segments[^1].Ring - segments[0].Ring) / days, 2);
    }

    /// <summary>Metres advanced in [from, to) per day of the range; null without data.</summary>
    public static double? ProgressPerDay(BackendState state, Machine machine, DateTimeOffset from, DateTimeOffset to)
    {
        var segments = SegmentsWithData(state, machine, from, to);
        if (segments.Count == 0) return null;
        var days = Days(state, from, to);
        return days <= 0 ? null : Math.Round((segments[^1].EndChainage - segments[0].StartChainage) / days, 2);
    }

    /// <summary>Days of the range that the simulation covers.</summary>
    private static double Days(BackendState state, DateTimeOffset from, DateTimeOffset to) =>
        ((to > state.Now ? state.Now : to) - (from < state.Simulation.Start ? state.Simulation.Start : from)).TotalDays;
}
