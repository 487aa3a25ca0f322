namespace SellaTra.Presentation.Models.Charts;

/// <summary>
/// One part of a percentage bar: its legend text, its share of the whole (0-100) and its colour
/// as a hex string, e.g. "#A1B5BF".
/// </summary>
public record PercentageBarItem(string Label, double Percentage, string Color);
