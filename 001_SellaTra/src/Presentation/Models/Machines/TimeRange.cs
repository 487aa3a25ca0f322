namespace SellaTra.Presentation.Models.Machines;

/// <summary>
/// Times of day; From on the first day, To on the last day of a date range.
/// </summary>
public record TimeRange(TimeSpan From, TimeSpan To);
