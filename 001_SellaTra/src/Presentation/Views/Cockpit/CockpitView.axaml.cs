using Avalonia.Controls;
using Avalonia.Interactivity;
using SellaTra.Presentation.ViewModels.Cockpit;

namespace SellaTra.Presentation.Views.Cockpit;

/// <summary>
/// The Cockpit page. Shown: loads the machine's cockpit pages; left: stops and releases the page
/// shown (timers and subscriptions).
/// </summary>
public partial class CockpitView : UserControl
{
    public CockpitView()
    {
        InitializeComponent();
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        if (DataContext is CockpitViewModel vm) _ = vm.LoadAsync();
    }

    protected override void OnUnloaded(RoutedEventArgs e)
    {
        if (DataContext is CockpitViewModel vm) vm.Leave();
        base.OnUnloaded(e);
    }
}
