namespace SellaTra.Data.DTOs;

public sealed class PullForwardMaintenanceTaskRequestDto
{
    public int PerformedByPersonId { get; init; }
}
