namespace SellaTra.Presentation.Models.Charts;

/// <summary>
/// Data of a percentage bar (project overview, production title bar). Nothing reads a member of
/// it yet; the pages that fill the bar add what they show.
/// </summary>
public class PercentageBarData
{
}
