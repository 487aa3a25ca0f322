namespace SellaTra.Presentation.Models.Timeline
{
    /// <summary>
    /// A stretch of time, in local time, in which the machine stood still for a reason. Parts may
    /// overlap; TimelineAnalysis.GetResolvedDowntimeParts removes the overlaps.
    /// </summary>
    public record DowntimePart
    {
        public DateTime Start { get; init; }

        public DateTime End { get; init; }

        public string Reason { get; init; } = string.Empty;

        public Severity Severity { get; init; }

        public DowntimeSource Source { get; init; }
    }
}
