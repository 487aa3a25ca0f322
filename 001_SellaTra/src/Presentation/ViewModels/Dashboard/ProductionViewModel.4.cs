using System.Diagnostics;
using System.Web;
using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SellaTra.Core.Events;
using SellaTra.Core.Services;
using SellaTra.Presentation.Models.Charts;
using SellaTra.Presentation.Models.Configuration;
using SellaTra.Presentation.Models.Dashboard;
using SellaTra.Presentation.Models.DTOs;
using SellaTra.Presentation.ViewModels;
using SellaTra.Presentation.Views.Controls;
using SellaTra.Presentation.Views.Windows;
using LiveChartsCore;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.VisualElements;
using SkiaSharp;
using System.Diagnostics.CodeAnalysis;

namespace SellaTra.Presentation.ViewModels.Dashboard
{
    /// <summary>
    /// ViewModel for the Production Dashboard, handling data fetching,
    /// aggregation, and preparation for display.
    /// </summary>
    public partial class ProductionViewModel : ViewModelBase
    {
        #region Observable Properties
        /// <summary>
        /// Starts true. Each change also raises PropertyChanged for CanExportCsv and
        /// CanOpenGraphsWindow, so bindings on those re-read them. A property reading this flag is
        /// only refreshed if it is listed here.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanExportCsv))]
        [NotifyPropertyChangedFor(nameof(CanOpenGraphsWindow))]
        private bool _isChart2Loading = true;

        /// <summary>
        /// Starts true, so the page counts as loading before any data arrives. It notifies the same
        /// two dependents as the chart flag above.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanExportCsv))]
        [NotifyPropertyChangedFor(nameof(CanOpenGraphsWindow))]
        private bool _isPageLoading = true;

        /// <summary>
        /// Kept apart from IsPageLoading, so nothing here keeps the two flags opposite.
        /// </summary>
        [ObservableProperty]
        private bool _isPageLoaded = false;

        [ObservableProperty]
        private bool _initialChartHeightApplied = false;

        [ObservableProperty]
        private string _loadingMessage = "Loading page...";

        [ObservableProperty]
        private string _productionTitle = "Process data...";

        /// <summary>
        /// Null until summary data is set, so bindings must handle null.
        /// </summary>
        [ObservableProperty]
        private PercentageBarData? _productionAnalysisData = null;

        // Settings Flyout Properties
        [ObservableProperty]
        private bool _isSetting1Open = false;
        [ObservableProperty]
        private bool _isSetting2Open = false;

        // Chart Settings
        [ObservableProperty]
        private GraphAggregationMode _selectedGraphAggregationModeChart1;
        [ObservableProperty]
        private GraphAggregationMode _selectedGraphAggregationModeChart2;

        [ObservableProperty]
        private int _graphAggregationTimeChart1;
        [ObservableProperty]
        private int _graphAggregationTimeChart2;

        [ObservableProperty]
        private int _targetDataPointsChart1;
        [ObservableProperty]
        private int _targetDataPointsChart2;

        [ObservableProperty]
        private bool _showAdvanceSegmentChart1;
        [ObservableProperty]
        private bool _showRingBuildingSegmentChart1;
        [ObservableProperty]
        private bool _showMaintenanceSegmentChart1;
        [ObservableProperty]
        private bool _showNoDataAnalyzedSegmentChart1;

        [ObservableProperty]
        private bool _showAdvanceSegmentChart2;
        [ObservableProperty]
        private bool _showRingBuildingSegmentChart2;
        [ObservableProperty]
        private bool _showMaintenanceSegmentChart2;
        [ObservableProperty]
        private bool _showNoDataAnalyzedSegmentChart2;

        [ObservableProperty]
        private XAxisDisplayMode _xAxis1DisplayMode;
        [ObservableProperty]
        private XAxisDisplayMode _xAxis2DisplayMode;

        // Segment Colors
        [ObservableProperty]
        private string _advanceSegmentColorHex;
        [ObservableProperty]
        private string _ringBuildingSegmentColorHex;
        [ObservableProperty]
        private string _maintenanceSegmentColorHex;
        [ObservableProperty]
        private string _standstillSegmentColorHex;
        [ObservableProperty]
        private string _noDataSegmentColorHex;
        #endregion
    }
}
