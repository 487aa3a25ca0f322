using Avalonia.Controls;
using Avalonia.Input;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel.Sketches;
using SellaTra.Presentation.ViewModels.Dashboard;

namespace SellaTra.Presentation.Views.Dashboard;

/// <summary>
/// One graph of a custom tab (DataContext GraphViewModel): header, legend toggles, chart. The
/// pointer over the chart is reported to the graph as a time, for the hover kept in step.
/// </summary>
public partial class GraphPanel : UserControl
{
    public GraphPanel()
    {
        InitializeComponent();
        Chart.PointerMoved += OnChartPointerMoved;
        Chart.PointerExited += (_, _) => (DataContext as GraphViewModel)?.ReportHover(null, 0);
    }

    private void OnChartPointerMoved(object? sender, PointerEventArgs e)
    {
        // Until the chart's first draw (e.g. a window just opened under the pointer) it has no axes to scale by.
        if (DataContext is not GraphViewModel graph || ((ICartesianChartView)Chart).Core.XAxes.Length == 0)
        {
            return;
        }

        var position = e.GetPosition(Chart);
        var at = Chart.ScalePixelsToData(new LvcPointD(position.X, position.Y));
        var next = Chart.ScalePixelsToData(new LvcPointD(position.X + 1, position.Y));
        if (double.IsNaN(at.X) || at.X < DateTime.MinValue.Ticks || at.X > DateTime.MaxValue.Ticks)
        {
            return;
        }

        graph.ReportHover(new DateTime((long)at.X), Math.Abs(next.X - at.X));
    }
}
