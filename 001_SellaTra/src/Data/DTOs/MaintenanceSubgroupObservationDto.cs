namespace SellaTra.Data.DTOs;

/// <summary>
/// The note and photos recorded with a part or assembly change.
/// </summary>
public sealed class MaintenanceSubgroupObservationDto
{
    public int Id { get; init; }

    public MaintenanceObservationScope Scope { get; init; }

    public MaintenanceTaskStatus Status { get; init; }

    public string? Note { get; init; }

    public int PerformedByPersonId { get; init; }

    public DateTime PerformedAt { get; init; }

    public IReadOnlyList<MaintenanceAttachmentDto> Attachments { get; init; } = [];
}
