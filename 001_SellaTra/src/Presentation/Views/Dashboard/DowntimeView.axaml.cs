using Avalonia.Controls;

namespace SellaTra.Presentation.Views.Dashboard;

/// <summary>
/// Interaction logic for DowntimeView.axaml
/// </summary>
public partial class DowntimeView : UserControl
{
    /// <summary>
    /// Builds the markup tree; bindings expect a DowntimeViewModel DataContext.
    /// </summary>
    public DowntimeView() => InitializeComponent();
}
