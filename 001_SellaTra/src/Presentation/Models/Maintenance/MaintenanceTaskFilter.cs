/*
 * Task list filters; All is zero and so the default.
 */
namespace SellaTra.Presentation.Models.Maintenance
{
    public enum MaintenanceTaskFilter
    {
        All,
        NotChecked,
        Completed,
        Faulty
    }
}
