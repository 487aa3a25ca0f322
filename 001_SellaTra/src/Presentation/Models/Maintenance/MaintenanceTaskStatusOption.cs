/*
 * Pairs a task status value with its text, both fixed once created.
 */
namespace SellaTra.Presentation.Models.Maintenance;

public sealed class MaintenanceTaskStatusOption
{
    public MaintenanceTaskStatus Value { get; init; }

    public string Text { get; init; } = string.Empty;
}
