/*
 * Four maintenance pages; the default value is Predictive, the zero member.
 */
namespace SellaTra.Presentation.Models.Maintenance
{
    public enum MaintenancePageType
    {
        Predictive,
        Checklists,
        CuttingToolExchange,
        MaintenanceHistory
    }
}
