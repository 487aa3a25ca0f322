namespace SellaTra.Presentation.Models.Charts;

/// <summary>
/// Data of a percentage bar (project overview, production title bar, downtime): the parts of a
/// whole side by side, each as wide as its share, with a legend below.
/// </summary>
public class PercentageBarData
{
    /// <summary>
    /// The parts in the order they are drawn, left to right.
    /// </summary>
    public List<PercentageBarItem> Items { get; set; } = new();
}
