/*
 * Remembers which assignee is selected; Clear resets that choice to none.
 */
namespace SellaTra.Presentation.Models.Maintenance;

public sealed class MaintenanceSessionState
{
    public int? SelectedAssigneeId { get; set; }

    public void Clear()
        => SelectedAssigneeId = null;
}
