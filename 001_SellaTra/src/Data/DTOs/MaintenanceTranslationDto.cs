namespace SellaTra.Data.DTOs;

/// <summary>
/// One maintenance text in every language; an empty or missing translation falls back to En.
/// </summary>
public sealed class MaintenanceTranslationDto
{
    public int Id { get; init; }

    public string En { get; init; } = string.Empty;

    public string? It { get; init; }

    public string? De { get; init; }

    public string? Es { get; init; }

    public string? Fr { get; init; }

    public string? No { get; init; }
}
