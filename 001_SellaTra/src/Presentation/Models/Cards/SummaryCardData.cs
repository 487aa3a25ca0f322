using SellaTra.Presentation.Models.Timeline;

namespace SellaTra.Presentation.Models.Cards;

/// <summary>
/// One summary card: a title with the total hours, their share of the period and the number of
/// stretches, then one row per item (a mode or a downtime reason). Color is the card's accent as
/// a hex string.
/// </summary>
public class SummaryCardData
{
    public string Title { get; set; } = string.Empty;

    public string Color { get; set; } = "#A1B5BF";

    public double Hours { get; set; }

    public double Percentage { get; set; }

    public int Count { get; set; }

    public List<SummaryCardItem> Items { get; set; } = new();

    /// <summary>
    /// A card with one row per total; the card's figures are the sums of its rows, shares are of
    /// the analysed period.
    /// </summary>
    public static SummaryCardData Create(string title, string color, IEnumerable<TimelineTotal> totals, TimelineAnalysis analysis)
    {
        var rows = totals.ToList();
        var time = rows.Aggregate(TimeSpan.Zero, (sum, t) => sum + t.Duration);
        return new SummaryCardData
        {
            Title = title,
            Color = color,
            Hours = time.TotalHours,
            Percentage = analysis.GetPercentage(time),
            Count = rows.Sum(t => t.Count),
            Items = rows
                .Select(t => new SummaryCardItem(t.Name, t.Duration.TotalHours, analysis.GetPercentage(t.Duration), t.Count))
                .ToList()
        };
    }
}
