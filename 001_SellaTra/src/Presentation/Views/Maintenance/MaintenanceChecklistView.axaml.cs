using Avalonia.Controls;
using Avalonia.Interactivity;
using SellaTra.Presentation.ViewModels.Maintenance;

namespace SellaTra.Presentation.Views.Maintenance;

/// <summary>
/// The maintenance checklist page; each time it is shown it loads the selected machine's checklist.
/// </summary>
public partial class MaintenanceChecklistView : UserControl
{
    public MaintenanceChecklistView() => InitializeComponent();

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        if (DataContext is MaintenanceChecklistViewModel viewModel && viewModel.LoadCommand.CanExecute(null))
            viewModel.LoadCommand.Execute(null);
    }
}
