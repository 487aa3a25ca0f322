namespace SellaTra.Presentation.Models.Cockpit;

/// <summary>
/// One ring of a counter's history: the counter's last value, the thrust cylinder stroke made and
/// the theoretical value, with the reasons the ring's data cannot be trusted.
/// </summary>
public sealed class RingCounter
{
    public int Ring { get; init; }

    /// <summary>The counter at the ring's last sample (m³); 0 without counter samples.</summary>
    public double Volume { get; set; }

    public double? Theoretical { get; set; }

    /// <summary>The stroke at the ring's first sample (mm): the reset position.</summary>
    public double? StrokeStart { get; set; }

    /// <summary>Highest stroke reached minus the reset position (mm).</summary>
    public double? StrokeLength { get; set; }

    public List<AdvanceDataQualityReason> Reasons { get; } = new();

    public AdvanceDataQualityStatus Status => Reasons.Count == 0 ? AdvanceDataQualityStatus.Valid : AdvanceDataQualityStatus.NoCorrectData;
}

/// <summary>
/// Cuts the minute samples of a counter into rings and checks them: a sample without a ring
/// number marks its ring (MissingRingNumber) and the next one (AffectedByMissingRingNumber); a ring
/// number that goes down (RingNumberDecreased) or skips a ring (NonSequentialRingNumber) marks the
/// new ring; a ring without stroke samples (MissingStrokeSamples), with a negative stroke
/// (InvalidStrokeValue) or without counter samples (MissingCounterSamples) is marked too.
/// </summary>
public static class ExcavationHistory
{
    public readonly record struct Sample(DateTime Time, int? Ring, double? Stroke, double? Counter, double? Theoretical);

    public static IReadOnlyList<RingCounter> Rings(IEnumerable<Sample> samples)
    {
        var rings = new List<RingCounter>();
        var strokes = new List<double>();
        var counters = new List<double>();
        RingCounter? current = null;
        var affectNext = false;

        foreach (var sample in samples.OrderBy(s => s.Time))
        {
            if (sample.Ring is not { } ring)
            {
                AddReason(current, AdvanceDataQualityReason.MissingRingNumber);
                affectNext = true;
                continue;
            }

            if (current is null || ring != current.Ring)
            {
                Close(current, strokes, counters);
                var next = new RingCounter { Ring = ring };
                if (current is not null && ring < current.Ring) next.Reasons.Add(AdvanceDataQualityReason.RingNumberDecreased);
                else if (current is not null && ring > current.Ring + 1) next.Reasons.Add(AdvanceDataQualityReason.NonSequentialRingNumber);
                if (affectNext && current is not null) next.Reasons.Add(AdvanceDataQualityReason.AffectedByMissingRingNumber);
                affectNext = false;
                rings.Add(next);
                current = next;
            }

            if (sample.Stroke is { } stroke)
            {
                if (stroke < 0) AddReason(current, AdvanceDataQualityReason.InvalidStrokeValue);
                else strokes.Add(stroke);
            }
            if (sample.Counter is { } counter) counters.Add(counter);
            if (sample.Theoretical is { } theoretical) current.Theoretical = theoretical;
        }

        Close(current, strokes, counters);
        return rings;
    }

    public static IReadOnlyList<RingCounter> Rings(IEnumerable<ExcavationHistoryRawSample> samples) =>
        Rings(samples.Select(s => new Sample(s.TagTime, s.Ring, s.StrokeAbsolute, s.ActualVolume, null)));

    /// <summary>Grout has no stroke: its rings are checked for ring numbers and counter samples only.</summary>
    public static IReadOnlyList<RingCounter> Rings(IEnumerable<GroutHistoryRawSample> samples)
    {
        var rings = Rings(samples.Select(s => new Sample(s.TagTime, s.Ring, 0, s.ActualVolume, s.TheoreticalVolume)));
        foreach (var ring in rings)
        {
            ring.StrokeStart = null;
            ring.StrokeLength = null;
        }
        return rings;
    }

    /// <summary>
    /// The points of the last ring of the current advance: the stroke made since the ring's reset
    /// (the stroke at its first sample) and the counter.
    /// </summary>
    public static IReadOnlyList<CurrentAdvancePointResult> CurrentAdvance(IEnumerable<CurrentAdvanceRawSample> samples)
    {
        var ordered = samples.Where(s => s.Ring is not null).OrderBy(s => s.TagTime).ToList();
        if (ordered.Count == 0) return [];
        var ring = ordered[^1].Ring!.Value;
        var points = ordered.Where(s => s.Ring == ring).ToList();
        var start = points.FirstOrDefault(p => p.StrokeAbsolute is >= 0)?.StrokeAbsolute;
        return points.Select(p => new CurrentAdvancePointResult
        {
            Ring = ring,
            StrokeAbsolute = p.StrokeAbsolute,
            StrokeStart = start,
            Stroke = p.StrokeAbsolute - start,
            ActualVolume = p.ActualVolume
        }).ToList();
    }

    private static void AddReason(RingCounter? ring, AdvanceDataQualityReason reason)
    {
        if (ring is not null && !ring.Reasons.Contains(reason)) ring.Reasons.Add(reason);
    }

    private static void Close(RingCounter? ring, List<double> strokes, List<double> counters)
    {
        if (ring is null) return;
        if (strokes.Count == 0) AddReason(ring, AdvanceDataQualityReason.MissingStrokeSamples);
        else
        {
            ring.StrokeStart = strokes[0];
            ring.StrokeLength = strokes.Max() - strokes[0];
        }
        if (counters.Count == 0) AddReason(ring, AdvanceDataQualityReason.MissingCounterSamples);
        else ring.Volume = counters[^1];
        strokes.Clear();
        counters.Clear();
    }
}
