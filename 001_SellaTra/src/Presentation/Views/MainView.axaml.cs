/*
 * Code-behind for the main view that, when the settings split view's pane closes, tells the bound
 * main view model to close its settings pane.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using SellaTra.Presentation.ViewModels;

namespace SellaTra.Presentation.Views;

public partial class MainView : UserControl
{
    public MainView()
    {
        InitializeComponent();
    }

    public void SettingsSplitView_OnPaneClosed(object sender, RoutedEventArgs e)
    {
        // Does nothing unless the DataContext is a MainViewModel.
        if (DataContext is MainViewModel viewModel)
        {
            viewModel.CloseSettingsPane();
        }
    }
}
