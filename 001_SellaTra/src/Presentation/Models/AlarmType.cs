namespace SellaTra.Presentation.Models;

/// <summary>
/// Defines the kind of an alarm configuration
/// </summary>
public enum AlarmType
{
    /// <summary>
    /// Threshold kinds compare a value against limits; state kinds react to a tag state.
    /// </summary>
    ThresholdWarning,
    ThresholdAlarm,
    StateError,
    StateAlert
}
