namespace SellaTra.Data.DTOs;

/// <summary>
/// Sent with the status as a number. The note is required for ActionAndOk.
/// </summary>
public sealed class ChangeMaintenanceTaskStatusRequestDto
{
    public int PerformedByPersonId { get; init; }

    public MaintenanceTaskStatus Status { get; init; }

    public string? Note { get; init; }

    public decimal? MeasuredValue { get; init; }
}
