namespace SellaTra.Presentation.Models.Api;

/// <summary>
/// Key figures of the backend's timeline analysis for a period; null when the period has no data.
/// </summary>
public record TimelineAnalysisDto(double? AverageRingBuildingTimeMinutes, double? RingsPerDay);
