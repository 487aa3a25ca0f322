using Avalonia.Media;
using Avalonia.Media.Immutable;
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

    /// <summary>Alarm colour of the value arc.</summary>
    public static readonly IBrush AlarmBrush = new ImmutableSolidColorBrush(Color.Parse("#E74C3C"));

    /// <summary>Warning colour of the value arc.</summary>
    public static readonly IBrush WarningBrush = new ImmutableSolidColorBrush(Color.Parse("#F39C12"));

    /// <summary>The gauge's track: its background colour.</summary>
    public IBrush PrimaryBrush => BackgroundColor;

    /// <summary>
    /// The value arc: AlarmBrush past an alarm limit, WarningBrush past a warning limit, else
    /// ValueColor. A limit counts only when it lies inside the gauge's range (Minimum, Maximum), so
    /// limits left at 0 are off; a maximum limit is passed at or above it, a minimum limit at or
    /// below it.
    /// </summary>
    public IBrush ValueBrush =>
        Passes(MaxAlarmValue, MinAlarmValue) ? AlarmBrush
        : Passes(MaxWarningValue, MinWarningValue) ? WarningBrush
        : ValueColor;

    private bool Passes(double maxLimit, double minLimit) =>
        (InRange(maxLimit) && Value >= maxLimit) || (InRange(minLimit) && Value <= minLimit);

    private bool InRange(double limit) => limit > Minimum && limit < Maximum;

    partial void OnBackgroundColorChanged(IBrush value) => OnPropertyChanged(nameof(PrimaryBrush));

    partial void OnValueChanged(double value) => OnPropertyChanged(nameof(ValueBrush));

    partial void OnValueColorChanged(IBrush value) => OnPropertyChanged(nameof(ValueBrush));
}
