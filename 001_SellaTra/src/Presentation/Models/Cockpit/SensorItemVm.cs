using CommunityToolkit.Mvvm.ComponentModel;

namespace SellaTra.Presentation.Models.Cockpit;

/// <summary>
/// One row of a custom cockpit page section: a tag shown with its label. IsFirst, IsLast and
/// ParentSection are kept by the section that holds the row.
/// </summary>
public abstract partial class SensorItemVm : ObservableObject
{
    protected SensorItemVm(int tagId, string label)
    {
        TagId = tagId;
        Label = label;
    }

    public int TagId { get; }

    [ObservableProperty]
    private string _label;

    [ObservableProperty]
    private bool _isFirst;

    [ObservableProperty]
    private bool _isLast;

    [ObservableProperty]
    private CustomSectionVm? _parentSection;

    /// <summary>Takes the tag's latest reading.</summary>
    public abstract void Apply(SensorData? reading);
}

/// <summary>A numeric tag: its value (formatted) and unit.</summary>
public partial class NumericSensorItemVm : SensorItemVm
{
    public NumericSensorItemVm(int tagId, string label, string unit) : base(tagId, label)
    {
        _unit = unit;
    }

    [ObservableProperty]
    private string _value = "-";

    [ObservableProperty]
    private string _unit;

    /// <summary>A reading without a number (or none at all) shows "-".</summary>
    public override void Apply(SensorData? reading)
    {
        var number = reading?.ValueNumeric ?? reading?.ValueInteger;
        Value = number is { } n ? n.ToString("0.##", System.Globalization.CultureInfo.CurrentCulture) : "-";
    }
}

/// <summary>A boolean tag, shown by a status indicator.</summary>
public partial class BooleanSensorItemVm : SensorItemVm
{
    public BooleanSensorItemVm(int tagId, string label) : base(tagId, label)
    {
        FieldDefinition = new FieldDefinition
        {
            ItemType = SensorItemType.StatusIndicator,
            Label = label,
            SensorId = tagId,
            DataType = SensorDataType.Boolean
        };
    }

    public FieldDefinition FieldDefinition { get; }

    [ObservableProperty]
    private SensorData? _sensorData;

    public override void Apply(SensorData? reading) => SensorData = reading;
}
