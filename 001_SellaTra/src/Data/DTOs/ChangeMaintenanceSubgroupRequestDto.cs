namespace SellaTra.Data.DTOs;

/// <summary>
/// Sets every task of one part to the same status; the note is kept as the part's observation.
/// </summary>
public sealed class ChangeMaintenanceSubgroupRequestDto
{
    public int PerformedByPersonId { get; init; }

    public MaintenanceTaskStatus Status { get; init; }

    public string? Note { get; init; }
}
