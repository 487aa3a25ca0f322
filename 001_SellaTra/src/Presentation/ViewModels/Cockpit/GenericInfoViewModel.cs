using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using SellaTra.Presentation.Models.Cockpit;

namespace SellaTra.Presentation.ViewModels.Cockpit;

/// <summary>
/// An info page shown entirely by its layout: the title and the layout's fields with live values.
/// </summary>
public partial class GenericInfoViewModel : ObservableObject, IInfoPageViewModel
{
    [ObservableProperty]
    private string _title = string.Empty;

    [ObservableProperty]
    private LayoutDefinition? _layout;

    public ObservableCollection<SensorData> SensorData { get; } = new();

    public void Load(string title, LayoutDefinition layout)
    {
        Title = title;
        Layout = layout;
    }

    public IReadOnlyList<int> SensorIds => Layout is null ? [] : LayoutJson.SensorIds(Layout);

    public void Update(IReadOnlyList<SensorData> readings) => InfoPageMath.Merge(SensorData, readings);
}

/// <summary>An info page: loaded from its title and layout, then fed the readings of its sensors.</summary>
public interface IInfoPageViewModel
{
    void Load(string title, LayoutDefinition layout);

    /// <summary>The sensors the page reads.</summary>
    IReadOnlyList<int> SensorIds { get; }

    void Update(IReadOnlyList<SensorData> readings);
}

public static class InfoPageMath
{
    /// <summary>An inclination in mm/m as an angle in degrees (1000 mm/m is 45°).</summary>
    public static double MillimetresPerMetreToDegrees(double millimetresPerMetre) =>
        Math.Atan(millimetresPerMetre / 1000.0) * 180.0 / Math.PI;

    /// <summary>
    /// Brings the readings into the list: a sensor already listed takes the new values in place
    /// (so views bound to it update), a new one is added.
    /// </summary>
    public static void Merge(ObservableCollection<SensorData> target, IReadOnlyList<SensorData> readings)
    {
        foreach (var reading in readings)
        {
            if (target.FirstOrDefault(d => d.SensorId == reading.SensorId) is not { } existing)
            {
                target.Add(reading);
                continue;
            }
            existing.ValueNumeric = reading.ValueNumeric;
            existing.ValueBoolean = reading.ValueBoolean;
            existing.ValueInteger = reading.ValueInteger;
            existing.ValueString = reading.ValueString;
            existing.DataType = reading.DataType;
            existing.Timestamp = reading.Timestamp;
        }
    }
}
