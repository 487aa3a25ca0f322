namespace SellaTra.Data.DTOs;

/// <summary>
/// One upcoming occurrence of a schedule in the weekly or monthly preview.
/// </summary>
public sealed class MaintenancePreviewTaskDto
{
    public int ScheduleDefinitionId { get; init; }

    public DateOnly DueDate { get; init; }

    /// <summary>
    /// Null when the task was never performed.
    /// </summary>
    public DateTime? LastPerformedAt { get; init; }

    /// <summary>
    /// True when the schedule already has an open task instance in Today.
    /// </summary>
    public bool IsActive { get; init; }

    public MaintenanceTaskDefinitionDto TaskDefinition { get; init; } = new();
}
