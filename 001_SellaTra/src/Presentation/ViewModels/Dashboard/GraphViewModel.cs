using SellaTra.Presentation.Models.Api;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.VisualElements;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using SellaTra.Presentation.Models.Dashboard;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using Avalonia.Media;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Application.Utilities;
using SellaTra.Presentation.Models.Charts;
using SellaTra.Presentation.Models.Timeline;

namespace SellaTra.Presentation.ViewModels.Dashboard;

/// <summary>
/// Represents the ViewModel for graph.
/// </summary>
public partial class GraphViewModel : ObservableObject {
    /// <summary>
    /// Gets or sets the configuration.
    /// </summary>
    [ObservableProperty]
    private GraphConfiguration _configuration;

    /// <summary>
    /// Background colours of the timeline sections, the same as the graphs window legend.
    /// </summary>
    private static readonly IReadOnlyDictionary<SegmentType, SKColor> SegmentColors = new Dictionary<SegmentType, SKColor>
    {
        [SegmentType.Advance] = new SKColor(0xEB, 0xEB, 0xEB),
        [SegmentType.RingBuilding] = new SKColor(0xCF, 0xCF, 0xCF),
        [SegmentType.Maintenance] = new SKColor(0xA1, 0xB5, 0xBF),
        [SegmentType.NoDataAnalyzed] = new SKColor(0xFF, 0xA3, 0xA3),
    };

    private readonly IDashboardService _dashboardService;
    private readonly Func<int, SelectablePlcDataTag?> _findTag;
    private readonly ILogger _logger;
    private readonly RectangularSection _hoverSection = new()
    {
        ZIndex = 999,
        Fill = new SolidColorPaint(SKColors.Black.WithAlpha(80)),
    };
    private DateTime _rangeStart;
    private DateTime _rangeEnd;
    private (DateTime Start, DateTime End)? _loadedRange;
    private (DateTime Start, DateTime End)? _pendingRange;
    private Task? _pendingLoad;
    private TimelineAnalysis? _analysis;
    private bool _isHoverShown;
    private bool _isApplyingZoom;

    /// <summary>
    /// True for the copies shown in the graphs window.
    /// </summary>
    [ObservableProperty]
    private bool _isPopoutWindow;

    /// <summary>
    /// Ticked graphs are the ones the CSV export writes.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private bool _isLoading;

    /// <summary>
    /// The hover time shared by the graphs shown together; HoverText follows it.
    /// </summary>
    [ObservableProperty]
    private DateTime? _syncedHoverTime;

    [ObservableProperty]
    private string? _hoverText;

    [ObservableProperty]
    private DateTime _currentZoomStart;

    [ObservableProperty]
    private DateTime _currentZoomEnd;

    /// <summary>
    /// Called with the new visible range when the user zooms or pans this graph.
    /// </summary>
    public Action<GraphViewModel, DateTime, DateTime>? OnZoomChanged { get; set; }

    /// <summary>
    /// Called with the time under the pointer (null when it leaves) and the ticks per pixel.
    /// </summary>
    public Action<GraphViewModel, DateTime?, double>? OnHoverChanged { get; set; }

    public Action<GraphViewModel>? OnDeleteGraph { get; set; }

    /// <summary>
    /// One line series of CustomDataPoint per tag, in the order of Configuration.TagIds.
    /// </summary>
    public ObservableCollection<ISeries> Series { get; } = new();

    public ObservableCollection<CustomSeriesViewModel> Legend { get; } = new();

    /// <summary>
    /// Timeline sections, reference lines and the hover band.
    /// </summary>
    public ObservableCollection<RectangularSection> Sections { get; } = new();

    public Axis[] XAxes { get; }

    /// <summary>
    /// The chart's Y axes: index 0 is the left axis ("left"), index 1 the right one.
    /// </summary>
    public Axis[] ChartYAxes { get; }

    /// <summary>
    /// The settings of the two Y axes (edited in the settings panel).
    /// </summary>
    public ObservableCollection<AxisConfiguration> YAxes { get; } = new();

    public ObservableCollection<ReferenceLineSettings> ReferenceLines { get; } = new();

    public GraphViewModel(GraphConfiguration configuration, IDashboardService dashboardService, Func<int, SelectablePlcDataTag?> findTag, ILogger logger)
    {
        _configuration = configuration;
        _dashboardService = dashboardService;
        _findTag = findTag;
        _logger = logger;

        XAxes = new[]
        {
            new Axis
            {
                Labeler = FormatXLabel,
                NameTextSize = 12,
                TextSize = 11,
                NamePadding = new Padding(0, 4, 0, 0),
                SeparatorsPaint = new SolidColorPaint(new SKColor(0xE0, 0xE0, 0xE0)),
            },
        };
        XAxes[0].PropertyChanged += OnXAxisPropertyChanged;
        ChartYAxes = new[]
        {
            new Axis { Position = AxisPosition.Start, NameTextSize = 12, TextSize = 11, SeparatorsPaint = new SolidColorPaint(new SKColor(0xE0, 0xE0, 0xE0)) },
            new Axis { Position = AxisPosition.End, NameTextSize = 12, TextSize = 11, ShowSeparatorLines = false },
        };

        var axes = configuration.AxisConfigurations.Count > 0
            ? configuration.AxisConfigurations
            : new List<AxisConfigurationDto>
            {
                new() { Id = "left", DisplayName = "Y-Axis Left", Position = "Start", IsDefault = true },
                new() { Id = "right", DisplayName = "Y-Axis Right", Position = "End", IsDefault = true },
            };
        foreach (var dto in axes)
        {
            YAxes.Add(new AxisConfiguration
            {
                Id = dto.Id,
                DisplayName = dto.DisplayName,
                Position = dto.Position == "End" ? AxisPosition.End : AxisPosition.Start,
                CustomName = dto.CustomName ?? string.Empty,
                MinLimit = dto.MinLimit,
                MaxLimit = dto.MaxLimit,
                IsDefault = dto.IsDefault,
                OnChangeRequiresReload = ApplyYAxisSettings,
            });
        }

        foreach (var line in configuration.ReferenceLines)
        {
            AddReferenceLine(new ReferenceLineSettings
            {
                Axis = line.Axis,
                Value = line.Value,
                Label = line.Label,
                StrokeColor = line.StrokeColor,
                StrokeThickness = line.StrokeThickness,
                IsEnabled = line.IsEnabled,
            });
        }

        ApplySettings();
    }

    /// <summary>
    /// The chart axis of an axis id: "left" is 0, any other id 1 (as ReferenceLineSettings maps it).
    /// </summary>
    public static int AxisIndex(string? axisId) => axisId == "left" ? 0 : 1;

    /// <summary>
    /// Sets the range the graph shows and loads; the zoom goes back to the whole range.
    /// </summary>
    public void ApplySharedDateRange(DateTime start, DateTime end)
    {
        _rangeStart = start;
        _rangeEnd = end;
        ApplyExternalZoom(start, end);
    }

    public void UpdateZoomLevel(DateTime zoomStart, DateTime zoomEnd)
    {
        CurrentZoomStart = zoomStart;
        CurrentZoomEnd = zoomEnd;
    }

    /// <summary>
    /// Shows the given range without reporting it back through OnZoomChanged.
    /// </summary>
    public void ApplyExternalZoom(DateTime zoomStart, DateTime zoomEnd)
    {
        _isApplyingZoom = true;
        try
        {
            XAxes[0].MinLimit = zoomStart.Ticks;
            XAxes[0].MaxLimit = zoomEnd.Ticks;
        }
        finally
        {
            _isApplyingZoom = false;
        }

        UpdateZoomLevel(zoomStart, zoomEnd);
    }

    /// <summary>
    /// A zoom or pan of the user, kept inside the loaded range and passed on to OnZoomChanged.
    /// </summary>
    private void OnXAxisPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (_isApplyingZoom || e.PropertyName is not (nameof(Axis.MinLimit) or nameof(Axis.MaxLimit)))
        {
            return;
        }

        if (XAxes[0].MinLimit is not double min || XAxes[0].MaxLimit is not double max || max <= min || _rangeEnd <= _rangeStart)
        {
            return;
        }

        var start = new DateTime((long)Math.Clamp(min, _rangeStart.Ticks, _rangeEnd.Ticks));
        var end = new DateTime((long)Math.Clamp(max, _rangeStart.Ticks, _rangeEnd.Ticks));
        if (end <= start)
        {
            return;
        }

        UpdateZoomLevel(start, end);
        OnZoomChanged?.Invoke(this, start, end);
    }

    /// <summary>
    /// The pointer over the chart (null when it leaves): handed to OnHoverChanged, or shown here
    /// when the graph stands alone.
    /// </summary>
    public void ReportHover(DateTime? hoverTime, double ticksPerPixel)
    {
        if (OnHoverChanged != null)
        {
            OnHoverChanged(this, hoverTime, ticksPerPixel);
            return;
        }

        SetHoverX(hoverTime, ticksPerPixel);
        SyncedHoverTime = hoverTime;
    }

    /// <summary>
    /// Moves the hover band (pixelWidth pixels wide, at least one tick) to the time, or removes it
    /// for null.
    /// </summary>
    public void SetHoverX(DateTime? hoverTime, double ticksPerPixel, double pixelWidth = 2)
    {
        if (hoverTime == null)
        {
            _isHoverShown = false;
            Sections.Remove(_hoverSection);
            return;
        }

        var center = hoverTime.Value.Ticks;
        var halfTicks = (long)Math.Max(1, pixelWidth * ticksPerPixel / 2.0);
        _hoverSection.Xi = center - halfTicks;
        _hoverSection.Xj = center + halfTicks;
        _isHoverShown = true;
        if (!Sections.Contains(_hoverSection))
        {
            Sections.Add(_hoverSection);
        }
    }

    partial void OnSyncedHoverTimeChanged(DateTime? value)
    {
        HoverText = value == null ? null : BuildHoverText(value.Value);
    }

    /// <summary>
    /// The time, the value of each visible series at that time (its last point at or before it)
    /// and, with detail info, ring, chainage and mode.
    /// </summary>
    private string BuildHoverText(DateTime time)
    {
        var text = new StringBuilder(time.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture));
        foreach (var item in Legend.Where(l => l.IsVisible))
        {
            if (item.Series.Values is not IReadOnlyList<CustomDataPoint> points)
            {
                continue;
            }

            var point = FindLastAtOrBefore(points, time);
            text.AppendLine();
            text.Append($"{item.Name}: {(point?.Value is double v ? v.ToString("0.##", CultureInfo.InvariantCulture) : "-")} {item.Unit}".TrimEnd());
        }

        if (Configuration.ShowDetailInfo)
        {
            AppendDetail(text, time);
        }

        return text.ToString();
    }

    private static CustomDataPoint? FindLastAtOrBefore(IReadOnlyList<CustomDataPoint> points, DateTime time)
    {
        int low = 0, high = points.Count - 1, found = -1;
        while (low <= high)
        {
            var mid = (low + high) / 2;
            if (points[mid].DateTime <= time)
            {
                found = mid;
                low = mid + 1;
            }
            else
            {
                high = mid - 1;
            }
        }

        return found < 0 ? null : points[found];
    }

    private void AppendDetail(StringBuilder text, DateTime time)
    {
        if (_analysis == null)
        {
            return;
        }

        var (ring, chainage) = _analysis.GetRingAndChainageAtTime(time);
        if (ring.HasValue)
        {
            text.Append($"{Environment.NewLine}Ring: {ring}");
        }

        if (chainage.HasValue)
        {
            text.Append($"{Environment.NewLine}Chainage: {chainage.Value.ToString("F2", CultureInfo.InvariantCulture)} m");
        }

        var segment = _analysis.Segments.FirstOrDefault(s => s.Start <= time && time < s.End);
        if (segment != null)
        {
            text.Append($"{Environment.NewLine}Mode: {segment.Mode ?? segment.Type.ToString()}");
        }
    }

    /// <summary>
    /// The timeline sections come from this analysis (null removes them); ring and chainage labels
    /// and details are read from it.
    /// </summary>
    public void ApplySharedAnalysis(TimelineAnalysis? analysis)
    {
        _analysis = analysis;
        ApplyXAxisSettings();
        RefreshSections();
    }

    /// <summary>
    /// Loads the history of every tag over the range set by ApplySharedDateRange. Without
    /// forceReload a range already loaded (or loading) is not fetched again.
    /// </summary>
    public Task LoadDataAsync(bool forceReload = false)
    {
        if (_rangeEnd <= _rangeStart)
        {
            return Task.CompletedTask;
        }

        var range = (_rangeStart, _rangeEnd);
        if (!forceReload)
        {
            if (_loadedRange == range)
            {
                return Task.CompletedTask;
            }

            if (_pendingLoad != null && _pendingRange == range)
            {
                return _pendingLoad;
            }
        }

        _pendingRange = range;
        _pendingLoad = LoadCoreAsync(range.Item1, range.Item2);
        return _pendingLoad;
    }

    private async Task LoadCoreAsync(DateTime start, DateTime end)
    {
        IsLoading = true;
        try
        {
            var tagIds = Configuration.TagIds.Distinct().ToList();
            var histories = await Task.WhenAll(tagIds.Select(id => LoadTagHistoryAsync(id, start, end)));

            Series.Clear();
            Legend.Clear();
            for (var i = 0; i < tagIds.Count; i++)
            {
                AddSeries(tagIds[i], histories[i]);
            }

            _loadedRange = (start, end);
            ApplySettings();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading graph {GraphId}", Configuration.Id);
        }
        finally
        {
            IsLoading = false;
            _pendingLoad = null;
            _pendingRange = null;
        }
    }

    /// <summary>
    /// Auto lets the backend choose the bucket size for the range (with the tag's own aggregation);
    /// Time averages buckets of AggregationIntervalSeconds, kept within 1 to 3600 s.
    /// </summary>
    private Task<IEnumerable<ChartDataPoint>> LoadTagHistoryAsync(int tagId, DateTime start, DateTime end)
    {
        if (Configuration.AggregationMode == GraphAggregationMode.Time)
        {
            var seconds = Math.Clamp(Configuration.AggregationIntervalSeconds, 1, 3600);
            return _dashboardService.GetTagHistoryForRangeAsync(tagId, start, end, TimeSpan.FromSeconds(seconds), AggregationMethod.Average);
        }

        return _dashboardService.GetTagHistoryWithAdaptiveLODAsync(tagId, start, end, null, _findTag(tagId)?.AggregationMode);
    }

    private void AddSeries(int tagId, IEnumerable<ChartDataPoint> history)
    {
        var tag = _findTag(tagId);
        var unit = tag?.TagUnit ?? string.Empty;
        var color = ParseColor(Configuration.TagColors.TryGetValue(tagId, out var hex) ? hex : tag?.SelectedColor);
        var axisId = Configuration.TagAxisIds.TryGetValue(tagId, out var id) ? id : "left";
        var points = history
            .Select(p => new CustomDataPoint(p.Timestamp.LocalDateTime, p.Value, 0, 0, string.Empty))
            .OrderBy(p => p.DateTime)
            .ToList();

        var series = new LineSeries<CustomDataPoint>
        {
            Name = string.IsNullOrWhiteSpace(tag?.TagDesc) ? tag?.TagName ?? $"Tag {tagId}" : tag.TagDesc,
            Values = points,
            Stroke = new SolidColorPaint(color, 1.5f),
            Fill = null,
            GeometrySize = 0,
            GeometryFill = null,
            GeometryStroke = null,
            LineSmoothness = 0,
            ScalesYAt = AxisIndex(axisId),
            YToolTipLabelFormatter = point => FormatTooltip(point.Model, unit),
        };

        Series.Add(series);
        Legend.Add(new CustomSeriesViewModel(series, new SolidColorBrush(Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue)), unit));
    }

    private string FormatTooltip(CustomDataPoint? point, string unit)
    {
        if (point == null)
        {
            return string.Empty;
        }

        var text = new StringBuilder($"{point.Value?.ToString("0.##", CultureInfo.InvariantCulture)} {unit}".TrimEnd());
        if (Configuration.ShowDetailInfo)
        {
            text.Append($"{Environment.NewLine}{point.DateTime:dd.MM HH:mm:ss}");
            AppendDetail(text, point.DateTime);
        }

        return text.ToString();
    }

    private static SKColor ParseColor(string? hex)
    {
        return !string.IsNullOrWhiteSpace(hex) && SKColor.TryParse(hex, out var color) ? color : new SKColor(0x9F, 0x35, 0x1C);
    }

    /// <summary>
    /// Applies the current settings to the chart: X axis, Y axes, sections.
    /// </summary>
    public void ApplySettings()
    {
        ApplyXAxisSettings();
        ApplyYAxisSettings();
        RefreshSections();
    }

    private void ApplyXAxisSettings()
    {
        var autoName = Configuration.XAxisDisplayMode switch
        {
            XAxisDisplayMode.Ring => "Ring",
            XAxisDisplayMode.Chainage => "Chainage (m)",
            _ => "Time",
        };
        XAxes[0].Name = string.IsNullOrWhiteSpace(Configuration.XAxisCustomName) ? autoName : Configuration.XAxisCustomName;
        // A new labeler makes the chart draw its labels again.
        XAxes[0].Labeler = FormatXLabel;
    }

    /// <summary>
    /// Time, or the ring or chainage of the shared analysis at that time (blank where unknown).
    /// </summary>
    private string FormatXLabel(double ticks)
    {
        if (ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks)
        {
            return string.Empty;
        }

        var time = new DateTime((long)ticks);
        switch (Configuration.XAxisDisplayMode)
        {
            case XAxisDisplayMode.Ring:
                return _analysis?.GetRingAndChainageAtTime(time).Ring?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            case XAxisDisplayMode.Chainage:
                return _analysis?.GetRingAndChainageAtTime(time).Chainage?.ToString("F1", CultureInfo.InvariantCulture) ?? string.Empty;
            default:
                return time.ToString("dd.MM HH:mm", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Limits and names of the two Y axes; an axis without a custom name is named after the units
    /// of its tags.
    /// </summary>
    private void ApplyYAxisSettings()
    {
        for (var index = 0; index < ChartYAxes.Length; index++)
        {
            var settings = YAxes.FirstOrDefault(a => AxisIndex(a.Id) == index);
            var units = Configuration.TagIds
                .Where(tagId => AxisIndex(Configuration.TagAxisIds.TryGetValue(tagId, out var id) ? id : "left") == index)
                .Select(tagId => _findTag(tagId)?.TagUnit)
                .Where(unit => !string.IsNullOrWhiteSpace(unit))
                .Distinct();
            var autoName = string.Join(", ", units);

            ChartYAxes[index].MinLimit = settings?.MinLimit;
            ChartYAxes[index].MaxLimit = settings?.MaxLimit;
            ChartYAxes[index].Name = settings?.GetEffectiveName(autoName) ?? autoName;
        }
    }

    /// <summary>
    /// Sections in drawing order: the shown segment types of the analysis, the enabled reference
    /// lines, the hover band.
    /// </summary>
    private void RefreshSections()
    {
        Sections.Clear();
        if (_analysis != null)
        {
            foreach (var (type, shown) in new[]
            {
                (SegmentType.Advance, Configuration.ShowAdvanceSegment),
                (SegmentType.RingBuilding, Configuration.ShowRingBuildingSegment),
                (SegmentType.Maintenance, Configuration.ShowMaintenanceSegment),
                (SegmentType.NoDataAnalyzed, Configuration.ShowNoDataAnalyzedSegment),
            })
            {
                if (!shown)
                {
                    continue;
                }

                foreach (var segment in _analysis.GetSegments(type))
                {
                    Sections.Add(new RectangularSection
                    {
                        Xi = segment.Start.Ticks,
                        Xj = segment.End.Ticks,
                        Fill = new SolidColorPaint(SegmentColors[type]),
                        ZIndex = -20,
                    });
                }
            }
        }

        foreach (var line in ReferenceLines.Where(l => l.IsEnabled))
        {
            line.EnsureSectionCreated();
            line.ApplyToSection();
            line.Section!.Label = line.Label;
            line.Section.LabelPaint ??= new SolidColorPaint(new SKColor(0x42, 0x42, 0x42));
            Sections.Add(line.Section);
        }

        if (_isHoverShown)
        {
            Sections.Add(_hoverSection);
        }
    }

    /// <summary>
    /// Adds a reference line at 0 on the left axis.
    /// </summary>
    public void AddReferenceLine() => AddReferenceLine(new ReferenceLineSettings());

    private void AddReferenceLine(ReferenceLineSettings line)
    {
        line.PropertyChanged += (_, _) => RefreshSections();
        ReferenceLines.Add(line);
        RefreshSections();
    }

    [RelayCommand]
    private void RemoveReferenceLine(ReferenceLineSettings line)
    {
        if (ReferenceLines.Remove(line))
        {
            RefreshSections();
        }
    }

    [RelayCommand]
    private void DeleteGraph() => OnDeleteGraph?.Invoke(this);

    /// <summary>
    /// Writes the Y axes and reference lines back into the configuration.
    /// </summary>
    public void StoreSettings()
    {
        Configuration.AxisConfigurations = YAxes.Select(a => new AxisConfigurationDto
        {
            Id = a.Id,
            DisplayName = a.DisplayName,
            Position = a.Position == AxisPosition.End ? "End" : "Start",
            IsDefault = a.IsDefault,
            CustomName = a.CustomName,
            MinLimit = a.MinLimit,
            MaxLimit = a.MaxLimit,
        }).ToList();
        Configuration.ReferenceLines = ReferenceLines.Select(l => new ReferenceLineConfiguration
        {
            Axis = l.Axis,
            Value = l.Value,
            Label = l.Label,
            StrokeColor = l.StrokeColor,
            StrokeThickness = l.StrokeThickness,
            IsEnabled = l.IsEnabled,
        }).ToList();
    }
}
