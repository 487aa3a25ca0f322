using Avalonia.Controls;

namespace SellaTra.Presentation.Views.Dashboard;

/// <summary>
/// Interaction logic for ProjectOverviewView.axaml
/// </summary>
public partial class ProjectOverviewView : UserControl
{
    /// <summary>
    /// Builds the markup tree; bindings expect a ProjectOverviewViewModel DataContext.
    /// </summary>
    public ProjectOverviewView() => InitializeComponent();
}
