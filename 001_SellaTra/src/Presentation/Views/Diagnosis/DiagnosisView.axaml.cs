using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using SellaTra.Presentation.ViewModels.Diagnosis;

namespace SellaTra.Presentation.Views.Diagnosis;

/// <summary>
/// The Diagnosis page. Shown: loads the release conditions and starts the polling; left: stops
/// it and disposes the rows. A click on a light opens the row's tag details.
/// </summary>
public partial class DiagnosisView : UserControl
{
    public DiagnosisView()
    {
        InitializeComponent();
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        if (DataContext is DiagnosisViewModel vm) _ = vm.LoadAsync();
    }

    protected override void OnUnloaded(RoutedEventArgs e)
    {
        if (DataContext is DiagnosisViewModel vm) _ = vm.LeaveAsync();
        base.OnUnloaded(e);
    }

    private void OnLevelLightPressed(object? sender, PointerPressedEventArgs e)
    {
        if ((sender as Control)?.DataContext is LevelDataViewModel row) row.GetTagDetailPopup();
    }

    private void OnIoLightPressed(object? sender, PointerPressedEventArgs e)
    {
        if ((sender as Control)?.DataContext is IoViewModel row) row.GetTagDetailPopup();
    }
}
