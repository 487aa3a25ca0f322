using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;

namespace SellaTra.Application.Utilities;

/// <summary>
/// Opens links (tel:, https:) and folders with the operating system's handler, through the main
/// window's launcher.
/// </summary>
public static class ExternalLauncher
{
    /// <summary>
    /// False when there is no main window or the system could not open the address.
    /// </summary>
    public static async Task<bool> OpenUriAsync(Uri uri)
    {
        var launcher = GetTopLevel()?.Launcher;
        return launcher is not null && await launcher.LaunchUriAsync(uri);
    }

    /// <summary>
    /// Creates the folder when missing, then shows it in the file manager.
    /// </summary>
    public static async Task<bool> OpenFolderAsync(string path)
    {
        Directory.CreateDirectory(path);
        var launcher = GetTopLevel()?.Launcher;
        return launcher is not null && await launcher.LaunchDirectoryInfoAsync(new DirectoryInfo(path));
    }

    private static TopLevel? GetTopLevel()
        => Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop
            ? desktop.MainWindow
            : null;
}
