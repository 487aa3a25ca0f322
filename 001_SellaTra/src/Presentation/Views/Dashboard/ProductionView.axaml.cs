using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using SellaTra.Presentation.ViewModels.Dashboard;

namespace SellaTra.Presentation.Views.Dashboard;

/// <summary>
/// The Production page (also the content of ProductionGraphsWindow): two charts whose zoom and
/// hover marker follow each other through the view model.
/// </summary>
public partial class ProductionView : UserControl
{
    /// <summary>
    /// Height taken by the toolbar and the two legend rows when the charts are first sized.
    /// </summary>
    private const double ChromeHeight = 150;

    private ProductionViewModel? _viewModel;
    private Axis? _xAxis1;
    private Axis? _xAxis2;

    public ProductionView()
    {
        InitializeComponent();

        foreach (var chart in new[] { Chart1, Chart2 })
        {
            chart.PointerMoved += Chart_OnPointerMoved;
            chart.PointerExited += Chart_OnPointerExited;
        }
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        if (_viewModel != null)
        {
            _viewModel.PropertyChanged -= ViewModel_OnPropertyChanged;
            _viewModel.RequestInitialChartSizing = null;
        }

        _viewModel = DataContext as ProductionViewModel;

        if (_viewModel != null)
        {
            _viewModel.PropertyChanged += ViewModel_OnPropertyChanged;
            _viewModel.RequestInitialChartSizing = ApplyInitialChartSizingAsync;
        }

        HookXAxes();
        base.OnDataContextChanged(e);
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        _ = ApplyInitialChartSizingAsync();
    }

    private void ViewModel_OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(ProductionViewModel.XAxesChart1) or nameof(ProductionViewModel.XAxesChart2))
            HookXAxes();
    }

    /// <summary>
    /// Follows the first X axis of each chart, so a zoom or pan on one chart is copied to the
    /// other (the view model's axis arrays can be replaced, e.g. in the graphs window).
    /// </summary>
    private void HookXAxes()
    {
        if (_xAxis1 != null) _xAxis1.PropertyChanged -= XAxis_OnPropertyChanged;
        if (_xAxis2 != null) _xAxis2.PropertyChanged -= XAxis_OnPropertyChanged;

        _xAxis1 = _viewModel?.XAxesChart1?.FirstOrDefault();
        _xAxis2 = _viewModel?.XAxesChart2?.FirstOrDefault();

        if (_xAxis1 != null) _xAxis1.PropertyChanged += XAxis_OnPropertyChanged;
        if (_xAxis2 != null) _xAxis2.PropertyChanged += XAxis_OnPropertyChanged;
    }

    private void XAxis_OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (_viewModel == null || _xAxis1 == null || _xAxis2 == null) return;
        if (e.PropertyName is not (nameof(Axis.MinLimit) or nameof(Axis.MaxLimit))) return;

        var source = ReferenceEquals(sender, _xAxis1) ? _xAxis1 : _xAxis2;
        var target = ReferenceEquals(source, _xAxis1) ? _xAxis2 : _xAxis1;
        _viewModel.SyncZoomBetweenCharts(source, target);

        if (source.MinLimit is { } min && source.MaxLimit is { } max && min < max)
            _viewModel.UpdateZoomLevel(new DateTime((long)min), new DateTime((long)max));
    }

    private void Chart_OnPointerMoved(object? sender, PointerEventArgs e)
    {
        // Until the chart's first draw (e.g. a window just opened under the pointer) it has no axes to scale by.
        if (_viewModel == null || sender is not CartesianChart chart || ((ICartesianChartView)chart).Core.XAxes.Length == 0) return;

        var position = e.GetPosition(chart);
        var at = chart.ScalePixelsToData(new LvcPointD(position.X, position.Y), 0, 0);
        var next = chart.ScalePixelsToData(new LvcPointD(position.X + 1, position.Y), 0, 0);
        if (double.IsNaN(at.X) || at.X < DateTime.MinValue.Ticks || at.X > DateTime.MaxValue.Ticks) return;

        var hoverTime = new DateTime((long)at.X);
        _viewModel.SetHoverX(hoverTime, Math.Abs(next.X - at.X));
        _viewModel.UpdateHoverText(hoverTime);
    }

    private void Chart_OnPointerExited(object? sender, PointerEventArgs e)
    {
        if (_viewModel == null) return;

        _viewModel.SetHoverX(null, 0);
        _viewModel.UpdateHoverText(null);
    }

    private async void ExportCsvButton_OnClick(object? sender, RoutedEventArgs e)
    {
        if (_viewModel == null || TopLevel.GetTopLevel(this) is not { } topLevel) return;

        await _viewModel.ExportGraphsAsync(topLevel);
    }

    /// <summary>
    /// Splits the page's height between the two charts once, when the page first has a size.
    /// </summary>
    private Task ApplyInitialChartSizingAsync()
    {
        if (_viewModel == null || _viewModel.InitialChartHeightApplied || Bounds.Height <= ChromeHeight)
            return Task.CompletedTask;

        var chartHeight = (Bounds.Height - ChromeHeight) / 2;
        _viewModel.Chart1Height = chartHeight;
        _viewModel.Chart2Height = chartHeight;
        _viewModel.InitialChartHeightApplied = true;
        return Task.CompletedTask;
    }
}
