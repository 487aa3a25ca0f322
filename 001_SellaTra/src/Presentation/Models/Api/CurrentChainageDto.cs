namespace SellaTra.Presentation.Models.Api;

/// <summary>
/// Current chainage of the machine in metres; null when the backend has no value.
/// </summary>
public record CurrentChainageDto(double? Chainage);
