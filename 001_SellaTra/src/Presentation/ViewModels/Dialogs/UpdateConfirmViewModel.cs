using CommunityToolkit.Mvvm.Input;

namespace SellaTra.Presentation.ViewModels.Dialogs;

/// <summary>
/// The update prompt: shows the two versions and reports the user's choice through DialogClosed
/// (true: download and install, false: later).
/// </summary>
public partial class UpdateConfirmViewModel : ViewModelBase
{
    public string CurrentVersion { get; init; } = string.Empty;

    public string NewVersion { get; init; } = string.Empty;

    public event Action<bool>? DialogClosed;

    [RelayCommand]
    private void Cancel() => DialogClosed?.Invoke(false);

    [RelayCommand]
    private void Confirm() => DialogClosed?.Invoke(true);
}
