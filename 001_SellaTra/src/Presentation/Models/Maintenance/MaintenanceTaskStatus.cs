/*
 * Task check outcomes; an unset status is NotChecked, value zero.
 */
namespace SellaTra.Presentation.Models.Maintenance
{
    public enum MaintenanceTaskStatus
    {
        NotChecked,
        Ok,
        ActionAndOk,
        Faulty
    }
}
