namespace SellaTra.Presentation.Models.Timeline
{
    /// <summary>
    /// Time spent under one name (a mode or a downtime reason) in an analysed period, and in how
    /// many stretches.
    /// </summary>
    public record TimelineTotal(string Name, TimeSpan Duration, int Count);
}
