namespace SellaTra.Data.DTOs;

/// <summary>
/// One entry of a task's status history.
/// </summary>
public sealed class MaintenanceStatusChangeDto
{
    public int Id { get; init; }

    public MaintenanceTaskStatus Status { get; init; }

    public string? Note { get; init; }

    public decimal? MeasuredValue { get; init; }

    public int PerformedByPersonId { get; init; }

    public DateTime PerformedAt { get; init; }

    /// <summary>
    /// Set when the change came from a part or assembly change; that observation holds its note
    /// and photos.
    /// </summary>
    public int? ObservationId { get; init; }

    public IReadOnlyList<MaintenanceAttachmentDto> Attachments { get; init; } = [];
}
