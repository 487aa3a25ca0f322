/*
 * Three change levels, valued 0 to 2 by declaration order.
 */
namespace SellaTra.Presentation.Models.Maintenance
{
    public enum MaintenanceChangeScope
    {
        Assembly,
        Part,
        Task
    }
}
