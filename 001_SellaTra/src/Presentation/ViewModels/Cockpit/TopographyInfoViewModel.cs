using SellaTra.Presentation.Models.Cockpit;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;

using SellaTra.Presentation.Views.Cockpit;

namespace SellaTra.Presentation.ViewModels.Cockpit;

/// <summary>
/// Represents the ViewModel for TBM information, managing the display of top-angle layout and sensor data.
/// </summary>
public partial class TopographyInfoViewModel : ObservableObject, IInfoPageViewModel {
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

    /// <summary>
    /// Takes the page's title and layout; the controls with Id "X1", "Y1", "X2" and "Y2" name the
    /// deviation sensors.
    /// </summary>
    public void Load(string title, LayoutDefinition layout)
    {
        InfoPageLabel = title;
        CurrentLayout = layout;
    }

    public IReadOnlyList<int> SensorIds => CurrentLayout is null ? [] : LayoutJson.SensorIds(CurrentLayout);

    public void Update(IReadOnlyList<SensorData> readings)
    {
        InfoPageMath.Merge(SensorData, readings);
        X1 = Deviation("X1") ?? X1;
        Y1 = Deviation("Y1") ?? Y1;
        X2 = Deviation("X2") ?? X2;
        Y2 = Deviation("Y2") ?? Y2;
    }

    private double? Deviation(string id) =>
        CurrentLayout is not null && LayoutJson.Controls(CurrentLayout).FirstOrDefault(c => c.Id == id) is { } control
            ? SensorData.FirstOrDefault(d => d.SensorId == control.Field.SensorId)?.ValueNumeric
            : null;
}
