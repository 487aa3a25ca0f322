using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Media;
using LiveChartsCore;
using LiveChartsCore.Kernel;

namespace SellaTra.Presentation.ViewModels.Dashboard;

/// <summary>
/// Represents a series in the custom legend with visibility toggle support.
/// </summary>
public partial class CustomSeriesViewModel : ObservableObject
{
    private readonly Action<bool>? _onVisibilityChanged;

    /// <summary>
    /// Gets or sets the underlying LiveCharts2 series.
    /// </summary>
    [ObservableProperty]
    private ISeries _series;

    /// <summary>
    /// Gets or sets the color brush used to render the series in the legend.
    /// </summary>
    [ObservableProperty]
    private SolidColorBrush _colorBrush;

    /// <summary>
    /// Initializes a new instance of the <see cref="CustomSeriesViewModel"/> class.
    /// </summary>
    /// <param name="series">The LiveCharts2 series.</param>
    /// <param name="colorBrush">The color brush for the legend indicator.</param>
    /// <param name="unit">The unit of measurement for this series.</param>
    /// <param name="onVisibilityChanged">Callback invoked when visibility changes.</param>
    public CustomSeriesViewModel(ISeries series, SolidColorBrush colorBrush, string unit = "", Action<bool>? onVisibilityChanged = null)
    {
        _series = series;
        _colorBrush = colorBrush;
        // Fields are assigned directly, so construction raises no change notifications.
        _unit = unit;
        _onVisibilityChanged = onVisibilityChanged;
    }

    /// <summary>
    /// Gets the series name.
    /// </summary>
    public string Name => Series.Name ?? string.Empty;

    /// <summary>
    /// Gets or sets whether the series is visible in the chart.
    /// Toggles actual series visibility in LiveCharts2.
    /// </summary>
    public bool IsVisible
    {
        // Visibility is read from the series itself, so a change made directly on Series is not
        // announced through this property.
        get => Series.IsVisible;
        set
        {
            // The guard makes the callback and the notification fire only on a real change.
            if (Series.IsVisible != value)
            {
                Series.IsVisible = value;
                // The callback runs after the series is updated, so it sees the new state, and it
                // runs before PropertyChanged is raised.
                _onVisibilityChanged?.Invoke(value);
                OnPropertyChanged(nameof(IsVisible));
            }
        }
    }

    /// <summary>
    /// Gets or sets the unit of measurement for this series (e.g., "°C", "bar").
    /// </summary>
    [ObservableProperty]
    private string _unit = string.Empty;
}
