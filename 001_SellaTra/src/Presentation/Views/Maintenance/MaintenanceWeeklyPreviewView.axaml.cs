using Avalonia.Controls;

namespace SellaTra.Presentation.Views.Maintenance;

/// <summary>
/// The weekly preview tab; bindings expect a MaintenanceWeeklyPreviewViewModel DataContext.
/// </summary>
public partial class MaintenanceWeeklyPreviewView : UserControl
{
    public MaintenanceWeeklyPreviewView() => InitializeComponent();
}
