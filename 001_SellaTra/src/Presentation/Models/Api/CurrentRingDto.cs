namespace SellaTra.Presentation.Models.Api;

/// <summary>
/// Current ring number of the machine; null when the backend has no value.
/// </summary>
public record CurrentRingDto(int? Ring);
