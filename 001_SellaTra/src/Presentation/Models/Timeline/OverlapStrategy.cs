namespace SellaTra.Presentation.Models.Timeline
{
    /// <summary>
    /// Strategy for resolving overlapping downtime events
    /// </summary>
    public enum OverlapStrategy
    {
        /// <summary>
        /// The only strategy: during an overlap, the event with highest severity is shown.
        /// </summary>
        Priority = 0,  // Highest severity wins in overlaps
    }
}
