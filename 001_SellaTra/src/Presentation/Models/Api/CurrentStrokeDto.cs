namespace SellaTra.Presentation.Models.Api;

/// <summary>
/// Current stroke of the machine; null when the backend has no value.
/// </summary>
public record CurrentStrokeDto(double? Stroke);
