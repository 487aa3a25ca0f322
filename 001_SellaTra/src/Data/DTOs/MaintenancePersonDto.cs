namespace SellaTra.Data.DTOs;

/// <summary>
/// A person who can be chosen as responsible for maintenance changes.
/// </summary>
public sealed class MaintenancePersonDto
{
    public int Id { get; init; }

    public string DisplayName { get; init; } = string.Empty;
}
