namespace SellaTra.Presentation.Models.Cards;

/// <summary>
/// One row of a summary card: hours, share of the period (0-100) and how often it started.
/// </summary>
public record SummaryCardItem(string Name, double Hours, double Percentage, int NumberOfTimesStarted);
