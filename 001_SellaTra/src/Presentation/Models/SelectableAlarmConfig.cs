using CommunityToolkit.Mvvm.ComponentModel;

namespace SellaTra.Presentation.Models;

/// <summary>
/// Wrapper class for alarm/state configuration that provides selection capability for UI display
/// </summary>
public partial class SelectableAlarmConfig : ObservableObject
{
    /// <summary>
    /// State ID from PLC
    /// </summary>
    [ObservableProperty]
    private int _id;

    /// <summary>
    /// Whether this configuration is selected/enabled
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;

    /// <summary>
    /// Whether this state represents a warning condition
    /// </summary>
    [ObservableProperty]
    private bool _isWarning;

    /// <summary>
    /// Whether this state uses greater-than operator for comparison
    /// </summary>
    [ObservableProperty]
    private bool _isGreater;

    /// <summary>
    /// Type of alarm
    /// </summary>
    [ObservableProperty]
    private AlarmType _alarmType;

    /// <summary>
    /// Description/label for this alarm state
    /// </summary>
    [ObservableProperty]
    private string _description = string.Empty;

    /// <summary>
    /// Name of the alarm (e.g., "LubricantState_0_Warning", "HydraulicState_1_Alert")
    /// </summary>
    [ObservableProperty]
    private string _nameOfAlarm = string.Empty;

    /// <summary>
    /// Backward-compatible constructor for alarm events
    /// </summary>
    public SelectableAlarmConfig(int id, object config, bool isWarning, bool isGreater, bool isSelected,
        string description)
    {
        Id = id;
        IsWarning = isWarning;
        IsGreater = isGreater;
        IsSelected = isSelected;
        Description = description;
        // Only isWarning decides the type: true gives Warning, false gives Error; isGreater has no
        // effect on it.
        AlarmType = isWarning ? AlarmType.ThresholdWarning : AlarmType.ThresholdAlarm;
        // Error is neither StateError nor StateAlert, so IsError is false and DisplayText shows
        // Description alone.
        NameOfAlarm = string.Empty;
    }

    /// <summary>
    /// New constructor for state events
    /// </summary>
    public SelectableAlarmConfig(int stateId, object stateConfig, bool isSelected,
        string description, string nameOfAlarm, AlarmType alarmType)
    {
        Id = stateId;
        IsSelected = isSelected;
        Description = description;
        NameOfAlarm = nameOfAlarm;
        // With StateError or StateAlert, DisplayText is "NameOfAlarm: Description", e.g.
        // "HydraulicState_1_Alert: Pressure low"; other types show Description only.
        AlarmType = alarmType;
        // Set legacy properties for backward compatibility
        IsWarning = false;
        IsGreater = false;
    }

    /// <summary>
    /// Whether this is an error state (StateError or StateAlert)
    /// </summary>
    public bool IsError =>
        AlarmType == AlarmType.StateError || AlarmType == AlarmType.StateAlert;

    /// <summary>
    /// Display text combining alarm name and description
    /// </summary>
    public string DisplayText =>
        IsError
            ? $"{NameOfAlarm}: {Description}"
            : Description;

    /// <summary>
    /// Text representation of the ID for display purposes
    /// </summary>
    public string IdText => Id.ToString();
}
