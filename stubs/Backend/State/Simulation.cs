// Stand-in for the client's HTTP backend: the deterministic simulation of the machines. It lays out each
// machine's modes (advance, ring building, maintenance, standstill, no data) with ring numbers and chainage
// from midnight (UTC) seven days before the start onwards, and computes every tag's value at any time from
// the tag, the machine and the mode, at a fixed one-minute step. Alert, error and release tags are the
// comparison of a source tag's value with a threshold, so their occurrences follow from the samples.
namespace StubBackend.State;

public enum MachineMode
{
    NoData,
    Advance,
    RingBuilding,
    Maintenance,
    Standstill
}

/// <summary>One period of a machine in one mode; Ring is the ring being excavated or built.</summary>
public sealed record Segment(MachineMode Mode, DateTimeOffset Start, DateTimeOffset End, int Ring, double StartChainage, double EndChainage);

public sealed class Simulation
{
    public static readonly TimeSpan Step = TimeSpan.FromMinutes(1);

    private readonly Dictionary<string, List<Segment>> _segments = new(StringComparer.OrdinalIgnoreCase);
    private readonly IReadOnlyDictionary<int, Tag> _tags;

    public Simulation(IEnumerable<Machine> machines, IReadOnlyDictionary<int, Tag> tags, DateTimeOffset now)
    {
        _tags = tags;
        Start = new DateTimeOffset(now.UtcDateTime.Date.AddDays(-7), TimeSpan.Zero);
        // Laid out past the start so that a long-running stand-in keeps producing data.
        End = Start.AddDays(14);
        foreach (var machine in machines)
        {
            _segments[machine.MachineCode] = Layout(machine);
        }
    }

    /// <summary>Where the simulated data begins (no sample before).</summary>
    public DateTimeOffset Start { get; }

    public DateTimeOffset End { get; }

    /// <summary>The machine's segments overlapping [from, to), clipped to it (chainage interpolated).</summary>
    public List<Segment> Segments(Machine machine, DateTimeOffset from, DateTimeOffset to)
    {
        var result = new List<Segment>();
        if (!_segments.TryGetValue(machine.MachineCode, out var all)) return result;
        for (var i = IndexAt(all, from < Start ? Start : from); i < all.Count && all[i].Start < to; i++)
        {
            var s = all[i];
            if (s.End <= from) continue;
            var start = s.Start < from ? from : s.Start;
            var end = s.End > to ? to : s.End;
            result.Add(s with { Start = start, End = end, StartChainage = ChainageIn(s, start), EndChainage = ChainageIn(s, end) });
        }
        return result;
    }

    public Segment? SegmentAt(Machine machine, DateTimeOffset time)
    {
        if (!_segments.TryGetValue(machine.MachineCode, out var all) || time < Start || time >= End) return null;
        return all[IndexAt(all, time)];
    }

    /// <summary>The sample times of [from, to) on the one-minute grid, within the simulated span.</summary>
    public IEnumerable<DateTimeOffset> SampleTimes(DateTimeOffset from, DateTimeOffset to)
    {
        if (from < Start) from = Start;
        if (to > End) to = End;
        var ticks = (from - Start).Ticks;
        var first = Start.AddTicks((ticks + Step.Ticks - 1) / Step.Ticks * Step.Ticks);
        for (var t = first; t < to; t += Step) yield return t;
    }

    /// <summary>The samples of a tag in [from, to) (none where the machine sent no data).</summary>
    public IEnumerable<(DateTimeOffset Time, double Value)> Samples(Machine machine, Tag tag, DateTimeOffset from, DateTimeOffset to)
    {
        foreach (var t in SampleTimes(from, to))
        {
            var value = Value(machine, tag, t);
            if (value.HasValue) yield return (t, value.Value);
        }
    }

    /// <summary>The latest sample at or before <paramref name="time"/>, or null if there is none.</summary>
    public (DateTimeOffset Time, double Value)? Latest(Machine machine, Tag tag, DateTimeOffset time)
    {
        if (time >= End) time = End - Step;
        var t = Start.AddTicks((time - Start).Ticks / Step.Ticks * Step.Ticks);
        for (; t >= Start; t -= Step)
        {
            var segment = SegmentAt(machine, t);
            if (segment is { Mode: MachineMode.NoData })
            {
                t = segment.Start;
                continue;
            }
            var value = Value(machine, tag, t);
            if (value.HasValue) return (t, value.Value);
        }
        return null;
    }

    /// <summary>
    /// Runs of a bool tag being 1 within [from, to): start, end (null while still on at the last sample) and
    /// length. A run ends at the first sample that is 0 or at a gap in the data.
    /// </summary>
    public List<(DateTimeOffset Start, DateTimeOffset? End, TimeSpan Duration)> Occurrences(Machine machine, Tag tag, DateTimeOffset from, DateTimeOffset to)
    {
        var result = new List<(DateTimeOffset, DateTimeOffset?, TimeSpan)>();
        DateTimeOffset? runStart = null;
        DateTimeOffset last = default;
        foreach (var (time, value) in Samples(machine, tag, from, to))
        {
            if (runStart.HasValue && time - last > Step)
            {
                result.Add((runStart.Value, last + Step, last + Step - runStart.Value));
                runStart = null;
            }
            if (value > 0.5 && !runStart.HasValue) runStart = time;
            if (value <= 0.5 && runStart.HasValue)
            {
                result.Add((runStart.Value, time, time - runStart.Value));
                runStart = null;
            }
            last = time;
        }
        if (runStart.HasValue) result.Add((runStart.Value, null, last + Step - runStart.Value));
        return result;
    }

    /// <summary>A tag's value at a time (bool as 0/1); null where the machine sent no data.</summary>
    public double? Value(Machine machine, Tag tag, DateTimeOffset time)
    {
        var segment = SegmentAt(machine, time);
        if (segment == null || segment.Mode == MachineMode.NoData) return null;
        var minute = (long)(time - Start).TotalMinutes + (long)(Start - DateTimeOffset.UnixEpoch).TotalMinutes;
        switch (tag.Signal)
        {
            case "mode":
                return (int)segment.Mode;
            case "ring":
                return segment.Ring;
            case "chainage":
                return Math.Round(ChainageIn(segment, time), 3);
            case "toggle":
                var period = Math.Max(1, (long)tag.PeriodMinutes);
                return (minute + tag.Id * 7 + machine.Id * 13) / period % 2 == 0 ? 1 : 0;
            case "threshold":
                if (tag.SourceTagId is not { } sourceId || !_tags.TryGetValue(sourceId, out var source)) return null;
                var sourceValue = Value(machine, source, time);
                if (!sourceValue.HasValue) return null;
                return (tag.IsGreater ? sourceValue > tag.Threshold : sourceValue < tag.Threshold) ? 1 : 0;
            default:
                if (tag.AdvanceOnly && segment.Mode != MachineMode.Advance) return 0;
                var phase = tag.Id * 0.7 + machine.Id * 1.3;
                var wave = Math.Sin(2 * Math.PI * minute / Math.Max(1, tag.PeriodMinutes) + phase);
                var noise = Noise(tag.Id, machine.Id, minute) * 0.1;
                var value = tag.Base + tag.Amplitude * (wave + noise);
                return tag.DataType == "int" ? Math.Round(value) : Math.Round(value, 3);
        }
    }

    /// <summary>A repeatable number in [-1, 1] for a tag, machine and minute.</summary>
    private static double Noise(int tagId, int machineId, long minute)
    {
        var x = (ulong)(minute * 0x9E3779B1L) ^ ((ulong)tagId << 20) ^ ((ulong)machineId << 40);
        x ^= x >> 33;
        x *= 0xFF51AFD7ED558CCDUL;
        x ^= x >> 33;
        return (x % 2001) / 1000.0 - 1;
    }

    private static double ChainageIn(Segment s, DateTimeOffset time)
    {
        if (s.End <= s.Start || time <= s.Start) return s.StartChainage;
        if (time >= s.End) return s.EndChainage;
        return s.StartChainage + (s.EndChainage - s.StartChainage) * ((time - s.Start) / (s.End - s.Start));
    }

    private static int IndexAt(List<Segment> segments, DateTimeOffset time)
    {
        int lo = 0, hi = segments.Count - 1;
        while (lo < hi)
        {
            var mid = (lo + hi + 1) / 2;
            if (segments[mid].Start <= time) lo = mid; else hi = mid - 1;
        }
        return lo;
    }

    /// <summary>
    /// Fixed blocks of a day (minutes from its midnight): maintenance 06:00-08:00 every day, a standstill
    /// 14:00-16:30 every third day, no data 22:00-23:15 every fourth day (days shifted by machine).
    /// </summary>
    private static List<(int From, int To, MachineMode Mode)> Blocks(Machine machine, int day)
    {
        var blocks = new List<(int, int, MachineMode)> { (360, 480, MachineMode.Maintenance) };
        if ((day + machine.Id) % 3 == 0) blocks.Add((840, 990, MachineMode.Standstill));
        if ((day + machine.Id) % 4 == 1) blocks.Add((1320, 1395, MachineMode.NoData));
        return blocks;
    }

    /// <summary>Minutes of advance and of ring building for a ring (between 40-59 and 20-34).</summary>
    private static int AdvanceMinutes(Machine machine, int ring) => 40 + (ring * 7 + machine.Id * 3) % 20;

    private static int RingBuildingMinutes(int ring) => 20 + ring * 5 % 15;

    private List<Segment> Layout(Machine machine)
    {
        var segments = new List<Segment>();
        var totalMinutes = (int)(End - Start).TotalMinutes;
        var ring = machine.StartRing;
        var chainage = machine.StartChainage;
        var advancing = true;
        var remaining = AdvanceMinutes(machine, ring);
        var minute = 0;
        while (minute < totalMinutes)
        {
            var day = minute / 1440;
            var ofDay = minute % 1440;
            var blocks = Blocks(machine, day);
            var block = blocks.FirstOrDefault(b => b.From <= ofDay && ofDay < b.To);
            if (block.To > 0)
            {
                var to = day * 1440 + block.To;
                segments.Add(new Segment(block.Mode, Start.AddMinutes(minute), Start.AddMinutes(to), ring, chainage, chainage));
                minute = to;
                continue;
            }

            var nextBlock = blocks.Where(b => b.From > ofDay).Select(b => day * 1440 + b.From).DefaultIfEmpty((day + 1) * 1440 + 360).Min();
            var length = Math.Min(remaining, nextBlock - minute);
            var endChainage = advancing
                ? (length == remaining
                    ? machine.StartChainage + (ring + 1 - machine.StartRing) * machine.RingLength
                    : chainage + machine.RingLength * length / AdvanceMinutes(machine, ring))
                : chainage;
            segments.Add(new Segment(advancing ? MachineMode.Advance : MachineMode.RingBuilding,
                Start.AddMinutes(minute), Start.AddMinutes(minute + length), ring, chainage, endChainage));
            chainage = endChainage;
            minute += length;
            remaining -= length;
            if (remaining > 0) continue;
            if (advancing)
            {
                advancing = false;
                remaining = RingBuildingMinutes(ring);
            }
            else
            {
                ring++;
                advancing = true;
                remaining = AdvanceMinutes(machine, ring);
            }
        }
        return segments;
    }
}
