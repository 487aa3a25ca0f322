using SellaTra.Presentation.Models.Api;
using SellaTra.Presentation.Models.Dashboard;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore.SkiaSharpView;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using System.Text.Json;
using System.Collections.ObjectModel;
using Avalonia.Controls;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Timeline;
using SellaTra.Presentation.Views.Dashboard;

namespace SellaTra.Presentation.ViewModels.Dashboard;

/// <summary>
/// Represents the ViewModel for a custom tab, managing graphs, data sources, and settings.
/// </summary>
public partial class CustomTabViewModel : ObservableObject {
    /// <summary>
    /// Gets or sets the selected graph.
    /// </summary>
    [ObservableProperty]
    private GraphViewModel? _selectedGraph;
    /// <summary>
    /// Gets the store selected graph tags command.
    /// </summary>
    public IAsyncRelayCommand StoreSelectedGraphTagsCommand { get; }

    /// <summary>
    /// Line colours handed to newly selected tags in turn; the first is a tag's default colour.
    /// </summary>
    public static IReadOnlyList<string> Palette { get; } = new[]
    {
        "#9F351C", "#1F77B4", "#2CA02C", "#FF7F0E", "#9467BD", "#17BECF", "#D62728", "#8C564B", "#E377C2", "#7F7F7F",
    };

    private readonly IDashboardService _dashboardService;
    private readonly ICustomTabService _customTabService;
    private readonly ITagService _tagService;
    private readonly ILanguageService _languageService;
    private readonly IFileDialogService _fileDialogService;
    private readonly ICsvExportService _csvExportService;
    private readonly ILogger<CustomTabViewModel> _logger;
    private readonly List<SelectablePlcDataTag> _allDataPoints = new();
    private readonly SemaphoreSlim _saveLock = new(1, 1);
    private Task? _dataPointsLoad;
    private CustomTabConfiguration? _configuration;
    private DateTime _rangeStart;
    private DateTime _rangeEnd;
    private int _nextColorIndex = 1;
    private bool _isShowingGraphTags;
    private CustomTabGraphsWindowViewModel? _graphsWindowViewModel;

    [ObservableProperty]
    private string _title = string.Empty;

    /// <summary>
    /// The dashboard's timeline analysis of the current range, shared by all graphs.
    /// </summary>
    [ObservableProperty]
    private TimelineAnalysis? _sharedAnalysis;

    [ObservableProperty]
    private string _searchText = string.Empty;

    /// <summary>
    /// True: a data point must match every word of the search (AND); false: any word (OR).
    /// </summary>
    [ObservableProperty]
    private bool _matchAllWords = true;

    /// <summary>
    /// Whether boolean data points are offered.
    /// </summary>
    [ObservableProperty]
    private bool _showBits;

    [ObservableProperty]
    private bool _isLoadingTags;

    public ObservableCollection<GraphViewModel> Graphs { get; } = new();

    /// <summary>
    /// The data points that pass the search and the bits filter.
    /// </summary>
    public ObservableCollection<SelectablePlcDataTag> FilteredDataPoints { get; } = new();

    public CustomTabViewModel(
        IDashboardService dashboardService,
        ICustomTabService customTabService,
        ITagService tagService,
        ILanguageService languageService,
        IFileDialogService fileDialogService,
        ICsvExportService csvExportService,
        ILogger<CustomTabViewModel> logger)
    {
        _dashboardService = dashboardService;
        _customTabService = customTabService;
        _tagService = tagService;
        _languageService = languageService;
        _fileDialogService = fileDialogService;
        _csvExportService = csvExportService;
        _logger = logger;
        StoreSelectedGraphTagsCommand = new AsyncRelayCommand(StoreSelectedGraphTagsAsync);
    }

    public void SetSharedAnalysis(TimelineAnalysis? analysis) => SharedAnalysis = analysis;

    partial void OnSharedAnalysisChanged(TimelineAnalysis? value)
    {
        foreach (var graph in Graphs)
        {
            graph.ApplySharedAnalysis(value);
        }

        if (value != null)
        {
            _graphsWindowViewModel?.ApplySharedAnalysis(value);
        }
    }

    /// <summary>
    /// The dashboard's range. Graphs already shown load it (a range they hold is not fetched
    /// again); the graphs window follows.
    /// </summary>
    public void ApplyDateRangeToCustomTab(DateTime start, DateTime end)
    {
        _rangeStart = start;
        _rangeEnd = end;
        foreach (var graph in Graphs)
        {
            graph.ApplySharedDateRange(start, end);
            _ = graph.LoadDataAsync(false);
        }

        _ = _graphsWindowViewModel?.ApplyDateRangeAsync(start, end);
    }

    /// <summary>
    /// Shows the tab: the graphs are built again only for another configuration object, then
    /// every graph loads the current range.
    /// </summary>
    public async Task InitializeAsync(CustomTabConfiguration configuration, bool forceReload)
    {
        Title = configuration.Title;
        await EnsureDataPointsLoadedAsync();

        if (!ReferenceEquals(_configuration, configuration))
        {
            _configuration = configuration;
            Graphs.Clear();
            foreach (var graphConfiguration in configuration.Graphs)
            {
                Graphs.Add(CreateGraph(graphConfiguration));
            }

            SelectedGraph = Graphs.FirstOrDefault();
        }

        await Task.WhenAll(Graphs.Select(g => g.LoadDataAsync(forceReload)));
    }

    private GraphViewModel CreateGraph(GraphConfiguration configuration)
    {
        var graph = new GraphViewModel(configuration, _dashboardService, FindDataPoint, _logger);
        graph.OnZoomChanged = (source, start, end) =>
        {
            foreach (var other in Graphs.Where(g => !ReferenceEquals(g, source)))
            {
                other.ApplyExternalZoom(start, end);
            }
        };
        graph.OnHoverChanged = (_, time, ticksPerPixel) =>
        {
            foreach (var other in Graphs)
            {
                other.SetHoverX(time, ticksPerPixel);
                other.SyncedHoverTime = time;
            }
        };
        graph.OnDeleteGraph = g => _ = DeleteGraphAsync(g);
        graph.ApplySharedDateRange(_rangeStart, _rangeEnd);
        graph.ApplySharedAnalysis(SharedAnalysis);
        return graph;
    }

    private SelectablePlcDataTag? FindDataPoint(int tagId) => _allDataPoints.FirstOrDefault(t => t.TagID == tagId);

    /// <summary>
    /// Reads the machine's PLC data tags once.
    /// </summary>
    private Task EnsureDataPointsLoadedAsync() => _dataPointsLoad ??= LoadDataPointsAsync();

    private async Task LoadDataPointsAsync()
    {
        IsLoadingTags = true;
        try
        {
            var tags = await _tagService.GetAllPlcDataTagsAsync();
            _allDataPoints.Clear();
            foreach (var tag in tags.OrderBy(t => t.TagID))
            {
                var dataPoint = new SelectablePlcDataTag(tag, tag.TagDesc)
                {
                    GetNextColor = NextColor,
                };
                dataPoint.OnChangeRequiresReload = () => OnDataPointChanged(dataPoint);
                _allDataPoints.Add(dataPoint);
            }

            ShowGraphTags(SelectedGraph);
            ApplyFilter();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading the data points of the custom tab");
            _dataPointsLoad = null;
        }
        finally
        {
            IsLoadingTags = false;
        }
    }

    private string NextColor()
    {
        var color = Palette[_nextColorIndex % Palette.Count];
        _nextColorIndex++;
        return color;
    }

    partial void OnSearchTextChanged(string value) => ApplyFilter();

    partial void OnMatchAllWordsChanged(bool value) => ApplyFilter();

    partial void OnShowBitsChanged(bool value) => ApplyFilter();

    partial void OnSelectedGraphChanged(GraphViewModel? value) => ShowGraphTags(value);

    private void ApplyFilter()
    {
        FilteredDataPoints.Clear();
        foreach (var dataPoint in _allDataPoints)
        {
            if (!ShowBits && string.Equals(dataPoint.TagType, "bool", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            if (dataPoint.MatchesSearchText(SearchText, MatchAllWords))
            {
                FilteredDataPoints.Add(dataPoint);
            }
        }
    }

    /// <summary>
    /// Ticks the data points of the graph with their colour and axis, without reloading.
    /// </summary>
    private void ShowGraphTags(GraphViewModel? graph)
    {
        _isShowingGraphTags = true;
        SelectablePlcDataTag.SuppressChangeNotifications = true;
        try
        {
            foreach (var dataPoint in _allDataPoints)
            {
                var configuration = graph?.Configuration;
                var selected = configuration?.TagIds.Contains(dataPoint.TagID) == true;
                dataPoint.SelectedColor = selected && configuration!.TagColors.TryGetValue(dataPoint.TagID, out var color) ? color : Palette[0];
                dataPoint.SelectedAxisId = selected && configuration!.TagAxisIds.TryGetValue(dataPoint.TagID, out var axis) ? axis : "left";
                dataPoint.IsSelected = selected;
            }
        }
        finally
        {
            SelectablePlcDataTag.SuppressChangeNotifications = false;
            _isShowingGraphTags = false;
        }
    }

    /// <summary>
    /// A data point ticked, unticked, recoloured or moved to the other axis: the selection of the
    /// selected graph is stored and the graph loads again.
    /// </summary>
    private void OnDataPointChanged(SelectablePlcDataTag dataPoint)
    {
        if (_isShowingGraphTags || SelectedGraph == null)
        {
            return;
        }

        _ = StoreSelectedGraphTagsCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Tag ids (kept in their order, new ones appended), colours and axes of the ticked data points.
    /// </summary>
    private void ApplyTagSelection(GraphViewModel graph)
    {
        var configuration = graph.Configuration;
        var selected = _allDataPoints.Where(t => t.IsSelected).ToList();
        var selectedIds = selected.Select(t => t.TagID).ToHashSet();
        configuration.TagIds = configuration.TagIds.Where(selectedIds.Contains)
            .Concat(selected.Select(t => t.TagID).Where(id => !configuration.TagIds.Contains(id)))
            .ToList();
        configuration.TagColors = selected.ToDictionary(t => t.TagID, t => t.SelectedColor);
        configuration.TagAxisIds = selected.ToDictionary(t => t.TagID, t => t.SelectedAxisId);
    }

    /// <summary>
    /// Stores the ticked data points (with colour and axis) as the selected graph's tags and
    /// loads it again.
    /// </summary>
    private async Task StoreSelectedGraphTagsAsync()
    {
        var graph = SelectedGraph;
        if (graph == null)
        {
            return;
        }

        ApplyTagSelection(graph);
        var load = graph.LoadDataAsync(true);
        await SaveTabAsync();
        await load;
    }

    /// <summary>
    /// Takes every setting of the selected graph (name, segments, axes, aggregation, reference
    /// lines, data points), stores the tab and draws the graph again.
    /// </summary>
    [RelayCommand]
    private async Task SaveSettingsAsync()
    {
        if (SelectedGraph == null)
        {
            return;
        }

        SelectedGraph.StoreSettings();
        ApplyTagSelection(SelectedGraph);
        await SaveTabAsync();
        SelectedGraph.ApplySettings();
        await SelectedGraph.LoadDataAsync(true);
    }

    [RelayCommand]
    private void AddReferenceLine() => SelectedGraph?.AddReferenceLine();

    [RelayCommand]
    private void SelectGraph(GraphViewModel graph) => SelectedGraph = graph;

    /// <summary>
    /// Adds an empty graph with the two default axes and selects it.
    /// </summary>
    [RelayCommand]
    private async Task AddGraphAsync()
    {
        if (_configuration == null)
        {
            return;
        }

        var configuration = new GraphConfiguration
        {
            Id = Guid.NewGuid().ToString(),
            Title = $"Graph {_configuration.Graphs.Count + 1}",
            GraphType = "Line",
            AxisConfigurations = new List<AxisConfigurationDto>
            {
                new() { Id = "left", DisplayName = "Y-Axis Left", Position = "Start", IsDefault = true },
                new() { Id = "right", DisplayName = "Y-Axis Right", Position = "End", IsDefault = true },
            },
        };
        _configuration.Graphs.Add(configuration);
        var graph = CreateGraph(configuration);
        Graphs.Add(graph);
        SelectedGraph = graph;
        await SaveTabAsync();
    }

    private async Task DeleteGraphAsync(GraphViewModel graph)
    {
        if (_configuration == null || !Graphs.Remove(graph))
        {
            return;
        }

        _configuration.Graphs.Remove(graph.Configuration);
        if (ReferenceEquals(SelectedGraph, graph))
        {
            SelectedGraph = Graphs.FirstOrDefault();
        }

        await SaveTabAsync();
    }

    private async Task SaveTabAsync()
    {
        if (_configuration == null)
        {
            return;
        }

        // One save at a time, so the backend keeps the latest state.
        await _saveLock.WaitAsync();
        try
        {
            if (await _customTabService.UpdateCustomTabAsync(_configuration) == null)
            {
                _logger.LogWarning("Custom tab {TabId} could not be saved", _configuration.Id);
            }
        }
        finally
        {
            _saveLock.Release();
        }
    }

    /// <summary>
    /// Opens the tab's graphs in a window of their own (new graph view models on the same
    /// configurations), kept on the dashboard's range and analysis.
    /// </summary>
    [RelayCommand]
    private async Task OpenGraphsWindowAsync()
    {
        if (_graphsWindowViewModel != null)
        {
            return;
        }

        var windowViewModel = new CustomTabGraphsWindowViewModel(
            Graphs.Select(g => CreateGraph(g.Configuration)).ToList(),
            Title,
            _languageService);
        var window = new CustomTabGraphsWindow { DataContext = windowViewModel };
        window.Closed += (_, _) => _graphsWindowViewModel = null;
        _graphsWindowViewModel = windowViewModel;
        window.Show();

        if (SharedAnalysis != null)
        {
            windowViewModel.ApplySharedAnalysis(SharedAnalysis);
        }

        await windowViewModel.ApplyDateRangeAsync(_rangeStart, _rangeEnd);
    }

    /// <summary>
    /// Writes the ticked graphs to a CSV file the user picks.
    /// </summary>
    [RelayCommand]
    private async Task ExportCsvAsync(TopLevel? topLevel)
    {
        var graphs = Graphs.Where(g => g.IsSelected).ToList();
        if (graphs.Count == 0)
        {
            return;
        }

        var filePath = await _fileDialogService.PickSavePathAsync(topLevel, $"ChartExport_{Title}_{DateTime.Now:yyyyMMdd_HHmm}.csv");
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return;
        }

        await _csvExportService.ExportCustomTabGraphsAsync(graphs, filePath);
    }
}
