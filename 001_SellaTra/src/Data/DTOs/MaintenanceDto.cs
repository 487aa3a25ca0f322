using System.Text.Json.Serialization;

namespace SellaTra.Data.DTOs
{
    /// <summary>
    /// Stored as short with explicit values, so the numbers must stay fixed once persisted.
    /// </summary>
    public enum MaintenanceTaskSourceType : short
    {
        Manual = 0,
        Manufacturer = 1,
        SensorGenerated = 2,
        Imported = 3,
        Other = 4
    }

    /// <summary>
    /// Explicit short values; the presentation enum of the same name relies on matching member
    /// order.
    /// </summary>
    public enum MaintenanceFrequencyType : short
    {
        Daily = 0,
        Weekly = 1,
        Monthly = 2,
        ChainageBased = 3,
        OperatingHoursBased = 4,
        SensorBased = 5,
        OneTime = 6,
        Manual = 7
    }
}
