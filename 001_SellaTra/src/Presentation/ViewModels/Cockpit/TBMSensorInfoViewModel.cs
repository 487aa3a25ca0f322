using SellaTra.Presentation.Models.Cockpit;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;

using SellaTra.Presentation.Views.Cockpit;

namespace SellaTra.Presentation.ViewModels.Cockpit;

/// <summary>
/// Represents the ViewModel for TBM information, managing the display of top-angle layout and sensor data.
/// </summary>
public partial class TBMSensorInfoViewModel : ObservableObject, IInfoPageViewModel {
    /// <summary>
    /// Gets or sets the text for the TBM info page label.
    /// </summary>
    [ObservableProperty]
    private string _infoPageLabel = "TBM | Information";
    /// <summary>
    /// Gets or sets the label of the gauge.
    /// </summary>
    [ObservableProperty]
    private string _gaugeLabel;
    /// <summary>
    /// Gets or sets the minimum position of the rotation.
    /// </summary>
    [ObservableProperty]
    private double _pitchBarMin;
    /// <summary>
    /// Gets or sets the maximum position of the rotation.
    /// </summary>
    [ObservableProperty]
    private double _pitchBarMax;
    /// <summary>
    /// Gets or sets the current value of the rotation.
    /// </summary>
    [ObservableProperty]
    private double _pitchBarValue;
    /// <summary>
    /// Gets or sets the current rotation.
    /// </summary>
    [ObservableProperty]
    private double _pitchBarRotation;
    /// <summary>
    /// Gets or sets the label of the pitch bar.
    /// </summary>
    [ObservableProperty]
    private string _pitchBarLabel;
    /// <summary>
    /// Gets or sets the roll as an angle (degrees) for the gyroscope.
    /// </summary>
    [ObservableProperty]
    private double _roll;
    /// <summary>
    /// Gets or sets the pitch as an angle (degrees) for the gyroscope.
    /// </summary>
    [ObservableProperty]
    private double _pitch;
    /// <summary>
    /// Gets or sets the minimum of the roll gauge.
    /// </summary>
    [ObservableProperty]
    private double _rollGaugeMinimum;
    /// <summary>
    /// Gets or sets the maximum of the roll gauge.
    /// </summary>
    [ObservableProperty]
    private double _rollGaugeMaximum;
    /// <summary>
    /// Gets or sets the roll (mm/m) the gauge shows.
    /// </summary>
    [ObservableProperty]
    private double _rollGaugeValue;

    private LayoutDefinition? _layout;

    /// <summary>
    /// Takes the page's title and configuration: the controls with Id "Roll" and "Pitch" name the
    /// two sensors and their labels; the Metadata numbers rollMinimum, rollMaximum, pitchMinimum and
    /// pitchMaximum give the ranges.
    /// </summary>
    public void Load(string title, LayoutDefinition layout)
    {
        _layout = layout;
        InfoPageLabel = title;
        GaugeLabel = Field("Roll")?.Label ?? string.Empty;
        PitchBarLabel = Field("Pitch")?.Label ?? string.Empty;
        RollGaugeMinimum = LayoutJson.Number(layout, "rollMinimum") ?? RollGaugeMinimum;
        RollGaugeMaximum = LayoutJson.Number(layout, "rollMaximum") ?? RollGaugeMaximum;
        PitchBarMin = LayoutJson.Number(layout, "pitchMinimum") ?? PitchBarMin;
        PitchBarMax = LayoutJson.Number(layout, "pitchMaximum") ?? PitchBarMax;
    }

    public IReadOnlyList<int> SensorIds => _layout is null ? [] : LayoutJson.SensorIds(_layout);

    /// <summary>Roll and pitch (mm/m) from the readings; the gyroscope gets them as angles.</summary>
    public void Update(IReadOnlyList<SensorData> readings)
    {
        if (Reading(readings, "Roll") is { } roll)
        {
            RollGaugeValue = roll;
            Roll = InfoPageMath.MillimetresPerMetreToDegrees(roll);
        }
        if (Reading(readings, "Pitch") is { } pitch)
        {
            PitchBarValue = pitch;
            PitchBarRotation = pitch;
            Pitch = InfoPageMath.MillimetresPerMetreToDegrees(pitch);
        }
    }

    private FieldDefinition? Field(string id) =>
        _layout is null ? null : LayoutJson.Controls(_layout).FirstOrDefault(c => c.Id == id)?.Field;

    private double? Reading(IReadOnlyList<SensorData> readings, string id) =>
        Field(id) is { } field ? readings.LastOrDefault(r => r.SensorId == field.SensorId)?.ValueNumeric : null;
}
