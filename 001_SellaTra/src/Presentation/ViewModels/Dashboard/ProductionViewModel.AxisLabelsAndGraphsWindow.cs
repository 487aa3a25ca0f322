/*
 * Turns X-axis tick values into time, ring or chainage labels, and sets up and refreshes a second
 * ProductionViewModel-style instance used by a separate graphs window. The ring and chainage
 * labelers read _currentAnalysis each time a label is drawn, so they follow whatever analysis the
 * owning view model holds at that moment. CreateProductionGraphsWindowViewModel builds the
 * window's view model and runs CopyStateFrom on it. CopyStateFrom copies settings, clones axes and
 * series, rebuilds timeline sections, restores zoom limits and then raises notifications, in that
 * order. SyncGraphsWindowViewState later pushes visibility toggles and axis modes to that window.
 */
using CommunityToolkit.Mvvm.Input;
using SellaTra.Presentation.Models.Dashboard;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using System;
using System.Linq;

namespace SellaTra.Presentation.ViewModels.Dashboard;

public partial class ProductionViewModel : ViewModelBase
{
    /// <summary>
    /// Replaces the axis name and its Labeler delegate according to the mode; any mode not matched
    /// explicitly falls into the Time branch.
    /// </summary>
    private void SetXAxisLabel(XAxisDisplayMode displayMode, Axis axis)
    {
        switch (displayMode)
        {
            case XAxisDisplayMode.Ring:
                axis.Name = "Ring";
                axis.Labeler = value =>
                {
                    // Axis values are doubles holding DateTime ticks; the cast drops the
                    // fractional part.
                    var ticks = (long)value;

                    // The DateTime constructor throws for ticks outside its range, so values such
                    // as a negative padded axis edge get an empty label instead.
                    if (ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks)
                        return string.Empty;

                    var dateTime = new DateTime(ticks);

                    // The lambda captures this view model, so the lookup uses the current analysis
                    // at draw time, not the one present when the labeler was assigned.
                    var (ring, chainage) = _currentAnalysis.GetRingAndChainageAtTime(dateTime);

                    // Times the analysis cannot map to a ring leave the tick unlabeled rather than
                    // showing a placeholder.
                    if (!ring.HasValue)
                        return string.Empty;

                    return $"Ring {ring.Value}";
                };
                break;

            case XAxisDisplayMode.Chainage:
                axis.Name = "Chainage (m)";
                axis.Labeler = value =>
                {
                    var ticks = (long)value;

                    if (ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks)
                        return string.Empty;

                    var dateTime = new DateTime(ticks);

                    var (ring, chainage) = _currentAnalysis.GetRingAndChainageAtTime(dateTime);

                    if (!chainage.HasValue)
                        return string.Empty;

                    // Two decimals in the current culture, e.g. a chainage of 1234.5 shows as
                    // "1234.50m".
                    return $"{chainage.Value:F2}m";
                };
                break;

            case XAxisDisplayMode.Time:
            default:
                axis.Name = "Time";
                axis.Labeler = value =>
                {
                    var ticks = (long)value;

                    if (ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks)
                        return string.Empty;

                    var dateTime = new DateTime(ticks);
                    // "G" is the culture's general date with long time pattern.
                    return dateTime.ToString("G");
                };
                break;
        }
    }

    /// <summary>
    /// The new view model receives this instance's services and a full copy of its state, including
    /// series, and is flagged as the graphs-window variant.
    /// </summary>
    private ProductionGraphsWindowViewModel CreateProductionGraphsWindowViewModel()
    {
        var graphsVm = new ProductionGraphsWindowViewModel(
            _configurationService,
            _dashboardService,
            _tagService,
            _fileDialogService,
            _csvExportService,
            _projectMachineContext,
            _numberFormatService);

        graphsVm.CopyStateFrom(this, copyData: true);
        graphsVm.IsProductionGraphsWindow = true;
        return graphsVm;
    }

    /// <summary>
    /// No-op while no graphs window exists; otherwise it copies the segment visibility toggles and
    /// both axis display modes, then rebuilds the window's timeline sections from this view model's
    /// current analysis.
    /// </summary>
    private void SyncGraphsWindowViewState()
    {
        if (_graphsWindowVm == null)
            return;

        _graphsWindowVm.ShowAdvanceSegmentChart1 = ShowAdvanceSegmentChart1;
        _graphsWindowVm.ShowRingBuildingSegmentChart1 = ShowRingBuildingSegmentChart1;
        _graphsWindowVm.ShowMaintenanceSegmentChart1 = ShowMaintenanceSegmentChart1;
        _graphsWindowVm.ShowNoDataAnalyzedSegmentChart1 = ShowNoDataAnalyzedSegmentChart1;

        _graphsWindowVm.ShowAdvanceSegmentChart2 = ShowAdvanceSegmentChart2;
        _graphsWindowVm.ShowRingBuildingSegmentChart2 = ShowRingBuildingSegmentChart2;
        _graphsWindowVm.ShowMaintenanceSegmentChart2 = ShowMaintenanceSegmentChart2;
        _graphsWindowVm.ShowNoDataAnalyzedSegmentChart2 = ShowNoDataAnalyzedSegmentChart2;

        _graphsWindowVm.XAxis1DisplayMode = XAxis1DisplayMode;
        _graphsWindowVm.XAxis2DisplayMode = XAxis2DisplayMode;

        _graphsWindowVm.CreateTimelineSections(_currentAnalysis);
    }

    /// <summary>
    /// Scalar settings and the analysis are assigned directly, so both instances refer to the same
    /// analysis object.
    /// </summary>
    private void CopyStateFrom(ProductionViewModel source, bool copyData = true)
    {
        _chartsConfiguration = source._chartsConfiguration;
        _chartConfigurationLoaded = source._chartConfigurationLoaded;
        _currentStartDate = source._currentStartDate;
        _currentEndDate = source._currentEndDate;
        _currentAnalysis = source._currentAnalysis;
        _isTimelineAnalysisReady = source._isTimelineAnalysisReady;

        CurrentZoomStart = source.CurrentZoomStart;
        CurrentZoomEnd = source.CurrentZoomEnd;
        // Loading flags are reset to false rather than copied, so the copy starts out idle even if
        // the source is mid-load.
        IsChart1Loading = false;
        IsChart2Loading = false;
        IsPageLoading = false;
        IsPageLoaded = source.IsPageLoaded;
        LoadingMessage = source.LoadingMessage;
        ProductionTitle = source.ProductionTitle;
        ProductionAnalysisData = source.ProductionAnalysisData;

        SelectedGraphAggregationModeChart1 = source.SelectedGraphAggregationModeChart1;
        SelectedGraphAggregationModeChart2 = source.SelectedGraphAggregationModeChart2;
        GraphAggregationTimeChart1 = source.GraphAggregationTimeChart1;
        GraphAggregationTimeChart2 = source.GraphAggregationTimeChart2;
        TargetDataPointsChart1 = source.TargetDataPointsChart1;
        TargetDataPointsChart2 = source.TargetDataPointsChart2;

        ShowAdvanceSegmentChart1 = source.ShowAdvanceSegmentChart1;
        ShowRingBuildingSegmentChart1 = source.ShowRingBuildingSegmentChart1;
        ShowMaintenanceSegmentChart1 = source.ShowMaintenanceSegmentChart1;
        ShowNoDataAnalyzedSegmentChart1 = source.ShowNoDataAnalyzedSegmentChart1;

        ShowAdvanceSegmentChart2 = source.ShowAdvanceSegmentChart2;
        ShowRingBuildingSegmentChart2 = source.ShowRingBuildingSegmentChart2;
        ShowMaintenanceSegmentChart2 = source.ShowMaintenanceSegmentChart2;
        ShowNoDataAnalyzedSegmentChart2 = source.ShowNoDataAnalyzedSegmentChart2;

        XAxis1DisplayMode = source.XAxis1DisplayMode;
        XAxis2DisplayMode = source.XAxis2DisplayMode;

        AdvanceSegmentColorHex = source.AdvanceSegmentColorHex;
        RingBuildingSegmentColorHex = source.RingBuildingSegmentColorHex;
        MaintenanceSegmentColorHex = source.MaintenanceSegmentColorHex;
        StandstillSegmentColorHex = source.StandstillSegmentColorHex;
        NoDataSegmentColorHex = source.NoDataSegmentColorHex;

        // Clone axis objects so the window can decorate independently.
        XAxesChart1 = source.XAxesChart1.Select(CloneAxis).ToArray();
        XAxesChart2 = source.XAxesChart2.Select(CloneAxis).ToArray();
        YAxes1 = source.YAxes1.Select(CloneAxis).ToArray();
        YAxes2 = source.YAxes2.Select(CloneAxis).ToArray();
        // The cloned X axes label from this view model's own analysis.
        UpdateXAxisLabeler();

        if (copyData)
        {
            // Existing series and legend entries are cleared first, so repeated copies do not pile
            // up duplicates.
            AdvanceSpeedThrustForceSeries.Clear();
            AdvanceSpeedThrustForceLegend.Clear();

            // Zip pairs each series with its legend entry by position and stops at the shorter
            // collection. Each legend entry is rebuilt around the cloned series and keeps the
            // source's colour brush.
            foreach (var item in source.AdvanceSpeedThrustForceSeries.Zip(source.AdvanceSpeedThrustForceLegend))
            {
                var clonedSeries = CloneSeries(item.First);
                AdvanceSpeedThrustForceSeries.Add(clonedSeries);
                AdvanceSpeedThrustForceLegend.Add(new SeriesViewModel(clonedSeries, item.Second.ColorBrush));
            }

            PenetrationRotationTorqueSeries.Clear();
            PenetrationRotationTorqueLegend.Clear();

            foreach (var item in source.PenetrationRotationTorqueSeries.Zip(source.PenetrationRotationTorqueLegend))
            {
                var clonedSeries = CloneSeries(item.First);
                PenetrationRotationTorqueSeries.Add(clonedSeries);
                PenetrationRotationTorqueLegend.Add(new SeriesViewModel(clonedSeries, item.Second.ColorBrush));
            }
        }

        // Sections are built from the copied analysis after the axes exist, because the step
        // before only replaced the axis arrays.
        CreateTimelineSections(_currentAnalysis);

        // Clone scale limits into cloned axes so the popup opens at the current zoom level.
        var xAxis1Min = source.XAxesChart1?.FirstOrDefault()?.MinLimit;
        var xAxis1Max = source.XAxesChart1?.FirstOrDefault()?.MaxLimit;

        // Limits are reapplied only when both ends are set, leaving an auto-scaled axis
        // auto-scaled. Index 0 exists whenever the source had a first axis, because the clone
        // array matches the source length.
        if (xAxis1Min.HasValue && xAxis1Max.HasValue)
        {
            XAxesChart1[0].MinLimit = xAxis1Min.Value;
            XAxesChart1[0].MaxLimit = xAxis1Max.Value;
        }

        var xAxis2Min = source.XAxesChart2?.FirstOrDefault()?.MinLimit;
        var xAxis2Max = source.XAxesChart2?.FirstOrDefault()?.MaxLimit;

        if (xAxis2Min.HasValue && xAxis2Max.HasValue)
        {
            XAxesChart2[0].MinLimit = xAxis2Min.Value;
            XAxesChart2[0].MaxLimit = xAxis2Max.Value;
        }

        // Limits were changed on axis objects in place, so the arrays are announced again for
        // bindings to pick up the final state.
        OnPropertyChanged(nameof(XAxesChart1));
        OnPropertyChanged(nameof(XAxesChart2));
        OnPropertyChanged(nameof(YAxes1));
        OnPropertyChanged(nameof(YAxes2));
        // Lets the zoom reload command re-check whether it can run now that the zoom and loading
        // state have changed.
        ReloadDataForZoomLevelCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Makes a fresh Axis with only the listed properties copied; any other property keeps its
    /// default. Paints are shared by reference. The Labeler delegate is the source's own, so it
    /// stays tied to the source view model until UpdateXAxisLabeler replaces it.
    /// </summary>
    private static Axis CloneAxis(Axis source)
    {
        var clone = new Axis();

        clone.Name = source.Name;
        clone.NamePaint = source.NamePaint;
        clone.LabelsPaint = source.LabelsPaint;
        clone.TextSize = source.TextSize;
        clone.SeparatorsPaint = source.SeparatorsPaint;
        clone.MinLimit = source.MinLimit;
        clone.MaxLimit = source.MaxLimit;
        clone.MinStep = source.MinStep;
        clone.UnitWidth = source.UnitWidth;
        clone.Position = source.Position;
        clone.IsVisible = source.IsVisible;
        clone.Labeler = source.Labeler;

        return clone;
    }
}
