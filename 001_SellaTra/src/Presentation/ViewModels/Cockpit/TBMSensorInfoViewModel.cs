using SellaTra.Presentation.Models.Cockpit;
using SellaTra.Presentation.Models.Cockpit.Layouts;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;

using SellaTra.Presentation.Views.Cockpit;

namespace SellaTra.Presentation.ViewModels.Cockpit;

/// <summary>
/// Represents the ViewModel for TBM information, managing the display of top-angle layout and sensor data.
/// </summary>
public partial class TBMSensorInfoViewModel : ObservableObject {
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
}
