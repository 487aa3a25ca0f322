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
using LiveChartsCore.SkiaSharpView.Drawing.AxisPositioning;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using SkiaSharp;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel.Events;
using LiveChartsCore.SkiaSharpView.Avalonia;
using LiveChartsCore.SkiaSharpView.Painting.Effects;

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
    private ProductionDashboardChartsConfiguration _chartsConfiguration = null!;
    private bool _chartConfigurationLoaded;
    private DateTime _currentStartDate;
    private DateTime _currentEndDate;

    [ObservableProperty] private DateTime _currentZoomStart;
    [ObservableProperty] private DateTime _currentZoomEnd;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanExportCsv), nameof(CanOpenGraphsWindow))] private bool _isChart1Loading;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanExportCsv), nameof(CanOpenGraphsWindow))] private bool _isChart2Loading;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanExportCsv), nameof(CanOpenGraphsWindow))] private bool _isPageLoading;
    [ObservableProperty] private bool _isPageLoaded;
    [ObservableProperty] private bool _initialChartHeightApplied;
    [ObservableProperty] private string _loadingMessage = "Loading...";
    [ObservableProperty] private string _productionTitle = "Production Analysis";
    [ObservableProperty] private PercentageBarData _productionAnalysisData = new();
    private TimelineAnalysis? _currentAnalysis;
    private bool _isTimelineAnalysisReady;
    [ObservableProperty] private bool _isSetting1Open;
    [ObservableProperty] private bool _isSetting2Open;
    private CancellationTokenSource? _loadCancellationTokenSource;
    [ObservableProperty] private GraphAggregationMode _selectedGraphAggregationModeChart1 = GraphAggregationMode.Sample;
    [ObservableProperty] private GraphAggregationMode _selectedGraphAggregationModeChart2 = GraphAggregationMode.Sample;
    [ObservableProperty] private int _graphAggregationTimeChart1 = 20;
    [ObservableProperty] private int _graphAggregationTimeChart2 = 20;
    [ObservableProperty] private int _targetDataPointsChart1 = 1200;
    [ObservableProperty] private int _targetDataPointsChart2 = 1200;

    [ObservableProperty] private bool _showAdvanceSegmentChart1;
    [ObservableProperty] private bool _showRingBuildingSegmentChart1;
    [ObservableProperty] private bool _showMaintenanceSegmentChart1;
    [ObservableProperty] private bool _showNoDataAnalyzedSegmentChart1;
    [ObservableProperty] private bool _showAdvanceSegmentChart2;
    [ObservableProperty] private bool _showRingBuildingSegmentChart2;
    [ObservableProperty] private bool _showMaintenanceSegmentChart2;
    [ObservableProperty] private bool _showNoDataAnalyzedSegmentChart2;

    [ObservableProperty] private XAxisDisplayMode _xAxis1DisplayMode = XAxisDisplayMode.DateTime;
    [ObservableProperty] private XAxisDisplayMode _xAxis2DisplayMode = XAxisDisplayMode.DateTime;

    [ObservableProperty] private string _advanceSegmentColorHex = "#EBEBEB";
    [ObservableProperty] private string _ringBuildingSegmentColorHex = "#CFCFCF";
    [ObservableProperty] private string _maintenanceSegmentColorHex = "#A1B5BF";
    [ObservableProperty] private string _standstillSegmentColorHex = "#FFFFFF";
    [ObservableProperty] private string _noDataSegmentColorHex = "#FFA3A3";

    [ObservableProperty] private double _chart1Height;
    [ObservableProperty] private double _chart2Height;

    [ObservableProperty] private bool _isProductionGraphsWindow;
    [ObservableProperty] private bool _isHoverPopup1Open;
    [ObservableProperty] private bool _isHoverPopup2Open;
    [ObservableProperty] private string? _hoverText1;
    [ObservableProperty] private string? _hoverText2;
    private RectangularSection? _hoverSection1;
    private RectangularSection? _hoverSection2;
    private bool _isSyncingZoom;
    private ProductionGraphsWindow? _graphsWindow;
    private ProductionGraphsWindowViewModel? _graphsWindowVm;

    public Func<Task>? RequestInitialChartSizing;

    [ObservableProperty] private ObservableCollection<ISeries> advanceSpeedThrustForceSeries = new();
    [ObservableProperty] private ObservableCollection<ISeries> penetrationRotationTorqueSeries = new();

    [ObservableProperty] private ObservableCollection<SeriesViewModel> advanceSpeedThrustForceLegend = new();
    [ObservableProperty] private ObservableCollection<SeriesViewModel> penetrationRotationTorqueLegend = new();

    /// <summary>
    /// Each fallback is the same colour as the default hex value, so a hex string that can't be
    /// parsed looks the same as the default.
    /// </summary>
    public Color AdvanceSegmentColor =>
        ParseColor(AdvanceSegmentColorHex, Color.FromRgb(235, 235, 235));

    /// <summary>
    /// A new brush is made on every read. Nothing caches it.
    /// </summary>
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

    public bool IsGraphsWindowOpen => _graphsWindow is { IsVisible: true };

    /// <summary>
    /// Stays true while the window is visible, whatever the loading state is. Otherwise only when
    /// nothing is loading.
    /// </summary>
    public bool CanOpenGraphsWindow =>
        IsGraphsWindowOpen || (!IsPageLoading && !IsChart1Loading && !IsChart2Loading);
    
    public bool CanExportCsv => !IsChart1Loading && !IsChart2Loading && !IsPageLoading;

    public string ExportCsvTooltip => _currentAnalysis == null
        ? "Timeline analysis not loaded"
        : "Export graphs to a CSV file";

    public ObservableCollection<RectangularSection> SectionsChart1 { get; } = new();
    public ObservableCollection<RectangularSection> SectionsChart2 { get; } = new();

    public Axis[] XAxesChart1 { get; set; } = null!;
    public Axis[] XAxesChart2 { get; set; } = null!;

    public Axis[] YAxes1 { get; set; } = null!;
    public Axis[] YAxes2 { get; set; } = null!;
    public Axis[] YAxes3 { get; set; } = null!;

    /// <summary>
    /// Creates tooltip formatter
    /// </summary>
    private static Func<ChartPoint<CustomDataPoint, CircleGeometry, LabelGeometry>, string> CreateTooltipFormatter()
    {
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
                    // Ring and tunnelmeter only appear when they are above zero, so a real zero
                    // value is left out of the tooltip as well.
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
            // This fallback is only reached when there is no CustomDataPoint model, and it prints
            // that empty model.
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
            // The analysis is applied even when the chart load above returned early because a load
            // was already running.
            await SetTimelineAnalysisAsync(analysis);
            // Refresh Open button state now that timeline analysis is available
            OpenGraphsInNewWindowCommand.NotifyCanExecuteChanged();
        }
    }

    public async Task LoadChartDataAsync(DateTime startDate, DateTime endDate, bool forceReload = false)
    {
        // A request made while either chart is loading is dropped, not queued. The caller gets no
        // error and the old data stays on screen.
        if (IsChart1Loading || IsChart2Loading)
        {
            return;
        }

        try
        {
            IsChart1Loading = true;
            IsChart2Loading = true;
            LoadingMessage = "Loading charts...";

            // _chartsConfiguration is only valid after this call, and it is read by
            // GetConfiguredTagIds below.
            await EnsureChartConfigurationLoadedAsync();

            // Series and legends are cleared before InitializeChart*Series adds them again.
            // Without this, each reload would add a second set.
            AdvanceSpeedThrustForceSeries.Clear();
            AdvanceSpeedThrustForceLegend.Clear();
            PenetrationRotationTorqueSeries.Clear();
            PenetrationRotationTorqueLegend.Clear();

            // Axis limits are in DateTime ticks. XAxesChart1 and XAxesChart2 must already be
            // assigned with at least one axis, or indexing throws here.
            XAxesChart1[0].MinLimit = startDate.Ticks;
            XAxesChart1[0].MaxLimit = endDate.Ticks;
            XAxesChart2[0].MinLimit = startDate.Ticks;
            XAxesChart2[0].MaxLimit = endDate.Ticks;

            InitializeChart1Series();
            InitializeChart2Series();

            var chart1TagIds = GetConfiguredTagIds(_chartsConfiguration.Chart1);
            var chart2TagIds = GetConfiguredTagIds(_chartsConfiguration.Chart2);

            // Both requests start before either is awaited, so the two charts load at the same
            // time. Total time is the slower of the two, not their sum.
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

            ApplyChartValues(AdvanceSpeedThrustForceSeries, chart1Data);
            ApplyChartValues(PenetrationRotationTorqueSeries, chart2Data);
        }
        finally
        {
            // This runs even if a load throws. The loading flags are always reset and the page
            // counts as loaded. The exception itself still reaches the caller, because nothing
            // here catches it.
            IsPageLoaded = true;
            IsChart1Loading = false;
            IsChart2Loading = false;
            OpenGraphsInNewWindowCommand.NotifyCanExecuteChanged();
        }
    }

    public async Task LoadChart1DataAsync(DateTime startDate, DateTime endDate)
    {
        // This only checks chart 1's own flag. It also returns during a full load, because
        // LoadChartDataAsync sets both flags. Unlike the full load, it leaves IsPageLoaded and the
        // Open command's state as they are.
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

    public async Task SetTimelineAnalysisAsync(TimelineAnalysis analysis)
    {
        try
        {
            _currentAnalysis = analysis;
            _isTimelineAnalysisReady = true;

            _logger.LogInformation("Timeline analysis received, updating analysis-dependent features");

            // Update x-axis labeler to show analysis-based ring numbers if needed
            if (XAxis1DisplayMode != XAxisDisplayMode.DateTime || 
                XAxis2DisplayMode != XAxisDisplayMode.DateTime)
            {
                UpdateXAxisLabeler();
            }

            // CreateTimelineSections changes SectionsChart1 and SectionsChart2, which the charts
            // are bound to, so it runs on the UI thread.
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

        ReloadDataForZoomLevelCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Keeps the two charts' zoom the same. Setting the target's limits can raise the target
    /// chart's own zoom handler, which calls back here with source and target swapped;
    /// _isSyncingZoom makes that nested call return, so the charts don't bounce updates between
    /// them. The flag is cleared in finally, so a throwing setter can't leave syncing blocked.
    /// </summary>
    public void SyncZoomBetweenCharts(ICartesianAxis source, ICartesianAxis target)
    {
        if (_isSyncingZoom)
        {
            return;
        }

        if (!source.MinLimit.HasValue || !source.MaxLimit.HasValue)
        {
            return;
        }

        // The zoom can't go past the loaded range. The source axis itself is pulled back inside
        // [_currentStartDate, _currentEndDate] before its limits are copied.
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

        // Nothing to do when the target already shows this range. Returning here also avoids an
        // extra zoom and command refresh on each echoed event.
        if (target.MinLimit == minTicks && target.MaxLimit == maxTicks)
        {
            return;
        }

        try
        {
            _isSyncingZoom = true;
            target.MinLimit = minTicks;
            target.MaxLimit = maxTicks;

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
        var filePath = await _fileDialogService.PickSavePathAsync(topLevel, $"ChartExport_PRODUCTION_{DateTime.Now:yyyyMMdd_HHmm}.csv");
        // Null or blank means the save dialog was cancelled.
        if (string.IsNullOrWhiteSpace(filePath)) return;

        // The export range is chart 1's visible range. Chart 2 matches it because zoom is synced.
        // The limits are null when there is no axis or no limit is set.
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

    public void SetHoverX(DateTime? hoverTime, double ticksPerPixel, double pixelWidth = 2)
    {
        // Each chart gets its own section object, created once and then moved. ZIndex 999 draws it
        // above the phase shading, and alpha 80 of 255 keeps the data visible underneath.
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

        // A null hoverTime means the pointer has left the charts, so the marker is taken off both
        // charts.
        if (hoverTime == null)
        {
            if (_hoverSection1 != null) SectionsChart1.Remove(_hoverSection1);
            if (_hoverSection2 != null) SectionsChart2.Remove(_hoverSection2);
            return;
        }

        var center = hoverTime.Value.Ticks;
        // Half the marker width in ticks, never below 1, so the band never has zero width.
        // Example: pixelWidth 2 and ticksPerPixel 3,000,000 (0.3 s per pixel) give halfTicks
        // 3,000,000, so the band covers 0.6 s, which is 2 pixels.
        var halfTicks = (long)Math.Max(1, (pixelWidth * ticksPerPixel) / 2.0);

        _hoverSection1!.Xi = center - halfTicks;
        _hoverSection1.Xj = center + halfTicks;

        _hoverSection2!.Xi = center - halfTicks;
        _hoverSection2.Xj = center + halfTicks;

        // Contains stops the same marker from being added again on every mouse move.
        if (!SectionsChart1.Contains(_hoverSection1)) SectionsChart1.Add(_hoverSection1);
        if (!SectionsChart2.Contains(_hoverSection2)) SectionsChart2.Add(_hoverSection2);
    }
}
