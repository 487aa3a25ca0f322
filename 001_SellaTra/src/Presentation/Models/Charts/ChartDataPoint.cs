namespace SellaTra.Presentation.Models.Charts;

/// <summary>
/// One sample (or one aggregated bucket) of a tag's history as the backend sends it. Value is
/// null where the tag had no reading.
/// </summary>
public record ChartDataPoint(DateTimeOffset Timestamp, double? Value);
