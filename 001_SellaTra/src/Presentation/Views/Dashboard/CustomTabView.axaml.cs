using Avalonia.Controls;

namespace SellaTra.Presentation.Views.Dashboard;

/// <summary>
/// A custom tab page (DataContext CustomTabViewModel): its graphs, one GraphPanel each.
/// </summary>
public partial class CustomTabView : UserControl
{
    public CustomTabView()
    {
        InitializeComponent();
    }
}
