/*
 * Partial-method handlers respond to changes in generated observable properties of the Production
 * view model. They re-raise notifications for dependent properties, refresh command availability,
 * rebuild the timeline sections and resync the graphs window state, and request chart sizing once
 * page loading ends. A first-load routine sets the initial x-axis range of both charts, running
 * from the selected machine's data collection start date up to now. The segment handlers always
 * rebuild sections from the shared _currentAnalysis before syncing the window state.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SellaTra.Presentation.Controls;
using SellaTra.Presentation.Models.Api;
using SellaTra.Presentation.Models.Charts;
using SellaTra.Presentation.Models.Dashboard;
using SellaTra.Presentation.Models.Timeline;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using Velopack;
using LiveChartsCore.SkiaSharpView.VisualElements;
using SellaTra.Presentation.Models.Tags;
using SellaTra.Presentation.Models;
using System.Security.AccessControl;
using System.Text.Json;
using System.Net.Http.Headers;


namespace SellaTra.Presentation.ViewModels.Dashboard;

/// <summary>
/// ViewModel for the Production (TBM) dashboard.
/// Handles data retrieval, chart series updates, and interactions such as zoom and pan.
/// </summary>
public partial class ProductionViewModel : ViewModelBase
{
    #region UI Visibility and Size (onChange methods)
    partial void OnIsPageLoadingChanged(bool value)
    {
        // Only the change to false requests sizing, so the charts are sized once loading finishes.
        // The null-conditional call does nothing when no handler is attached.
        if (value == false)
        {
            RequestInitialChartSizing?.Invoke();
        }
    }

    partial void OnSelectedGraphAggregationModeChart1Changed(GraphAggregationMode value)
    {
        // A change of aggregation mode can change whether the reload command may run, so bound
        // controls are told to query CanExecute again.
        ReloadDataForZoomLevelCommand.NotifyCanExecuteChanged();
    }

    partial void OnSelectedGraphAggregationModeChart2Changed(GraphAggregationMode value)
    {
        ReloadDataForZoomLevelCommand.NotifyCanExecuteChanged();
    }
    #endregion

    #region Timeline segment properties (onChange methods)
    partial void OnShowAdvanceSegmentChart1Changed(bool value)
    {
        // Any visibility toggle rebuilds every section from the current analysis, not just the
        // toggled one. The sync call follows so it sees the rebuilt sections.
        CreateTimelineSections(_currentAnalysis);
        SyncGraphsWindowViewState();
    }
    partial void OnShowRingBuildingSegmentChart1Changed(bool value)
    {
        CreateTimelineSections(_currentAnalysis);
        SyncGraphsWindowViewState();
    }
    partial void OnShowMaintenanceSegmentChart1Changed(bool value)
    {
        CreateTimelineSections(_currentAnalysis);
        SyncGraphsWindowViewState();
    }
    partial void OnShowNoDataAnalyzedSegmentChart1Changed(bool value)
    {
        CreateTimelineSections(_currentAnalysis);
        SyncGraphsWindowViewState();
    }

    partial void OnShowAdvanceSegmentChart2Changed(bool value)
    {
        // Chart 2 toggles take the same path as chart 1, because CreateTimelineSections takes only
        // the analysis and not a chart.
        CreateTimelineSections(_currentAnalysis);
        SyncGraphsWindowViewState();
    }
    partial void OnShowRingBuildingSegmentChart2Changed(bool value)
    {
        CreateTimelineSections(_currentAnalysis);
        SyncGraphsWindowViewState();
    }
    partial void OnShowMaintenanceSegmentChart2Changed(bool value)
    {
        CreateTimelineSections(_currentAnalysis);
        SyncGraphsWindowViewState();
    }
    partial void OnShowNoDataAnalyzedSegmentChart2Changed(bool value)
    {
        CreateTimelineSections(_currentAnalysis);
        SyncGraphsWindowViewState();
    }
    #endregion

    #region XAxis Configuration (onChange methods)
    partial void OnXAxis1DisplayModeChanged(XAxisDisplayMode value)
    {
        // UpdateXAxisLabeler takes no argument, so a mode change on either chart runs the same
        // labeler update.
        UpdateXAxisLabeler();
        SyncGraphsWindowViewState();
    }

    partial void OnXAxis2DisplayModeChanged(XAxisDisplayMode value)
    {
        UpdateXAxisLabeler();
        SyncGraphsWindowViewState();
    }
    #endregion

    #region Segment Colors (onChange methods)
    partial void OnAdvanceSegmentColorHexChanged(string value)
    {
        // Only the hex string changes here, so the paired Color and Brush properties are notified
        // so that their bindings read them again.
        OnPropertyChanged(nameof(AdvanceSegmentColor));
        OnPropertyChanged(nameof(AdvanceSegmentBrush));
    }

    partial void OnRingBuildingSegmentColorHexChanged(string value)
    {
        OnPropertyChanged(nameof(RingBuildingSegmentColor));
        OnPropertyChanged(nameof(RingBuildingSegmentBrush));
    }

    partial void OnMaintenanceSegmentColorHexChanged(string value)
    {
        OnPropertyChanged(nameof(MaintenanceSegmentColor));
        OnPropertyChanged(nameof(MaintenanceSegmentBrush));
    }

    partial void OnStandstillSegmentColorHexChanged(string value)
    {
        OnPropertyChanged(nameof(StandstillSegmentColor));
        OnPropertyChanged(nameof(StandstillSegmentBrush));
    }

    partial void OnNoDataSegmentColorHexChanged(string value)
    {
        OnPropertyChanged(nameof(NoDataSegmentColor));
        OnPropertyChanged(nameof(NoDataSegmentBrush));
    }
    #endregion

    /// <summary>
    /// Asynchronous method to update on the first page load, which cannot be done within the InitializeAsync method,
    /// because the datasouce is not ready at this position.
    /// </summary>
    protected override async void UpdateOnFirstPageLoadAsync()
    {
        #region Update Presentation Properties
        // The method is async void, so an exception left to escape would not reach any caller.
        // Failures are logged instead.
        try
        {
            // Attempt to retrieve configuration
            TBM? currentTbm = _projectMachineContext.SelectedMachine is { } model
                ? CreateTbmFromDto(model)
                : null;

            // This is null when no machine is selected or the machine has no start date. In that
            // case both axes keep their existing limits.
            DateTime? dataStartDate = currentTbm?.DataCollectionStartDate;

            // Safely verify that the start date is not null.
            if (dataStartDate.HasValue)
            {
                // The axis limits are set in DateTime ticks. For example, a start date one day
                // before now gives a span of 864,000,000,000 ticks, which is 86,400 s × 10,000,000
                // ticks per second.
                XAxesChart1[0].MinLimit = dataStartDate.Value.Ticks;

                XAxesChart2[0].MinLimit = dataStartDate.Value.Ticks;
                // DateTime.Now is read again for each MaxLimit and for the log entry, so these
                // values can differ by a few ticks.
                XAxesChart1[0].MaxLimit = DateTime.Now.Ticks;

                XAxesChart2[0].MaxLimit = DateTime.Now.Ticks;

                // The log records the DateTime values rather than the tick numbers stored on the
                // axes.
                _logger.LogInformation(
                    "XAxes limits set: MinLimit={MinLimit}, MaxLimit={MaxLimit}",
                    dataStartDate.Value,
                    DateTime.Now);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error initializing XAxes limits with DataCollectionStartDate");
        }
        #endregion
    }
}
