namespace SellaTra.Presentation.Models.Api;

/// <summary>
/// The backend's timeline of a machine over a period: its mode segments and the downtime it
/// detected (e.g. errors while the machine stood still).
/// </summary>
public record TimelineDataDto(List<TimelineSegmentDto>? Segments, List<TimelineDowntimeDto>? Downtimes);
