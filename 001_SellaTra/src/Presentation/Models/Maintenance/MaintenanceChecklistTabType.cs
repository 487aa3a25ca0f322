/*
 * Four checklist tabs; Today is zero and so the default.
 */
namespace SellaTra.Presentation.Models.Maintenance
{
    public enum MaintenanceChecklistTabType
    {
        Today,
        PreviewWeekly,
        PreviewMonthly,
        SensorView
    }
}
