using Avalonia.Controls;

namespace SellaTra.Presentation.Views.Dashboard;

/// <summary>
/// Window showing the Production charts on their own; its DataContext is the
/// ProductionGraphsWindowViewModel the Production page creates and keeps in sync.
/// </summary>
public partial class ProductionGraphsWindow : Window
{
    public ProductionGraphsWindow()
    {
        InitializeComponent();
    }
}
