using SellaTra.Presentation.Models.Cockpit;
using SellaTra.Presentation.Models.IoTag;

namespace SellaTra.Presentation.Models.ProjectTags;

/// <summary>
/// Snapshot of a machine's live tags: digital I/O states by tag ID and the latest sensor readings.
/// </summary>
public class ProjectTags
{
    /// <summary>
    /// I/O states keyed by tag ID.
    /// </summary>
    public Dictionary<int, IoTagData> AllIoTagData { get; set; } = new();

    /// <summary>
    /// Latest reading of each sensor.
    /// </summary>
    public List<SensorData> SensorData { get; set; } = new();

    /// <summary>
    /// The latest reading of the sensor, or null when the snapshot holds none for it.
    /// When several readings share the ID, the newest one (by Timestamp) is returned.
    /// </summary>
    public SensorData? FindBySensorId(int sensorId)
    {
        SensorData? found = null;
        foreach (var sensor in SensorData)
        {
            if (sensor.SensorId == sensorId && (found == null || sensor.Timestamp > found.Timestamp))
                found = sensor;
        }
        return found;
    }
}
