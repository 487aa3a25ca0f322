using CommunityToolkit.Mvvm.ComponentModel;
using System.Runtime.CompilerServices;

namespace SellaTra.Presentation.Models.Dashboard;

/// <summary>
/// Represents a graph configuration.
/// </summary>
public partial class GraphConfiguration : ObservableObject {
    /// <summary>
    /// Gets or sets the title of the graph.
    /// </summary>
    [ObservableProperty]
    private string _title;
    /// <summary>
    /// Gets or sets a value indicating whether the advance segment is shown.
    /// </summary>
    [ObservableProperty]
    private bool _showAdvanceSegment;
    /// <summary>
    /// Gets or sets a value indicating whether the ring building segment is shown.
    /// </summary>
    [ObservableProperty]
    private bool _showRingBuildingSegment;
    /// <summary>
    /// Gets or sets a value indicating whether the maintenance segment is shown.
    /// </summary>
    [ObservableProperty]
    private bool _showMaintenanceSegment;
    /// <summary>
    /// Gets or sets a value indicating whether the no-data-analyzed segment is shown.
    /// </summary>
    [ObservableProperty]
    private bool _showNoDataAnalyzedSegment;
    /// <summary>
    /// Gets or sets a value indicating whether the detail info is shown.
    /// </summary>
    [ObservableProperty]
    private bool _showDetailInfo;
}
