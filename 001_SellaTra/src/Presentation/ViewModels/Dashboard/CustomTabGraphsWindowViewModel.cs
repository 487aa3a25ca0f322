/*
 * Coordinates a group of graph view models shown together in one window and keeps their zoom,
 * hover position, date range and analysis in step. SetGraphs hooks each graph's callbacks back
 * into this view model, so a zoom in one graph is forwarded to the others and a hover is pushed to
 * all of them. ReplaceGraphsAsync and ApplyDateRangeAsync then load every graph's data at the same
 * time. Legend texts come from the language service and are refreshed on its events. Segment
 * colors are parsed from hex strings, with fixed fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Localization;
using SellaTra.Presentation.Models.Timeline;

namespace SellaTra.Presentation.ViewModels.Dashboard;

public partial class CustomTabGraphsWindowViewModel : ObservableObject
{
    private readonly ILanguageService _languageService;

    public ObservableCollection<GraphViewModel> Graphs { get; }
    /// <summary>
    /// Holds the last hover time from any graph, or null, which is passed on unchanged so every
    /// graph shows the same hover state.
    /// </summary>
    private DateTime? _currentHoverTime;

    [ObservableProperty]
    private string _customTabTitle;

    /// <summary>
    /// Each color is parsed again on every read, and each brush getter builds a new brush. The
    /// fallback RGB matches the default hex, so an invalid hex string shows the default color.
    /// </summary>
    public Color AdvanceSegmentColor => ParseColor(AdvanceSegmentColorHex, Color.FromRgb(235, 235, 235));
    public SolidColorBrush AdvanceSegmentBrush => new SolidColorBrush(AdvanceSegmentColor);

    public Color RingBuildingSegmentColor => ParseColor(RingBuildingSegmentColorHex, Color.FromRgb(207, 207, 207));
    public SolidColorBrush RingBuildingSegmentBrush => new SolidColorBrush(RingBuildingSegmentColor);

    public Color MaintenanceSegmentColor => ParseColor(MaintenanceSegmentColorHex, Color.FromRgb(161, 181, 191));
    public SolidColorBrush MaintenanceSegmentBrush => new SolidColorBrush(MaintenanceSegmentColor);

    public Color StandstillSegmentColor => ParseColor(StandstillSegmentColorHex, Color.FromRgb(255, 255, 255));
    public SolidColorBrush StandstillSegmentBrush => new SolidColorBrush(StandstillSegmentColor);

    public Color NoDataSegmentColor => ParseColor(NoDataSegmentColorHex, Color.FromRgb(255, 163, 163));
    public SolidColorBrush NoDataSegmentBrush => new SolidColorBrush(NoDataSegmentColor);

    [ObservableProperty]
    private string _legendTitleText = string.Empty;

    [ObservableProperty]
    private string _segmentAdvanceText = string.Empty;

    [ObservableProperty]
    private string _segmentRingBuildingText = string.Empty;

    [ObservableProperty]
    private string _segmentMaintenanceText = string.Empty;

    [ObservableProperty]
    private string _segmentNoDataText = string.Empty;

    [ObservableProperty]
    private string _advanceSegmentColorHex = "#EBEBEB";

    [ObservableProperty]
    private string _ringBuildingSegmentColorHex = "#CFCFCF";

    [ObservableProperty]
    private string _maintenanceSegmentColorHex = "#A1B5BF";

    [ObservableProperty]
    private string _standstillSegmentColorHex = "#FFFFFF";

    [ObservableProperty]
    private string _noDataSegmentColorHex = "#FFA3A3";

    public CustomTabGraphsWindowViewModel(
        IEnumerable<GraphViewModel> graphs,
        string customTabTitle,
        ILanguageService languageService)
    {
        _languageService = languageService;
        Graphs = new ObservableCollection<GraphViewModel>(graphs);
        // SetGraphs only wires graphs already in the collection, so it has to run after Graphs is
        // filled.
        SetGraphs();
        CustomTabTitle = customTabTitle.ToUpperInvariant();

        _languageService.LanguageChanged += OnLanguageChanged;
        _languageService.DataReloaded += OnDataReloaded;
        // Fills the texts once at construction, because the event handlers only fire on later
        // changes.
        RefreshLocalizedTexts();
    }

    private void RefreshLocalizedTexts()
    {
        LegendTitleText = _languageService.GetAppText("SegmentLegendTitle", "Background Segment Legend");
        SegmentAdvanceText = _languageService.GetAppText("SegmentAdvance", "Advance");
        SegmentRingBuildingText = _languageService.GetAppText("SegmentRingBuilding", "Ring Building");
        SegmentMaintenanceText = _languageService.GetAppText("SegmentMaintenance", "Maintenance");
        SegmentNoDataText = _languageService.GetAppText("SegmentNoData", "No Data");
    }

    private void OnLanguageChanged(object? sender, SupportedLanguage e)
    {
        RefreshLocalizedTexts();
    }

    private void OnDataReloaded(object? sender, EventArgs e)
    {
        RefreshLocalizedTexts();
    }

    private void SetGraphs()
    {
        foreach (var graph in Graphs)
        {
            graph.IsPopoutWindow = true;
            graph.OnZoomChanged = HandleGraphZoomChanged;
            // The source graph is ignored, so the hover is also sent back to the graph that raised
            // it.
            graph.OnHoverChanged = (src, time, ticksPerPixel) => UpdateHoverTime(time, ticksPerPixel);
            // Deleting removes the graph from the shared collection, so later zoom and hover
            // broadcasts skip it.
            graph.OnDeleteGraph = (gm) => Graphs.Remove(gm);
        }
    }

    public async Task ReplaceGraphsAsync(IEnumerable<GraphViewModel> newGraphs, bool forceReload = true)
    {
        // Clears and refills the same collection instead of replacing it, so bindings to Graphs
        // see the change.
        Graphs.Clear();
        foreach (var graph in newGraphs)
            Graphs.Add(graph);

        SetGraphs();

        // All loads run at the same time, and the await finishes only when every load has
        // finished.
        await Task.WhenAll(Graphs.Select(g => g.LoadDataAsync(forceReload)));
    }

    private void HandleGraphZoomChanged(GraphViewModel sourceGraph, DateTime zoomStart, DateTime zoomEnd)
    {
        foreach (var graph in Graphs)
        {
            // Skips the graph that raised the zoom, since it already shows that range.
            if (!ReferenceEquals(graph, sourceGraph))
                graph.ApplyExternalZoom(zoomStart, zoomEnd);
        }
    }

    /// <summary>
    /// The hover callback passes no pixel width, so the default of 2 is always used.
    /// </summary>
    private void UpdateHoverTime(DateTime? hoverTime, double ticksPerPixel, double pixelWidth = 2)
    {
        _currentHoverTime = hoverTime;
        foreach (var graph in Graphs)
        {
            graph.SetHoverX(_currentHoverTime, ticksPerPixel, pixelWidth);
            graph.SyncedHoverTime = _currentHoverTime;
        }
    }

    public async Task ApplyDateRangeAsync(DateTime start, DateTime end, bool forceReload = true)
    {
        foreach (var graph in Graphs)
        {
            graph.ApplySharedDateRange(start, end);
            // Every graph gets the same range before any load starts, and each loads with that
            // range.
            graph.UpdateZoomLevel(start, end);
        }

        await Task.WhenAll(Graphs.Select(g => g.LoadDataAsync(forceReload)));
    }

    public void ApplySharedAnalysis(TimelineAnalysis analysis)
    {
        foreach (var graph in Graphs)
            graph.ApplySharedAnalysis(analysis);
    }

    /// <summary>
    /// Accepts "#RRGGBB" or "#AARRGGBB". For example, "#FFA3A3" has six digits and gives r=255,
    /// g=163, b=163. "#80FFFFFF" has eight, so its first pair, 0x80, sets alpha to 128. An empty
    /// string, a missing '#', another length, or a non-hex pair (the Convert call throws, and the
    /// catch swallows it) all return the fallback.
    /// </summary>
    private static Color ParseColor(string hex, Color fallback)
    {
        if (string.IsNullOrWhiteSpace(hex))
            return fallback;

        try
        {
            hex = hex.Trim();
            if (!hex.StartsWith("#"))
                return fallback;

            // Removes every leading '#', so "##EBEBEB" also parses.
            hex = hex.TrimStart('#');

            if (hex.Length == 8)
            {
                var a = Convert.ToByte(hex.Substring(0, 2), 16);
                var r = Convert.ToByte(hex.Substring(2, 2), 16);
                var g = Convert.ToByte(hex.Substring(4, 2), 16);
                var b = Convert.ToByte(hex.Substring(6, 2), 16);
                return Color.FromArgb(a, r, g, b);
            }
            if (hex.Length == 6)
            {
                var r = Convert.ToByte(hex.Substring(0, 2), 16);
                var g = Convert.ToByte(hex.Substring(2, 2), 16);
                var b = Convert.ToByte(hex.Substring(4, 2), 16);
                return Color.FromRgb(r, g, b);
            }
        }
        catch
        {
        }

        return fallback;
    }
}
