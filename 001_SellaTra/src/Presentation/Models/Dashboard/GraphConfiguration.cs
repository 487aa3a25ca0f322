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

    public string Id { get; set; } = string.Empty;

    public string GraphType { get; set; } = "Line";

    public string TimeRange { get; set; } = string.Empty;

    /// <summary>
    /// The plotted tags, in legend order.
    /// </summary>
    public List<int> TagIds { get; set; } = new();

    /// <summary>
    /// Y axis ("left"/"right") per tag id; a tag missing here is drawn on the left axis.
    /// </summary>
    public Dictionary<int, string> TagAxisIds { get; set; } = new();

    /// <summary>
    /// Line colour ("#RRGGBB") per tag id.
    /// </summary>
    public Dictionary<int, string> TagColors { get; set; } = new();

    public List<AxisConfigurationDto> AxisConfigurations { get; set; } = new();

    public List<ReferenceLineConfiguration> ReferenceLines { get; set; } = new();

    [ObservableProperty]
    private XAxisDisplayMode _xAxisDisplayMode;

    /// <summary>
    /// X axis title; empty means the mode's own name.
    /// </summary>
    [ObservableProperty]
    private string _xAxisCustomName = string.Empty;

    [ObservableProperty]
    private GraphAggregationMode _aggregationMode;

    /// <summary>
    /// Bucket size in seconds (1 to 3600) when AggregationMode is Time.
    /// </summary>
    [ObservableProperty]
    private int _aggregationIntervalSeconds = 60;
}
