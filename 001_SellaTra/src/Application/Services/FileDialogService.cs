using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using SellaTra.Application.Services.Interfaces;

namespace SellaTra.Application.Services;

/// <summary>
/// Asks for a save path with the platform's save picker (the storage provider of the given top
/// level, or of the main window when none is given).
/// </summary>
public class FileDialogService : IFileDialogService
{
    public async Task<string?> PickSavePathAsync(TopLevel? topLevel, string suggestedFileName)
    {
        topLevel ??= Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop
            ? desktop.MainWindow
            : null;
        if (topLevel is null)
            return null;

        var extension = Path.GetExtension(suggestedFileName).TrimStart('.');
        var file = await topLevel.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            SuggestedFileName = suggestedFileName,
            DefaultExtension = extension,
            ShowOverwritePrompt = true
        });

        // A picked item that is not a local file (e.g. a portal URI) gives null too.
        return file?.TryGetLocalPath();
    }
}
