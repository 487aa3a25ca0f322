using SellaTra.Presentation.Models.Cockpit;
using SellaTra.Presentation.Models.Cockpit.Layouts;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;

using SellaTra.Presentation.Views.Cockpit;

namespace SellaTra.Presentation.ViewModels.Cockpit;

/// <summary>
/// Represents the ViewModel for TBM information, managing the display of top-angle layout and sensor data.
/// </summary>
public partial class TopographyInfoViewModel : ObservableObject {
    /// <summary>
    /// Gets or sets the text for the TBM info page label.
    /// </summary>
    [ObservableProperty]
    private string _infoPageLabel = "TBM | Information";
    /// <summary>
    /// Gets or sets the top position X of the rectangle (mm).
    /// </summary>
    [ObservableProperty]
    private double _x1;
    /// <summary>
    /// Gets or sets the top position Y of the rectangle (mm).
    /// </summary>
    [ObservableProperty]
    private double _y1;
    /// <summary>
    /// Gets or sets the bot position X of the rectangle (mm).
    /// </summary>
    [ObservableProperty]
    private double _x2;
    /// <summary>
    /// Gets or sets the bot position Y of the rectangle (mm).
    /// </summary>
    [ObservableProperty]
    private double _y2;
    /// <summary>
    /// Gets or sets the selected layout.
    /// </summary>
    [ObservableProperty]
    private LayoutDefinition? _currentLayout;
    /// <summary>
    /// Gets or sets the collection of sensor data.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<SensorData> _sensorData = [];
}
