namespace SellaTra.Data.DTOs;

/// <summary>
/// Sets every task of one assembly to the same status; the note is kept as the assembly's
/// observation.
/// </summary>
public sealed class ChangeMaintenanceAssemblyRequestDto
{
    public int PerformedByPersonId { get; init; }

    public MaintenanceTaskStatus Status { get; init; }

    public string? Note { get; init; }
}
