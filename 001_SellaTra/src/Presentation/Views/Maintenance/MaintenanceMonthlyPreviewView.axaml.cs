using Avalonia.Controls;

namespace SellaTra.Presentation.Views.Maintenance;

/// <summary>
/// The monthly preview tab; bindings expect a MaintenanceMonthlyPreviewViewModel DataContext.
/// </summary>
public partial class MaintenanceMonthlyPreviewView : UserControl
{
    public MaintenanceMonthlyPreviewView() => InitializeComponent();
}
