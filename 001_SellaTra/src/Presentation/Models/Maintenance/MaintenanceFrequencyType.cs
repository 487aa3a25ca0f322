using System.Text.Json.Serialization;

namespace SellaTra.Presentation.Models.Maintenance
{
    /// <summary>
    /// Member order matches the numeric values of the stored short enum of the same name.
    /// </summary>
    public enum MaintenanceFrequencyType
    {
        Daily,
        Weekly,
        Monthly,
        ChainageBased,
        OperatingHoursBased,
        SensorBased,
        OneTime,
        Manual
    }
}
