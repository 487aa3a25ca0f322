using SellaTra.Presentation.Models.Dashboard;

namespace SellaTra.Presentation.Models.Timeline
{
    /// <summary>
    /// One stretch of machine time, from Start (inclusive) to End (exclusive), in local time.
    /// Ring is the ring being advanced or built; the chainage runs from StartChainage to
    /// EndChainage (equal while nothing advances). Ring and chainage are null where unknown, as in
    /// a NoDataAnalyzed segment.
    /// </summary>
    public record TimelineSegment
    {
        public SegmentType Type { get; init; }

        public DateTime Start { get; init; }

        public DateTime End { get; init; }

        /// <summary>
        /// Machine mode reported during the segment, e.g. "Advance".
        /// </summary>
        public string? Mode { get; init; }

        public int? Ring { get; init; }

        public double? StartChainage { get; init; }

        public double? EndChainage { get; init; }
    }
}
