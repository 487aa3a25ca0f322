using System.ComponentModel;
using Avalonia.Controls;
using SellaTra.Presentation.ViewModels.Admin;

namespace SellaTra.Presentation.Views.Admin;

/// <summary>
/// The cockpit configuration of a machine. The editor's text cannot be bound, so it is kept in
/// step with <see cref="MachineConfigViewModel.ConfigText"/> here, both ways.
/// </summary>
public partial class MachineConfigView : UserControl
{
    private MachineConfigViewModel? _viewModel;

    public MachineConfigView()
    {
        // Register custom JSON highlighting BEFORE InitializeComponent
        Application.Utilities.JsonHighlighting.EnsureRegistered();

        // The layout loaded here can use the registered JSON highlighting.
        InitializeComponent();
        ConfigEditor.TextChanged += (_, _) =>
        {
            if (_viewModel != null && _viewModel.ConfigText != ConfigEditor.Text) _viewModel.ConfigText = ConfigEditor.Text;
        };
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (_viewModel != null) _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        _viewModel = DataContext as MachineConfigViewModel;
        if (_viewModel == null) return;
        _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        ConfigEditor.Text = _viewModel.ConfigText;
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MachineConfigViewModel.ConfigText) && ConfigEditor.Text != _viewModel!.ConfigText)
            ConfigEditor.Text = _viewModel.ConfigText;
    }
}
