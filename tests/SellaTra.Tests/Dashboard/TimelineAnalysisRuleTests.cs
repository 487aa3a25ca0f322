/*
 * Pins the rules of TimelineAnalysis on small hand-built timelines anchored at T: durations
 * clipped to the analysed period and grouped by mode, ring and chainage interpolated,
 * ring-building time averaged per ring, and overlapping downtime resolved by severity, then by
 * source. The Segment and Part helpers give every time in minutes from T, so each expected value
 * can be worked out from the arrangement.
 */
using Avalonia.Headless.XUnit;
using SellaTra.Presentation.Models.Dashboard;
using SellaTra.Presentation.Models.Timeline;

namespace SellaTra.Tests.Dashboard;

public class TimelineAnalysisRuleTests
{
    private static readonly DateTime T = new(2025, 3, 1, 10, 0, 0);

    /// <summary>
    /// Ring, chainages and mode are left null unless given.
    /// </summary>
    private static TimelineSegment Segment(SegmentType type, int fromMinutes, int toMinutes, int? ring = null, double? startChainage = null, double? endChainage = null, string? mode = null) =>
        new() { Type = type, Start = T.AddMinutes(fromMinutes), End = T.AddMinutes(toMinutes), Ring = ring, StartChainage = startChainage, EndChainage = endChainage, Mode = mode };

    private static DowntimePart Part(Severity severity, int fromMinutes, int toMinutes, string reason, DowntimeSource source = DowntimeSource.Detected) =>
        new() { Severity = severity, Start = T.AddMinutes(fromMinutes), End = T.AddMinutes(toMinutes), Reason = reason, Source = source };

    [AvaloniaFact]
    public void ModeTotalsCountOnlyThePeriodAndGroupByMode()
    {
        var analysis = new TimelineAnalysis
        {
            StartTime = T,
            EndTime = T.AddHours(2),
            Segments =
            {
                Segment(SegmentType.Maintenance, -30, 30, mode: "Cutter change"),
                Segment(SegmentType.Maintenance, 60, 90, mode: "Cutter change"),
                Segment(SegmentType.Maintenance, 90, 150)
            }
        };

        // Clipped to the two-hour period: -30..30 counts 30 minutes, 60..90 counts 30, and 90..150
        // counts 30, so the total is 90.
        Assert.Equal(TimeSpan.FromMinutes(90), analysis.GetDuration(SegmentType.Maintenance));
        // Segments with no mode are totalled under the segment type's name. The count is the
        // number of segments, not minutes.
        Assert.Equal(
            [new TimelineTotal("Cutter change", TimeSpan.FromMinutes(60), 2), new TimelineTotal("Maintenance", TimeSpan.FromMinutes(30), 1)],
            analysis.GetModeTotals(SegmentType.Maintenance));
        // The percentage is taken of the two-hour period: 90 of 120 minutes is 75.
        Assert.Equal(75, analysis.GetPercentage(TimeSpan.FromMinutes(90)));
    }

    [AvaloniaFact]
    public void RingAndChainageAreInterpolatedInsideASegmentAndKeptBetweenSegments()
    {
        var analysis = new TimelineAnalysis
        {
            Segments =
            {
                Segment(SegmentType.Advance, 0, 30, 12, 100, 101.5),
                Segment(SegmentType.NoDataAnalyzed, 40, 60)
            }
        };

        // Halfway through the 0..30 segment, chainage is 100 + 0.5 × 1.5 = 100.75 and the ring is
        // the segment's own.
        Assert.Equal((12, 100.75), analysis.GetRingAndChainageAtTime(T.AddMinutes(15)));
        // Minute 50 lies in a segment with no ring or chainage. The last known values, ring 12 and
        // the previous segment's end chainage 101.5, are kept.
        Assert.Equal((12, 101.5), analysis.GetRingAndChainageAtTime(T.AddMinutes(50)));
        // Before the first segment there is no value to keep.
        Assert.Equal((null, null), analysis.GetRingAndChainageAtTime(T.AddMinutes(-1)));
    }

    [AvaloniaFact]
    public void RingBuildingTimeAddsThePartsOfOneRing()
    {
        var analysis = new TimelineAnalysis
        {
            Segments =
            {
                Segment(SegmentType.RingBuilding, 0, 20, 5),
                Segment(SegmentType.RingBuilding, 60, 75, 5),
                Segment(SegmentType.RingBuilding, 120, 150, 6),
                Segment(SegmentType.Advance, 20, 60, 6)
            }
        };

        // Ring 5 spans two parts, 20 + 15 = 35 minutes, and ring 6 spans 30. Their mean is 32.5.
        // The Advance segment on ring 6 is not counted.
        Assert.Equal(32.5, analysis.CalculateRingBuildingTime());
        // With no ring-building segments the result is null, not zero.
        Assert.Null(new TimelineAnalysis().CalculateRingBuildingTime());
    }

    [AvaloniaFact]
    public void OverlappingDowntimeGoesToTheMostSevereThenToTheDetectedPart()
    {
        var analysis = new TimelineAnalysis
        {
            StartTime = T,
            EndTime = T.AddHours(2),
            DowntimeParts =
            {
                Part(Severity.Warning, 0, 60, "Face pressure low"),
                Part(Severity.Error, 20, 40, "Grease pressure fault"),
                Part(Severity.Warning, 50, 70, "Standstill", DowntimeSource.Calculated)
            }
        };

        // The Error part takes 20..40 from the Warning under it. Where the two Warnings overlap
        // (50..60), the Detected part wins, so the Calculated standstill keeps only 60..70.
        Assert.Equal(
            [("Face pressure low", 0, 20), ("Grease pressure fault", 20, 40), ("Face pressure low", 40, 60), ("Standstill", 60, 70)],
            analysis.GetResolvedDowntimeParts().Select(p => (p.Reason, (int)(p.Start - T).TotalMinutes, (int)(p.End - T).TotalMinutes)));
        // The union of all parts, 0..70, not the sum of their lengths.
        Assert.Equal(TimeSpan.FromMinutes(70), analysis.GetDowntimeDuration());
        // Face pressure low is split by the Error into two pieces of 20 minutes each, counted as
        // 2.
        Assert.Equal(
            [new TimelineTotal("Face pressure low", TimeSpan.FromMinutes(40), 2), new TimelineTotal("Standstill", TimeSpan.FromMinutes(10), 1)],
            analysis.GetDowntimeTotals(Severity.Warning));
    }
}
