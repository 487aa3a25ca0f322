using SellaTra.Presentation.Models.Dashboard;

namespace SellaTra.Presentation.Models.Timeline
{
    /// <summary>
    /// What a machine did over an analysed period: its segments (advance, ring building,
    /// maintenance, no data) with ring and chainage, and its downtime parts. Times are local, as on
    /// the charts. Segments and parts need not be sorted.
    /// </summary>
    public class TimelineAnalysis
    {
        /// <summary>
        /// Start of the analysed period (local time).
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// End of the analysed period (local time, exclusive).
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// How GetResolvedDowntimeParts resolves overlaps (from AnalysisOptions).
        /// </summary>
        public OverlapStrategy OverlapStrategy { get; set; } = OverlapStrategy.Priority;

        public List<TimelineSegment> Segments { get; set; } = new();

        public List<DowntimePart> DowntimeParts { get; set; } = new();

        /// <summary>
        /// Length of the analysed period; zero when EndTime is not after StartTime.
        /// </summary>
        public TimeSpan Duration => EndTime > StartTime ? EndTime - StartTime : TimeSpan.Zero;

        /// <summary>
        /// Time held by the segments of one type, counted inside the analysed period only.
        /// </summary>
        public TimeSpan GetDuration(SegmentType type)
        {
            return Segments
                .Where(s => s.Type == type)
                .Aggregate(TimeSpan.Zero, (sum, s) => sum + ClipToPeriod(s.Start, s.End));
        }

        /// <summary>
        /// The segments of one type grouped by mode, longest first: for each mode the time inside
        /// the period and the number of segments. A segment without a mode is grouped under the
        /// type's name.
        /// </summary>
        public IReadOnlyList<TimelineTotal> GetModeTotals(SegmentType type)
        {
            return Segments
                .Where(s => s.Type == type && ClipToPeriod(s.Start, s.End) > TimeSpan.Zero)
                .GroupBy(s => string.IsNullOrEmpty(s.Mode) ? type.ToString() : s.Mode)
                .Select(g => new TimelineTotal(g.Key, g.Aggregate(TimeSpan.Zero, (sum, s) => sum + ClipToPeriod(s.Start, s.End)), g.Count()))
                .OrderByDescending(t => t.Duration)
                .ToList();
        }

        /// <summary>
        /// Downtime inside the period, overlaps counted once (GetResolvedDowntimeParts).
        /// </summary>
        public TimeSpan GetDowntimeDuration()
        {
            return GetResolvedDowntimeParts().Aggregate(TimeSpan.Zero, (sum, p) => sum + ClipToPeriod(p.Start, p.End));
        }

        /// <summary>
        /// The resolved downtime parts of one severity grouped by reason, longest first: for each
        /// reason the time inside the period and the number of stretches it holds.
        /// </summary>
        public IReadOnlyList<TimelineTotal> GetDowntimeTotals(Severity severity)
        {
            return GetResolvedDowntimeParts()
                .Where(p => p.Severity == severity && ClipToPeriod(p.Start, p.End) > TimeSpan.Zero)
                .GroupBy(p => p.Reason)
                .Select(g => new TimelineTotal(g.Key, g.Aggregate(TimeSpan.Zero, (sum, p) => sum + ClipToPeriod(p.Start, p.End)), g.Count()))
                .OrderByDescending(t => t.Duration)
                .ToList();
        }

        /// <summary>
        /// A time as a percentage of the period (0 for an empty period): 6 h of 24 h gives 25.
        /// </summary>
        public double GetPercentage(TimeSpan time)
        {
            return Duration > TimeSpan.Zero ? time / Duration * 100 : 0;
        }

        /// <summary>
        /// The segments of one type, by start time.
        /// </summary>
        public IReadOnlyList<TimelineSegment> GetSegments(SegmentType type)
        {
            return Segments.Where(s => s.Type == type).OrderBy(s => s.Start).ToList();
        }

        /// <summary>
        /// Average ring building time in minutes per ring, or null without ring building. The
        /// ring building segments of one ring are added up first, so a ring built in two parts of
        /// 20 and 15 minutes counts as one ring of 35 minutes; a segment without a ring number
        /// counts as a ring of its own.
        /// </summary>
        public double? CalculateRingBuildingTime()
        {
            var minutesPerRing = Segments
                .Where(s => s.Type == SegmentType.RingBuilding && s.End > s.Start)
                .Select((s, index) => (Key: (s.Ring.HasValue, s.Ring ?? index), Minutes: (s.End - s.Start).TotalMinutes))
                .GroupBy(x => x.Key, x => x.Minutes)
                .Select(g => g.Sum())
                .ToList();

            return minutesPerRing.Count == 0 ? null : minutesPerRing.Average();
        }

        /// <summary>
        /// Ring and chainage at a time. Inside a segment: its ring, and its chainage interpolated
        /// by time (an advance from 100 m to 101.5 m over 30 minutes gives 100.75 m after 15).
        /// Where the segment has no value, or between segments, the last known value before the
        /// time is kept (the ring of the latest earlier segment, its end chainage). Before the
        /// first known value the result is null.
        /// </summary>
        public (int? Ring, double? Chainage) GetRingAndChainageAtTime(DateTime time)
        {
            int? ring = null;
            double? chainage = null;

            var current = Segments.FirstOrDefault(s => s.Start <= time && time < s.End);
            if (current != null)
            {
                ring = current.Ring;
                chainage = InterpolateChainage(current, time);
            }

            if (ring.HasValue && chainage.HasValue)
            {
                return (ring, chainage);
            }

            var earlier = Segments
                .Where(s => s.End <= time)
                .OrderByDescending(s => s.End)
                .ToList();

            ring ??= earlier.FirstOrDefault(s => s.Ring.HasValue)?.Ring;
            chainage ??= earlier
                .Select(s => s.EndChainage ?? s.StartChainage)
                .FirstOrDefault(c => c.HasValue);

            return (ring, chainage);
        }

        /// <summary>
        /// The downtime parts without overlaps, by start time (OverlapStrategy.Priority, the only
        /// strategy). Where parts overlap, the one with the highest Severity holds that stretch; on
        /// equal severity a Detected part wins over a Calculated one, then the earlier start. A part
        /// interrupted by a more severe one comes back as two pieces. Example: Warning 10:00-11:00 and Error
        /// 10:20-10:40 give Warning 10:00-10:20, Error 10:20-10:40, Warning 10:40-11:00.
        /// </summary>
        public IReadOnlyList<DowntimePart> GetResolvedDowntimeParts()
        {
            var parts = DowntimeParts.Where(p => p.End > p.Start).ToList();
            var boundaries = parts
                .SelectMany(p => new[] { p.Start, p.End })
                .Distinct()
                .OrderBy(t => t)
                .ToList();

            var resolved = new List<DowntimePart>();
            DowntimePart? lastWinner = null;

            for (var i = 0; i < boundaries.Count - 1; i++)
            {
                var from = boundaries[i];
                var to = boundaries[i + 1];

                var winner = parts
                    .Where(p => p.Start <= from && p.End >= to)
                    .OrderByDescending(p => p.Severity)
                    .ThenBy(p => p.Source)
                    .ThenBy(p => p.Start)
                    .FirstOrDefault();

                if (winner == null)
                {
                    lastWinner = null;
                    continue;
                }

                if (ReferenceEquals(winner, lastWinner))
                {
                    resolved[^1] = resolved[^1] with { End = to };
                }
                else
                {
                    resolved.Add(winner with { Start = from, End = to });
                }

                lastWinner = winner;
            }

            return resolved;
        }

        private TimeSpan ClipToPeriod(DateTime start, DateTime end)
        {
            var from = start > StartTime ? start : StartTime;
            var to = end < EndTime ? end : EndTime;
            return to > from ? to - from : TimeSpan.Zero;
        }

        private static double? InterpolateChainage(TimelineSegment segment, DateTime time)
        {
            if (segment.StartChainage is not { } start || segment.EndChainage is not { } end)
            {
                return segment.StartChainage ?? segment.EndChainage;
            }

            var fraction = (time - segment.Start).Ticks / (double)(segment.End - segment.Start).Ticks;
            return start + (end - start) * fraction;
        }
    }
}
