namespace SellaTra.Presentation.Models.Api;

/// <summary>
/// A downtime the backend detected: its stretch, reason and Severity name ("Info", "Warning",
/// "Error").
/// </summary>
public record TimelineDowntimeDto(DateTimeOffset Start, DateTimeOffset End, string? Reason, string? Severity);
