/*
 * Loads two production charts with the history of configured PLC tags over a date range, shades
 * them with segments of a timeline analysis, keeps their zoom in step, builds hover texts and can
 * export them to CSV or show them in a separate window. A load runs
 * EnsureChartConfigurationLoadedAsync (configuration and tag metadata, cached per machine), then
 * the InitializeChart methods (new axes, empty series and legend), then LoadSingleChartDataAsync
 * (one request per tag), then ApplyChartValues, which pairs data with series by position. The
 * analysis arrives later through SetTimelineAnalysisAsync; points take ring, chainage and mode
 * from whatever analysis is current when they are loaded. SetDateRange must run before zoom
 * syncing, because SyncZoomBetweenCharts clamps to the range it stores.
 */
#pragma warning disable CS0104
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Charts;
using SellaTra.Presentation.Models.Dashboard;
using SellaTra.Presentation.Models.Timeline;
using LiveChartsCore;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.Controls.ApplicationLifetimes;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using SkiaSharp;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel.Events;
using LiveChartsCore.SkiaSharpView.Avalonia;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using Microsoft.Extensions.Logging.Abstractions;
using SellaTra.Application.Utilities;
using SellaTra.Presentation.Models.Tags;
using SellaTra.Presentation.Views.Dashboard;

namespace SellaTra.Presentation.ViewModels.Dashboard;

/// <summary>
/// ViewModel for the Production tab with timeline support
/// </summary>
public partial class ProductionViewModel : ViewModelBase
{
    private readonly IConfigurationService _configurationService;
    private readonly IDashboardService _dashboardService;
    private readonly ITagService _tagService;
    private readonly IFileDialogService _fileDialogService;
    private readonly ICsvExportService _csvExportService;
    private readonly INumberFormatService _numberFormatService;
    private readonly IProjectMachineContext _projectMachineContext;
    private readonly ILogger<ProductionViewModel> _logger;
    /// <summary>
    /// Set by EnsureChartConfigurationLoadedAsync before Chart1 or Chart2 are read; the
    /// null-forgiving value only covers the time before the first load.
    /// </summary>
    private ProductionDashboardChartsConfiguration _chartsConfiguration = null!;
    /// <summary>
    /// True only when the backend actually returned a configuration; together with the machine code
    /// below it lets EnsureChartConfigurationLoadedAsync skip the fetch.
    /// </summary>
    private bool _chartConfigurationLoaded;
    /// <summary>
    /// Outer bounds stored by SetDateRange. SyncZoomBetweenCharts clamps zooms to them, and until
    /// SetDateRange runs both hold default(DateTime).
    /// </summary>
    private DateTime _currentStartDate;
    private DateTime _currentEndDate;
    /// <summary>
    /// The machine whose configuration is cached; a different SelectedMachineCode forces a new
    /// fetch.
    /// </summary>
    private string? _chartConfigurationMachineCode;
    /// <summary>
    /// Tag metadata keyed by TagID, replaced on every configuration fetch; series names and units
    /// come from here.
    /// </summary>
    private Dictionary<int, PlcDataTag> _chartTags = new();

    /// <summary>
    /// Line colours of the series, in legend order; the n-th tag of a chart gets the n-th colour.
    /// </summary>
    private static readonly SKColor[] SeriesColors =
    {
        SKColor.Parse("#1F77B4"),
        SKColor.Parse("#D62728"),
        SKColor.Parse("#2CA02C"),
        SKColor.Parse("#FF7F0E"),
        SKColor.Parse("#9467BD"),
        SKColor.Parse("#8C564B")
    };

    /// <summary>
    /// The visible range. CanReloadDataForZoomLevel needs CurrentZoomEnd to be later than
    /// CurrentZoomStart.
    /// </summary>
    [ObservableProperty] private DateTime _currentZoomStart;
    [ObservableProperty] private DateTime _currentZoomEnd;
    /// <summary>
    /// The loading flags notify CanExportCsv and CanOpenGraphsWindow, because those computed
    /// properties read them and bindings would not refresh otherwise.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanExportCsv), nameof(CanOpenGraphsWindow))] private bool _isChart1Loading;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanExportCsv), nameof(CanOpenGraphsWindow))] private bool _isChart2Loading;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanExportCsv), nameof(CanOpenGraphsWindow))] private bool _isPageLoading;
    /// <summary>
    /// Set in the finally block of LoadChartDataAsync, so it becomes true after the first full load
    /// attempt even when that load failed.
    /// </summary>
    [ObservableProperty] private bool _isPageLoaded;
    [ObservableProperty] private bool _initialChartHeightApplied;
    [ObservableProperty] private string _loadingMessage = "Loading...";
    [ObservableProperty] private string _productionTitle = "Production Analysis";
    [ObservableProperty] private PercentageBarData _productionAnalysisData = new();
    /// <summary>
    /// Null until SetTimelineAnalysisAsync runs. While it is null, the X axes show time and loaded
    /// points carry ring 0, chainage 0 and an empty mode.
    /// </summary>
    private TimelineAnalysis? _currentAnalysis;
    /// <summary>
    /// One of the conditions of CanOpenGraphsInNewWindow; set when an analysis is applied.
    /// </summary>
    private bool _isTimelineAnalysisReady;
    [ObservableProperty] private bool _isSetting1Open;
    [ObservableProperty] private bool _isSetting2Open;
    private CancellationTokenSource? _loadCancellationTokenSource;
    /// <summary>
    /// Only Time is handled separately in LoadSingleChartDataAsync: it averages into buckets of
    /// GraphAggregationTime seconds (20 by default). Every other mode asks for about
    /// TargetDataPoints points (1200 by default).
    /// </summary>
    [ObservableProperty] private GraphAggregationMode _selectedGraphAggregationModeChart1 = GraphAggregationMode.Auto;
    [ObservableProperty] private GraphAggregationMode _selectedGraphAggregationModeChart2 = GraphAggregationMode.Auto;
    [ObservableProperty] private int _graphAggregationTimeChart1 = 20;
    [ObservableProperty] private int _graphAggregationTimeChart2 = 20;
    [ObservableProperty] private int _targetDataPointsChart1 = 1200;
    [ObservableProperty] private int _targetDataPointsChart2 = 1200;

    /// <summary>
    /// Per-chart segment toggles read by CreateTimelineSections; as booleans they start false, so
    /// no segment is shaded until one is switched on.
    /// </summary>
    [ObservableProperty] private bool _showAdvanceSegmentChart1;
    [ObservableProperty] private bool _showRingBuildingSegmentChart1;
    [ObservableProperty] private bool _showMaintenanceSegmentChart1;
    [ObservableProperty] private bool _showNoDataAnalyzedSegmentChart1;
    [ObservableProperty] private bool _showAdvanceSegmentChart2;
    [ObservableProperty] private bool _showRingBuildingSegmentChart2;
    [ObservableProperty] private bool _showMaintenanceSegmentChart2;
    [ObservableProperty] private bool _showNoDataAnalyzedSegmentChart2;

    /// <summary>
    /// Ring or chainage modes take effect only once an analysis is present; before that
    /// UpdateXAxisLabeler and the InitializeChart methods fall back to Time.
    /// </summary>
    [ObservableProperty] private XAxisDisplayMode _xAxis1DisplayMode = XAxisDisplayMode.Time;
    [ObservableProperty] private XAxisDisplayMode _xAxis2DisplayMode = XAxisDisplayMode.Time;

    /// <summary>
    /// Segment colours as text. The Color properties below parse them on every read and fall back
    /// to the same RGB values when the text is not a colour.
    /// </summary>
    [ObservableProperty] private string _advanceSegmentColorHex = "#EBEBEB";
    [ObservableProperty] private string _ringBuildingSegmentColorHex = "#CFCFCF";
    [ObservableProperty] private string _maintenanceSegmentColorHex = "#A1B5BF";
    [ObservableProperty] private string _standstillSegmentColorHex = "#FFFFFF";
    [ObservableProperty] private string _noDataSegmentColorHex = "#FFA3A3";

    [ObservableProperty] private double _chart1Height;
    [ObservableProperty] private double _chart2Height;

    /// <summary>
    /// True for an instance shown inside the separate graphs window; CanOpenGraphsInNewWindow is
    /// then false, so that window cannot open another one.
    /// </summary>
    [ObservableProperty] private bool _isProductionGraphsWindow;
    [ObservableProperty] private bool _isHoverPopup1Open;
    [ObservableProperty] private bool _isHoverPopup2Open;
    [ObservableProperty] private string? _hoverText1;
    [ObservableProperty] private string? _hoverText2;
    /// <summary>
    /// Created once in SetHoverX and reused, so Contains and Remove find the same instance on every
    /// pointer move.
    /// </summary>
    private RectangularSection? _hoverSection1;
    private RectangularSection? _hoverSection2;
    /// <summary>
    /// Guards against a nested sync that starts while the target axis limits are being written.
    /// </summary>
    private bool _isSyncingZoom;
    /// <summary>
    /// Both the window and its view model are null whenever no graphs window is open;
    /// OnGraphsWindowClosed resets them.
    /// </summary>
    private ProductionGraphsWindow? _graphsWindow;
    private ProductionGraphsWindowViewModel? _graphsWindowVm;

    public Func<Task>? RequestInitialChartSizing;

    /// <summary>
    /// Series i of a chart belongs to tag i, legend entry i and Y axis i; ApplyChartValues and
    /// ScalesYAt both rely on this order.
    /// </summary>
    [ObservableProperty] private ObservableCollection<ISeries> advanceSpeedThrustForceSeries = new();
    [ObservableProperty] private ObservableCollection<ISeries> penetrationRotationTorqueSeries = new();

    [ObservableProperty] private ObservableCollection<SeriesViewModel> advanceSpeedThrustForceLegend = new();
    [ObservableProperty] private ObservableCollection<SeriesViewModel> penetrationRotationTorqueLegend = new();

    /// <summary>
    /// Each read parses the hex text again; each brush property also returns a new brush on each
    /// read.
    /// </summary>
    public Color AdvanceSegmentColor =>
        ParseColor(AdvanceSegmentColorHex, Color.FromRgb(235, 235, 235));

    public SolidColorBrush AdvanceSegmentBrush => new(AdvanceSegmentColor);

    public Color RingBuildingSegmentColor =>
        ParseColor(RingBuildingSegmentColorHex, Color.FromRgb(207, 207, 207));

    public SolidColorBrush RingBuildingSegmentBrush => new(RingBuildingSegmentColor);

    public Color MaintenanceSegmentColor =>
        ParseColor(MaintenanceSegmentColorHex, Color.FromRgb(161, 181, 191));

    public SolidColorBrush MaintenanceSegmentBrush => new(MaintenanceSegmentColor);

    public Color StandstillSegmentColor =>
        ParseColor(StandstillSegmentColorHex, Color.FromRgb(255, 255, 255));

    public SolidColorBrush StandstillSegmentBrush => new(StandstillSegmentColor);

    public Color NoDataSegmentColor =>
        ParseColor(NoDataSegmentColorHex, Color.FromRgb(255, 163, 163));

    public SolidColorBrush NoDataSegmentBrush => new(NoDataSegmentColor);

    /// <summary>
    /// True only while a window object exists and is visible. It is computed, so changes are
    /// announced by hand in OpenGraphsInNewWindow and OnGraphsWindowClosed.
    /// </summary>
    public bool IsGraphsWindowOpen => _graphsWindow is { IsVisible: true };

    /// <summary>
    /// An open window keeps this true even during loading, so the command can still bring that
    /// window to the front.
    /// </summary>
    public bool CanOpenGraphsWindow =>
        IsGraphsWindowOpen || (!IsPageLoading && !IsChart1Loading && !IsChart2Loading);
    
    public bool CanExportCsv => !IsChart1Loading && !IsChart2Loading && !IsPageLoading;

    /// <summary>
    /// Depends only on the analysis. CanExportCsv does not check the analysis, and an export
    /// without one passes null for it.
    /// </summary>
    public string ExportCsvTooltip => _currentAnalysis == null
        ? "Timeline analysis not loaded"
        : "Export graphs to a CSV file";

    /// <summary>
    /// Each collection holds the segment shading (ZIndex -1, behind the lines) and, while the
    /// pointer hovers, the hover band (ZIndex 999).
    /// </summary>
    public ObservableCollection<RectangularSection> SectionsChart1 { get; } = new();
    public ObservableCollection<RectangularSection> SectionsChart2 { get; } = new();

    /// <summary>
    /// These arrays are replaced whole on every series initialisation and then announced with
    /// OnPropertyChanged, so the view binds to the new axes.
    /// </summary>
    public Axis[] XAxesChart1 { get; set; } = null!;
    public Axis[] XAxesChart2 { get; set; } = null!;

    public Axis[] YAxes1 { get; set; } = null!;
    public Axis[] YAxes2 { get; set; } = null!;
    public Axis[] YAxes3 { get; set; } = null!;

    /// <summary>
    /// The parameter order is the one ProductionGraphsWindowViewModel passes on; the logger is
    /// optional because that window view model does not pass one.
    /// </summary>
    public ProductionViewModel(
        IConfigurationService configurationService,
        IDashboardService dashboardService,
        ITagService tagService,
        IFileDialogService fileDialogService,
        ICsvExportService csvExportService,
        IProjectMachineContext projectMachineContext,
        INumberFormatService numberFormatService,
        ILogger<ProductionViewModel>? logger = null)
    {
        _configurationService = configurationService;
        _dashboardService = dashboardService;
        _tagService = tagService;
        _fileDialogService = fileDialogService;
        _csvExportService = csvExportService;
        _projectMachineContext = projectMachineContext;
        _numberFormatService = numberFormatService;
        // With the no-op logger, logging calls need no null checks when no logger is passed.
        _logger = logger ?? NullLogger<ProductionViewModel>.Instance;

        // The axes are built before UpdateXAxisLabeler, which reads XAxesChart1[0] and
        // XAxesChart2[0]; with no analysis yet it sets time labels.
        XAxesChart1 = new[] { CreateXAxis() };
        XAxesChart2 = new[] { CreateXAxis() };
        YAxes1 = new[] { CreateYAxis(string.Empty, 0) };
        YAxes2 = new[] { CreateYAxis(string.Empty, 0) };
        UpdateXAxisLabeler();
    }

    /// <summary>
    /// Creates tooltip formatter
    /// </summary>
    private static Func<ChartPoint<CustomDataPoint, CircleGeometry, LabelGeometry>, string> CreateTooltipFormatter()
    {
        // Ring and tunnelmeter are left out at 0, the value ToCustomDataPoint stores when no
        // analysis exists. For example, a point at 12.03 14:05:00 with ring 0 and mode "Advance"
        // gives two lines: the time and "Mode: Advance".
        return (point) =>
        {
            var model = point.Model;
            if (model != null)
            {
                var tooltip = new System.Text.StringBuilder();

                // Add DateTime
                tooltip.Append($"{model.DateTime:dd.MM HH:mm:ss}");

                // Add ring number if available
                if (model.RingNumber > 0)
                {
                    tooltip.Append($"{Environment.NewLine}Ring: {model.RingNumber}");
                }

                // Add tunnelmeter if available
                if (model.Tunnelmeter > 0)
                {
                    tooltip.Append($"{Environment.NewLine}Tunnelmeter: {model.Tunnelmeter:F2}m");
                }

                // Add mode if available
                if (!string.IsNullOrEmpty(model.CurrentMode))
                {
                    tooltip.Append($"{Environment.NewLine}Mode: {model.CurrentMode}");
                }

                return tooltip.ToString();
            }
            // Without a model the interpolation of a null gives an empty tooltip.
            return $"{point.Model}";
        };
    }

    /// <summary>
    /// Public method to load data independently - for tab-specific calls
    /// </summary>
    public async Task LoadDataAsync(DateTime startDate, DateTime endDate, TimelineAnalysis? analysis = null, bool forceReload = false)
    {
        // Load charts data first
        await LoadChartDataAsync(startDate, endDate, forceReload);

        // Set analysis after series population
        if (analysis != null)
        {
            // The points loaded just above were built with the analysis that was current before
            // this call. The new analysis reaches the sections, the axis labeler and the hover
            // text.
            await SetTimelineAnalysisAsync(analysis);
            // Refresh Open button state now that timeline analysis is available
            OpenGraphsInNewWindowCommand.NotifyCanExecuteChanged();
        }
    }

    public async Task LoadChartDataAsync(DateTime startDate, DateTime endDate, bool forceReload = false)
    {
        // A call made while either chart is loading is dropped, not queued. The return comes
        // before the try, so the finally block does not reset the flags of the load in progress.
        if (IsChart1Loading || IsChart2Loading)
        {
            return;
        }

        try
        {
            // Both flags are set before the first await, so a second call started during this load
            // returns at the check above.
            IsChart1Loading = true;
            IsChart2Loading = true;
            LoadingMessage = "Loading charts...";

            await EnsureChartConfigurationLoadedAsync();

            // The InitializeChart methods add to these collections, so they are cleared first;
            // without this, series and legend entries would pile up with each load.
            AdvanceSpeedThrustForceSeries.Clear();
            AdvanceSpeedThrustForceLegend.Clear();
            PenetrationRotationTorqueSeries.Clear();
            PenetrationRotationTorqueLegend.Clear();

            // These calls replace XAxesChart1 and XAxesChart2 with new axes, so the limits below
            // must be set after them to land on the axes the view shows.
            InitializeChart1Series();
            InitializeChart2Series();

            // Axis limits are in DateTime ticks, set on the X axes just built.
            XAxesChart1[0].MinLimit = startDate.Ticks;
            XAxesChart1[0].MaxLimit = endDate.Ticks;
            XAxesChart2[0].MinLimit = startDate.Ticks;
            XAxesChart2[0].MaxLimit = endDate.Ticks;

            // The same tag lists, in the same order, that the InitializeChart methods used, so
            // data list i matches series i.
            var chart1TagIds = GetConfiguredTagIds(_chartsConfiguration.Chart1);
            var chart2TagIds = GetConfiguredTagIds(_chartsConfiguration.Chart2);

            // Both tasks start before either is awaited, so the requests of the two charts run at
            // the same time.
            var chart1Task = LoadSingleChartDataAsync(
                chart1TagIds,
                startDate,
                endDate,
                SelectedGraphAggregationModeChart1,
                GraphAggregationTimeChart1,
                TargetDataPointsChart1
            );

            var chart2Task = LoadSingleChartDataAsync(
                chart2TagIds,
                startDate,
                endDate,
                SelectedGraphAggregationModeChart2,
                GraphAggregationTimeChart2,
                TargetDataPointsChart2
            );

            var chart1Data = await chart1Task;
            var chart2Data = await chart2Task;

            // Values are applied only after both charts' data have arrived; until then both charts
            // show empty series.
            ApplyChartValues(AdvanceSpeedThrustForceSeries, chart1Data);
            ApplyChartValues(PenetrationRotationTorqueSeries, chart2Data);
        }
        finally
        {
            // Runs on failure too, so the flags are cleared and IsPageLoaded becomes true whether
            // or not data arrived.
            IsPageLoaded = true;
            IsChart1Loading = false;
            IsChart2Loading = false;
            // The command's CanExecute reads the loading flags, and the command is not told of
            // their changes by itself.
            OpenGraphsInNewWindowCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// Loads chart 1 only. It checks only its own flag, so it can run together with
    /// LoadChart2DataAsync, as ReloadDataForZoomLevelAsync does. Unlike LoadChartDataAsync, it
    /// leaves IsPageLoaded, LoadingMessage and the Open command alone.
    /// </summary>
    public async Task LoadChart1DataAsync(DateTime startDate, DateTime endDate)
    {
        if (IsChart1Loading)
        {
            return;
        }

        try
        {
            IsChart1Loading = true;

            await EnsureChartConfigurationLoadedAsync();

            AdvanceSpeedThrustForceSeries.Clear();
            AdvanceSpeedThrustForceLegend.Clear();
            
            InitializeChart1Series();

            XAxesChart1[0].MinLimit = startDate.Ticks;
            XAxesChart1[0].MaxLimit = endDate.Ticks;

            var chart1TagIds = GetConfiguredTagIds(_chartsConfiguration.Chart1);

            var chart1Data = await LoadSingleChartDataAsync(
                chart1TagIds,
                startDate,
                endDate,
                SelectedGraphAggregationModeChart1,
                GraphAggregationTimeChart1,
                TargetDataPointsChart1
            );

            ApplyChartValues(AdvanceSpeedThrustForceSeries, chart1Data);
        }
        finally
        {
            IsChart1Loading = false;
        }
    }

    /// <summary>
    /// Loads chart 2 only. It checks only IsChart2Loading and, like LoadChart1DataAsync, leaves
    /// page state and the Open command alone.
    /// </summary>
    public async Task LoadChart2DataAsync(DateTime startDate, DateTime endDate)
    {
        if (IsChart2Loading)
        {
            return;
        }

        try
        {
            IsChart2Loading = true;

            await EnsureChartConfigurationLoadedAsync();

            PenetrationRotationTorqueSeries.Clear();
            PenetrationRotationTorqueLegend.Clear();

            InitializeChart2Series();

            XAxesChart2[0].MinLimit = startDate.Ticks;
            XAxesChart2[0].MaxLimit = endDate.Ticks;

            var chart2TagIds = GetConfiguredTagIds(_chartsConfiguration.Chart2);

            var chart2Data = await LoadSingleChartDataAsync(
                chart2TagIds,
                startDate,
                endDate,
                SelectedGraphAggregationModeChart2,
                GraphAggregationTimeChart2,
                TargetDataPointsChart2
            );

            ApplyChartValues(PenetrationRotationTorqueSeries, chart2Data);
        }
        finally
        {
            IsChart2Loading = false;
        }
    }

    /// <summary>
    /// Errors are logged and not rethrown, so a caller such as LoadDataAsync still goes on to
    /// refresh the Open command.
    /// </summary>
    public async Task SetTimelineAnalysisAsync(TimelineAnalysis analysis)
    {
        try
        {
            _currentAnalysis = analysis;
            // Makes CanOpenGraphsInNewWindow able to pass; LoadDataAsync then calls
            // NotifyCanExecuteChanged.
            _isTimelineAnalysisReady = true;

            _logger.LogInformation("Timeline analysis received, updating analysis-dependent features");

            // Update x-axis labeler to show analysis-based ring numbers if needed
            if (XAxis1DisplayMode != XAxisDisplayMode.Time || 
                XAxis2DisplayMode != XAxisDisplayMode.Time)
            {
                // In Time mode the labels are the same with or without an analysis, so the labeler
                // is rebuilt only when a chart uses another mode.
                UpdateXAxisLabeler();
            }

            // The section collections are observed by the UI, so they are rebuilt on the UI
            // thread.
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                CreateTimelineSections(analysis);
            });

            // Sync the graphs window with the now-loaded analysis
            SyncGraphsWindowViewState();

            _logger.LogInformation("Timeline analysis applied successfully");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error setting timeline analysis");
        }
    }

    /// <summary>
    /// Updates the current zoom level and refreshes the reload command state
    /// </summary>
    public void UpdateZoomLevel(DateTime zoomStart, DateTime zoomEnd)
    {
        CurrentZoomStart = zoomStart;
        CurrentZoomEnd = zoomEnd;

        // The reload command's CanExecute compares these two values, so it must be asked again
        // after each change.
        ReloadDataForZoomLevelCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Clamps the source axis to the stored date range, copies its limits to the target and records
    /// them as the zoom. For example, with a range of 08:00 to 16:00 and a source zoom of 07:30 to
    /// 09:00, the source minimum becomes 08:00 and both charts show 08:00 to 09:00.
    /// </summary>
    public void SyncZoomBetweenCharts(ICartesianAxis source, ICartesianAxis target)
    {
        if (_isSyncingZoom)
        {
            return;
        }

        // An axis without both limits has nothing to copy.
        if (!source.MinLimit.HasValue || !source.MaxLimit.HasValue)
        {
            return;
        }

        if (source.MinLimit < _currentStartDate.Ticks)
        {
            source.MinLimit = _currentStartDate.Ticks;
        }

        if (source.MaxLimit > _currentEndDate.Ticks)
        {
            source.MaxLimit = _currentEndDate.Ticks;
        }

        var minTicks = source.MinLimit.Value;
        var maxTicks = source.MaxLimit.Value;

        // Equal limits need no write, so no extra change notifications are raised.
        if (target.MinLimit == minTicks && target.MaxLimit == maxTicks)
        {
            return;
        }

        try
        {
            // The flag is cleared in finally, so an exception while writing limits cannot leave
            // later syncs blocked.
            _isSyncingZoom = true;
            target.MinLimit = minTicks;
            target.MaxLimit = maxTicks;

            // Axis limits are double tick counts; they are cast back to long to rebuild the
            // DateTime values.
            CurrentZoomStart = new DateTime((long)minTicks);
            CurrentZoomEnd = new DateTime((long)maxTicks);
            ReloadDataForZoomLevelCommand.NotifyCanExecuteChanged();
        }
        finally
        {
            _isSyncingZoom = false;
        }
    }

    public async Task ExportGraphsAsync(TopLevel topLevel)
    {
        // An empty or blank path, as from a cancelled dialog, ends the export without writing
        // anything.
        var filePath = await _fileDialogService.PickSavePathAsync(topLevel, $"ChartExport_PRODUCTION_{DateTime.Now:yyyyMMdd_HHmm}.csv");
        if (string.IsNullOrWhiteSpace(filePath)) return;

        // The exported range is chart 1's current zoom; either limit can be null when the axis has
        // none set.
        var minTicks = XAxesChart1.FirstOrDefault()?.MinLimit;
        var maxTicks = XAxesChart1.FirstOrDefault()?.MaxLimit;

        await _csvExportService.ExportProductionGraphsAsync(
            AdvanceSpeedThrustForceSeries,
            PenetrationRotationTorqueSeries,
            null,
            null,
            minTicks,
            maxTicks,
            _currentAnalysis,
            filePath);
    }

    /// <summary>
    /// Draws a thin dark band at the hover time on both charts. Its width is pixelWidth pixels
    /// converted to ticks. For example, with 2 pixels at 5,000,000 ticks per pixel (0.5 s),
    /// halfTicks is 5,000,000 and the band spans ±0.5 s. It is never narrower than ±1 tick.
    /// </summary>
    public void SetHoverX(DateTime? hoverTime, double ticksPerPixel, double pixelWidth = 2)
    {
        _hoverSection1 ??= new RectangularSection
        {
            ZIndex = 999,
            Fill = new SolidColorPaint(SKColors.Black.WithAlpha(80))
        };
        _hoverSection2 ??= new RectangularSection
        {
            ZIndex = 999,
            Fill = new SolidColorPaint(SKColors.Black.WithAlpha(80))
        };

        // A null time removes the bands from both charts.
        if (hoverTime == null)
        {
            if (_hoverSection1 != null) SectionsChart1.Remove(_hoverSection1);
            if (_hoverSection2 != null) SectionsChart2.Remove(_hoverSection2);
            return;
        }

        var center = hoverTime.Value.Ticks;
        var halfTicks = (long)Math.Max(1, (pixelWidth * ticksPerPixel) / 2.0);

        _hoverSection1!.Xi = center - halfTicks;
        _hoverSection1.Xj = center + halfTicks;

        _hoverSection2!.Xi = center - halfTicks;
        _hoverSection2.Xj = center + halfTicks;

        // The same section object is moved by changing Xi and Xj, so it is added only when
        // missing. This is also needed after CreateTimelineSections clears the collections.
        if (!SectionsChart1.Contains(_hoverSection1)) SectionsChart1.Add(_hoverSection1);
        if (!SectionsChart2.Contains(_hoverSection2)) SectionsChart2.Add(_hoverSection2);
    }

    /// <summary>
    /// Parses a colour such as "#EBEBEB"; text that is not a colour gives the fallback.
    /// </summary>
    private static Color ParseColor(string? hex, Color fallback)
    {
        return Color.TryParse(hex, out var color) ? color : fallback;
    }

    /// <summary>
    /// Moves the dates shown by both charts to a new range; the zoom starts at the whole range.
    /// </summary>
    public void SetDateRange(DateTime startDate, DateTime endDate)
    {
        // The stored range becomes the clamp bounds used by SyncZoomBetweenCharts.
        _currentStartDate = startDate;
        _currentEndDate = endDate;
        UpdateZoomLevel(startDate, endDate);
    }

    /// <summary>
    /// Gives an open graphs window this view model's data, settings and zoom again (after a load).
    /// </summary>
    public void SyncGraphsWindowData()
    {
        if (_graphsWindowVm == null)
            return;

        // Copies this view model's data, settings and zoom into the window's view model; it does
        // nothing when no window is open.
        _graphsWindowVm.CopyStateFrom(this, copyData: true);
    }

    /// <summary>
    /// Fetches the charts' tag configuration and the tags' names and units once per selected
    /// machine. A configuration the backend cannot give counts as empty and is asked for again on
    /// the next load.
    /// </summary>
    private async Task EnsureChartConfigurationLoadedAsync()
    {
        // The cache is keyed by machine, so switching machines loads that machine's configuration
        // and tags.
        var machineCode = _projectMachineContext.SelectedMachineCode;
        if (_chartConfigurationLoaded && _chartConfigurationMachineCode == machineCode)
            return;

        var configuration = await _dashboardService.GetProductionDashboardChartsConfigurationAsync();
        // A missing configuration becomes an empty one, so Chart1 and Chart2 can be read safely.
        // The loaded flag stays false, so the next load asks again.
        _chartsConfiguration = configuration ?? new ProductionDashboardChartsConfiguration();
        _chartConfigurationLoaded = configuration != null;
        _chartConfigurationMachineCode = machineCode;

        // Tags of both charts are fetched in one call, each id once; with no ids, the tag service
        // is not called.
        var tagIds = GetConfiguredTagIds(_chartsConfiguration.Chart1)
            .Concat(GetConfiguredTagIds(_chartsConfiguration.Chart2))
            .Distinct()
            .ToList();
        var tags = tagIds.Count == 0
            ? Enumerable.Empty<PlcDataTag>()
            : await _tagService.GetPlcDataTagsByIdsAsync(tagIds);
        // GroupBy keeps the first tag for each TagID, so duplicate ids from the service do not
        // make ToDictionary throw.
        _chartTags = tags.GroupBy(tag => tag.TagID).ToDictionary(group => group.Key, group => group.First());
    }

    /// <summary>
    /// The tag ids of one chart in legend order, each once.
    /// </summary>
    private static List<int> GetConfiguredTagIds(ProductionChartConfiguration? chartConfiguration)
    {
        // A null chart configuration or a null tag list gives an empty list, which yields a chart
        // without series.
        return chartConfiguration?.TagIds?.Distinct().ToList() ?? new List<int>();
    }

    /// <summary>
    /// A new X axis is built for each load, with time labels until an analysis exists. The property
    /// notifications make the view pick up the new axis arrays.
    /// </summary>
    private void InitializeChart1Series()
    {
        XAxesChart1 = new[] { CreateXAxis() };
        SetXAxisLabel(_currentAnalysis == null ? XAxisDisplayMode.Time : XAxis1DisplayMode, XAxesChart1[0]);
        OnPropertyChanged(nameof(XAxesChart1));
        YAxes1 = InitializeChartSeries(
            GetConfiguredTagIds(_chartsConfiguration.Chart1),
            AdvanceSpeedThrustForceSeries,
            AdvanceSpeedThrustForceLegend);
        OnPropertyChanged(nameof(YAxes1));
    }

    private void InitializeChart2Series()
    {
        XAxesChart2 = new[] { CreateXAxis() };
        SetXAxisLabel(_currentAnalysis == null ? XAxisDisplayMode.Time : XAxis2DisplayMode, XAxesChart2[0]);
        OnPropertyChanged(nameof(XAxesChart2));
        YAxes2 = InitializeChartSeries(
            GetConfiguredTagIds(_chartsConfiguration.Chart2),
            PenetrationRotationTorqueSeries,
            PenetrationRotationTorqueLegend);
        OnPropertyChanged(nameof(YAxes2));
    }

    /// <summary>
    /// Adds one empty line series and legend entry per tag and returns the chart's Y axes: each
    /// tag gets its own axis in its colour, named by its unit, the first on the left and the others
    /// on the right. A chart without tags keeps one plain axis.
    /// </summary>
    private Axis[] InitializeChartSeries(
        IReadOnlyList<int> tagIds,
        ObservableCollection<ISeries> series,
        ObservableCollection<SeriesViewModel> legend)
    {
        var axes = new List<Axis>();
        for (var i = 0; i < tagIds.Count; i++)
        {
            // Colours repeat after six tags: the seventh tag (i = 6) gets the first colour again.
            var color = SeriesColors[i % SeriesColors.Length];
            // A tag missing from the metadata leaves tag null, so the series is named "Tag <id>"
            // and has no unit.
            _chartTags.TryGetValue(tagIds[i], out var tag);
            // Name order: TagDesc when it is not blank, else TagName, else "Tag <id>". A unit is
            // added in brackets only when it is not empty.
            var name = string.IsNullOrWhiteSpace(tag?.TagDesc) ? tag?.TagName ?? $"Tag {tagIds[i]}" : tag.TagDesc;
            var unit = tag?.TagUnit ?? string.Empty;

            // Plain lines with no markers, no fill, straight segments and no animation. ScalesYAt
            // ties series i to Y axis i, and null splitting breaks the line at null values.
            var lineSeries = new LineSeries<CustomDataPoint>
            {
                Name = string.IsNullOrEmpty(unit) ? name : $"{name} ({unit})",
                Values = new List<CustomDataPoint>(),
                Stroke = new SolidColorPaint(color, 1.5f),
                Fill = null,
                GeometrySize = 0,
                GeometryFill = null,
                GeometryStroke = null,
                LineSmoothness = 0,
                ScalesYAt = i,
                EnableNullSplitting = true,
                AnimationsSpeed = TimeSpan.Zero,
                XToolTipLabelFormatter = CreateTooltipFormatter()
            };

            series.Add(lineSeries);
            // The legend brush carries the same ARGB values as the series stroke, converted to an
            // Avalonia colour.
            legend.Add(new SeriesViewModel(lineSeries, new SolidColorBrush(Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue))));
            axes.Add(CreateYAxis(unit, i, color));
        }

        // A chart without tags still gets one uncoloured axis on the left, so it keeps a Y scale.
        if (axes.Count == 0)
            axes.Add(CreateYAxis(string.Empty, 0));

        return axes.ToArray();
    }

    private static Axis CreateXAxis()
    {
        // MinStep is one second in ticks, so the axis labels never step by less than a second.
        return new Axis
        {
            TextSize = 12,
            NameTextSize = 12,
            LabelsPaint = new SolidColorPaint(SKColors.Black),
            NamePaint = new SolidColorPaint(SKColors.Black),
            SeparatorsPaint = new SolidColorPaint(SKColors.LightGray, 1),
            MinStep = TimeSpan.FromSeconds(1).Ticks,
            AnimationsSpeed = TimeSpan.Zero
        };
    }

    /// <summary>
    /// Index 0 is drawn at the start (left) and every other index at the end (right), matching the
    /// ScalesYAt index of its series.
    /// </summary>
    private static Axis CreateYAxis(string name, int index, SKColor? color = null)
    {
        var paintColor = color ?? SKColors.Black;
        return new Axis
        {
            Name = name,
            TextSize = 12,
            NameTextSize = 12,
            LabelsPaint = new SolidColorPaint(paintColor),
            NamePaint = new SolidColorPaint(paintColor),
            // Only the first axis draws grid lines, so the lines of several scales do not mix.
            SeparatorsPaint = index == 0 ? new SolidColorPaint(SKColors.LightGray, 1) : null,
            Position = index == 0 ? AxisPosition.Start : AxisPosition.End,
            AnimationsSpeed = TimeSpan.Zero
        };
    }

    /// <summary>
    /// Loads the history of each tag over the range, in the order of tagIds. Auto asks the backend
    /// for about targetDataPoints points over the range; Time averages into buckets of
    /// aggregationTimeSeconds. Each point carries the ring, chainage and mode of the current
    /// analysis at its time, when an analysis is there.
    /// </summary>
    private async Task<List<List<CustomDataPoint>>> LoadSingleChartDataAsync(
        IReadOnlyList<int> tagIds,
        DateTime startDate,
        DateTime endDate,
        GraphAggregationMode aggregationMode,
        int aggregationTimeSeconds,
        int targetDataPoints)
    {
        // Select only describes the requests; Task.WhenAll enumerates them and starts them all, so
        // every tag is fetched in parallel. The results come back in tagIds order.
        var requests = tagIds.Select(tagId => aggregationMode == GraphAggregationMode.Time
            ? _dashboardService.GetTagHistoryForRangeAsync(
                tagId, startDate, endDate, TimeSpan.FromSeconds(aggregationTimeSeconds), AggregationMethod.Average)
            : _dashboardService.GetTagHistoryWithCustomTargetAsync(
                tagId, startDate, endDate, null, targetDataPoints));

        var results = await Task.WhenAll(requests);
        // The analysis is read once, so all points of this load use the same one even if a new
        // analysis arrives while they are being mapped.
        var analysis = _currentAnalysis;

        // Each tag's points are sorted by time, so the lines are drawn left to right whatever
        // order the service returns.
        return results
            .Select(points => points
                .Select(point => ToCustomDataPoint(point, analysis))
                .OrderBy(point => point.DateTime)
                .ToList())
            .ToList();
    }

    private static CustomDataPoint ToCustomDataPoint(ChartDataPoint point, TimelineAnalysis? analysis)
    {
        // The timestamp is converted to local time, the same time base as the axis limits and the
        // segment bounds compared with it.
        var time = point.Timestamp.LocalDateTime;
        if (analysis == null)
            return new CustomDataPoint(time, point.Value, 0, 0, string.Empty);

        // Missing ring or chainage values are stored as 0, which the tooltip formatter then leaves
        // out.
        var (ring, chainage) = analysis.GetRingAndChainageAtTime(time);
        // The segment start is inclusive and its end exclusive. For example, a segment from 10:00
        // to 10:05 gives its mode to 10:04:59 but not to 10:05:00.
        var mode = analysis.Segments.FirstOrDefault(s => s.Start <= time && time < s.End)?.Mode ?? string.Empty;
        return new CustomDataPoint(time, point.Value, ring ?? 0, chainage ?? 0, mode);
    }

    /// <summary>
    /// Puts each tag's points into the series of the same position.
    /// </summary>
    private static void ApplyChartValues(ObservableCollection<ISeries> series, List<List<CustomDataPoint>> data)
    {
        // Pairs data with series by index up to the shorter of the two; series without data keep
        // their empty lists, and series of other kinds are left alone.
        for (var i = 0; i < series.Count && i < data.Count; i++)
        {
            switch (series[i])
            {
                case StepLineSeries<CustomDataPoint> step:
                    step.Values = data[i];
                    break;
                case LineSeries<CustomDataPoint> line:
                    line.Values = data[i];
                    break;
            }
        }
    }

    /// <summary>
    /// Sets the labeler of both X axes for their display mode. Ring and chainage labels need an
    /// analysis, so until one is there the axes show time.
    /// </summary>
    private void UpdateXAxisLabeler()
    {
        SetXAxisLabel(_currentAnalysis == null ? XAxisDisplayMode.Time : XAxis1DisplayMode, XAxesChart1[0]);
        SetXAxisLabel(_currentAnalysis == null ? XAxisDisplayMode.Time : XAxis2DisplayMode, XAxesChart2[0]);
    }

    /// <summary>
    /// Shades each chart with the analysis segments whose toggle is on for that chart, in the
    /// segment colours. Without an analysis both charts are left unshaded.
    /// </summary>
    private void CreateTimelineSections(TimelineAnalysis? analysis)
    {
        // Clearing also removes the hover bands; SetHoverX adds them back on the next pointer
        // move.
        SectionsChart1.Clear();
        SectionsChart2.Clear();
        if (analysis == null)
            return;

        // Segments whose end is not after their start are skipped, and the rest are added in time
        // order.
        foreach (var segment in analysis.Segments.Where(s => s.End > s.Start).OrderBy(s => s.Start))
        {
            // Every segment type other than the three named ones uses the no-data toggles and the
            // no-data colour.
            var (showChart1, showChart2, color) = segment.Type switch
            {
                SegmentType.Advance => (ShowAdvanceSegmentChart1, ShowAdvanceSegmentChart2, AdvanceSegmentColor),
                SegmentType.RingBuilding => (ShowRingBuildingSegmentChart1, ShowRingBuildingSegmentChart2, RingBuildingSegmentColor),
                SegmentType.Maintenance => (ShowMaintenanceSegmentChart1, ShowMaintenanceSegmentChart2, MaintenanceSegmentColor),
                _ => (ShowNoDataAnalyzedSegmentChart1, ShowNoDataAnalyzedSegmentChart2, NoDataSegmentColor)
            };

            // Each chart gets its own section object for the segment.
            if (showChart1) SectionsChart1.Add(CreateSection(segment, color));
            if (showChart2) SectionsChart2.Add(CreateSection(segment, color));
        }
    }

    private static RectangularSection CreateSection(TimelineSegment segment, Color color)
    {
        // ZIndex -1 draws the shading behind the series, unlike the hover band at 999.
        return new RectangularSection
        {
            Xi = segment.Start.Ticks,
            Xj = segment.End.Ticks,
            ZIndex = -1,
            Fill = new SolidColorPaint(new SKColor(color.R, color.G, color.B, color.A))
        };
    }

    private bool CanReloadDataForZoomLevel() =>
        !IsChart1Loading && !IsChart2Loading && CurrentZoomEnd > CurrentZoomStart;

    /// <summary>
    /// Loads both charts again for the zoomed range only, with the current aggregation settings, so
    /// a narrow zoom gets its full detail.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanReloadDataForZoomLevel))]
    private async Task ReloadDataForZoomLevelAsync()
    {
        // The zoom is read before the loads start, so both charts load the same range even if the
        // zoom moves meanwhile.
        var zoomStart = CurrentZoomStart;
        var zoomEnd = CurrentZoomEnd;

        await Task.WhenAll(LoadChart1DataAsync(zoomStart, zoomEnd), LoadChart2DataAsync(zoomStart, zoomEnd));
        // Sections are rebuilt from the current analysis and toggles after the reload.
        CreateTimelineSections(_currentAnalysis);
        // An open graphs window receives the reloaded data; without an open window this does
        // nothing.
        SyncGraphsWindowData();
    }

    /// <summary>
    /// False inside the graphs window itself, before any analysis has arrived, and while loading
    /// unless a window is already open.
    /// </summary>
    private bool CanOpenGraphsInNewWindow() =>
        !IsProductionGraphsWindow && _isTimelineAnalysisReady && CanOpenGraphsWindow;

    /// <summary>
    /// Shows both charts in a window of their own, or brings that window to the front when it is
    /// already open.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanOpenGraphsInNewWindow))]
    private void OpenGraphsInNewWindow()
    {
        // A visible window is only brought to the front, so at most one graphs window exists per
        // view model.
        if (_graphsWindow is { IsVisible: true })
        {
            _graphsWindow.Activate();
            return;
        }

        _graphsWindowVm = CreateProductionGraphsWindowViewModel();
        _graphsWindow = new ProductionGraphsWindow { DataContext = _graphsWindowVm };
        // The Closed handler clears both references, so the next Open builds a new window and view
        // model.
        _graphsWindow.Closed += OnGraphsWindowClosed;
        _graphsWindow.Show();

        // IsGraphsWindowOpen and CanOpenGraphsWindow are computed from _graphsWindow, so their
        // change is raised by hand.
        OnPropertyChanged(nameof(IsGraphsWindowOpen));
        OnPropertyChanged(nameof(CanOpenGraphsWindow));
    }

    private void OnGraphsWindowClosed(object? sender, EventArgs e)
    {
        // Unsubscribing stops the closed window from keeping a handler that points back to this
        // view model.
        if (_graphsWindow != null)
            _graphsWindow.Closed -= OnGraphsWindowClosed;

        _graphsWindow = null;
        _graphsWindowVm = null;

        OnPropertyChanged(nameof(IsGraphsWindowOpen));
        OnPropertyChanged(nameof(CanOpenGraphsWindow));
        // CanOpenGraphsInNewWindow depends on the window state, so the button is asked again once
        // the window is gone.
        OpenGraphsInNewWindowCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Fills the hover texts of both charts for the time under the pointer and opens their popups;
    /// null closes them.
    /// </summary>
    public void UpdateHoverText(DateTime? hoverTime)
    {
        // A null time closes both popups but keeps their last texts.
        if (hoverTime == null)
        {
            IsHoverPopup1Open = false;
            IsHoverPopup2Open = false;
            return;
        }

        HoverText1 = BuildHoverText(AdvanceSpeedThrustForceSeries, hoverTime.Value);
        HoverText2 = BuildHoverText(PenetrationRotationTorqueSeries, hoverTime.Value);
        // A popup opens only for a chart that has series.
        IsHoverPopup1Open = AdvanceSpeedThrustForceSeries.Count > 0;
        IsHoverPopup2Open = PenetrationRotationTorqueSeries.Count > 0;
    }

    /// <summary>
    /// The hover text of one chart: the time, the ring and chainage of the analysis at that time,
    /// then each visible series with its value there ("_" where it has none). A step series shows
    /// its last step at or before the time, a line series its nearest point. Example:
    /// "12.03 14:05:00 / Ring: 120 / Chainage: 250.40 m / Advance speed (mm/min): 42.10".
    /// </summary>
    private string BuildHoverText(IEnumerable<ISeries> series, DateTime time)
    {
        // The service's number format is used for both the chainage and the series values.
        var numberFormat = _numberFormatService.GetNumberFormatInfo();
        var text = new StringBuilder();
        text.Append($"{time:dd.MM HH:mm:ss}");

        if (_currentAnalysis != null)
        {
            var (ring, chainage) = _currentAnalysis.GetRingAndChainageAtTime(time);
            if (ring.HasValue)
                text.Append($"{Environment.NewLine}Ring: {ring.Value}");
            if (chainage.HasValue)
                text.Append($"{Environment.NewLine}Chainage: {chainage.Value.ToString("F2", numberFormat)} m");
        }

        // Hidden series are left out of the text.
        foreach (var item in series.Where(s => s.IsVisible))
        {
            var point = item switch
            {
                StepLineSeries<CustomDataPoint> step => FindLastStep(step.Values ?? Enumerable.Empty<CustomDataPoint>(), time),
                LineSeries<CustomDataPoint> line => FindNearest(line.Values ?? Enumerable.Empty<CustomDataPoint>(), time),
                _ => null
            };

            // A series kind not handled above, or no point found, gives "_".
            var value = point?.Value is { } number ? number.ToString("F2", numberFormat) : "_";
            text.Append($"{Environment.NewLine}{item.Name}: {value}");
        }

        return text.ToString();
    }
}
