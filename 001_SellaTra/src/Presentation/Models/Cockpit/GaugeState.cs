using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SellaTra.Presentation.Models.Cockpit;

public partial class GaugeState : ObservableObject
{
    /// <summary>
    /// [ObservableProperty] generates a public property with change notification from each field,
    /// which is why the class must stay partial.
    /// </summary>
    [ObservableProperty]
    private string _id = string.Empty;

    [ObservableProperty]
    private int _sensorId;

    [ObservableProperty]
    private int _label;

    [ObservableProperty]
    private double _value;

    [ObservableProperty]
    private double _minimum;

    /// <summary>
    /// Minimum defaults to 0 and Maximum to 100, so an unconfigured gauge shows a 0–100 range.
    /// </summary>
    [ObservableProperty]
    private double _maximum = 100;

    [ObservableProperty]
    private string _unit = string.Empty;

    /// <summary>
    /// .NET numeric format string: "F1" keeps one decimal, e.g. 42.37 shows as "42.4".
    /// </summary>
    [ObservableProperty]
    private string _format = "F1";

    [ObservableProperty]
    private IBrush _valueColor = Brushes.Green;

    [ObservableProperty]
    private IBrush _backgroundColor = Brushes.LightGray;

    [ObservableProperty]
    private bool _warningEnabled;

    [ObservableProperty]
    private double _nominalValue;

    [ObservableProperty]
    private double _warningValue;

    [ObservableProperty]
    private bool _isLevelGauge;

    [ObservableProperty]
    private double _minWarningValue;

    [ObservableProperty]
    private double _minAlarmValue;

    [ObservableProperty]
    private double _maxWarningValue;

    [ObservableProperty]
    private double _maxAlarmValue;
}
