namespace SellaTra.Data.DTOs;

/// <summary>
/// A task instance on today's checklist.
/// </summary>
public sealed class ActiveMaintenanceTaskDto
{
    /// <summary>
    /// The task instance id used by the status-change, history and attachment calls.
    /// </summary>
    public int Id { get; init; }

    public MaintenanceTaskDefinitionDto TaskDefinition { get; init; } = new();

    public MaintenanceFrequencyType FrequencyType { get; init; }

    public DateOnly DueDate { get; init; }

    public bool IsPulledForward { get; init; }

    public MaintenanceTaskStatus Status { get; init; }

    /// <summary>
    /// The latest status change, to which photos of that change are attached; null while the task
    /// has none.
    /// </summary>
    public int? LastStatusChangeId { get; init; }
}
