/*
 * Pairs an assignee id with a name that ToString returns for display.
 */
namespace SellaTra.Presentation.Models.Maintenance;

public sealed class MaintenanceAssignee
{
    public int Id { get; init; }

    public string DisplayName { get; init; } = string.Empty;

    public override string ToString() => DisplayName;
}
