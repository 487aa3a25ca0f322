namespace SellaTra.Data.DTOs;

public sealed class MaintenanceSubgroupChangeResultDto
{
    /// <summary>
    /// The observation created by the change; photos are attached to it.
    /// </summary>
    public int ObservationId { get; init; }

    /// <summary>
    /// The part's tasks as they are after the change.
    /// </summary>
    public IReadOnlyList<ActiveMaintenanceTaskDto> Tasks { get; init; } = [];
}
