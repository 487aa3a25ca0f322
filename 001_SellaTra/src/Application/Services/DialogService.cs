/*
 * Opens the confirm dialog and the unsaved-changes dialog as modal windows owned by the desktop
 * main window, and returns the answer the dialog closes with. Each call builds a new dialog, sets
 * its texts (and, for the confirm dialog, its optional brushes), then awaits ShowDialog. Without a
 * classic desktop lifetime or a main window, nothing is shown and the call returns its refusing
 * answer at once.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.ViewModels.Dialogs;
using SellaTra.Presentation.Views.Dialogs;
using SellaTra.Presentation.Views.Maintenance;

namespace SellaTra.Application.Services;

/// <summary>
/// Shows <see cref="ConfirmDialog"/> and <see cref="UnsavedChangesDialog"/> modally over the main window.
/// </summary>
public class DialogService : IDialogService
{
    public async Task<bool> ConfirmAsync(string title, string message, string ok = "OK", string cancel = "Cancel",
        IBrush? background = null, IBrush? buttonBackground = null, IBrush? textColor = null)
    {
        // Without a main window there is nothing to be modal over: the answer is "no".
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime { MainWindow: { } owner })
            return false;

        var dialog = new ConfirmDialog();
        dialog.Configure(title, message, ok, cancel, background, buttonBackground, textColor);
        return await dialog.ShowDialog<bool>(owner);
    }

    public async Task<UnsavedChangesDialogResult> AskUnsavedChangesAsync(string title, string message, string save, string discard, string cancel)
    {
        // The owner check is the same as in ConfirmAsync. Without an owner the answer is Cancel
        // rather than Save or Discard.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime { MainWindow: { } owner })
            return UnsavedChangesDialogResult.Cancel;

        var dialog = new UnsavedChangesDialog();
        dialog.Configure(title, message, save, discard, cancel);
        return await dialog.ShowDialog<UnsavedChangesDialogResult>(owner);
    }
}
