namespace SellaTra.Presentation.ViewModels.Maintenance;

/// <summary>
/// One task of the weekly preview: the same members and rules as a monthly preview task.
/// </summary>
public partial class MaintenanceWeeklyPreviewItemViewModel : MaintenanceMonthlyPreviewItemViewModel
{
}
