namespace SellaTra.Presentation.Models.Timeline
{
    /// <summary>
    /// Source of downtime detection
    /// </summary>
    public enum DowntimeSource
    {
        /// <summary>
        /// Explicit values; Detected comes from data, Calculated is derived.
        /// </summary>
        Detected = 0,
        Calculated = 1
    }
}
