namespace SellaTra.Presentation.Models;

/// <summary>
/// Defines the different types of sensors that can be displayed in the popup
/// </summary>
public enum SensorType
{
    /// <summary>
    /// Chooses which detail content the sensor popup shows.
    /// </summary>
    IO,
    Release,
    Error,
    Warning,
    Alert,
    General
}
