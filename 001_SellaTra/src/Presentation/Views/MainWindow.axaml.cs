/*
 * Main window that, once built, starts a background update check on Windows, Linux and macOS, and
 * closes every other desktop window when it closes. The update check reads the user's update
 * channel from configuration, falling back to the default on any failure, and asks Velopack for a
 * newer release. It then shows an in-window dialog inside an overlay panel and awaits the user's
 * choice. Only on acceptance does it download, apply and restart, and any failure is logged rather
 * than thrown.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Views.Dialogs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace SellaTra.Presentation.Views;

public partial class MainWindow : Window
{
    private readonly ILogger<MainWindow> _logger;

    public MainWindow()
    {
        // GetRequiredService throws if no logger is registered, so the window cannot be
        // constructed without one.
        _logger = App.CurrentServices.GetRequiredService<ILogger<MainWindow>>();
        InitializeComponent();

        // Handle closing event to close all child windows
        Closing += OnClosing;

        // Check for updates on startup
        if (OperatingSystem.IsWindows() || OperatingSystem.IsLinux() || OperatingSystem.IsMacOS())
        {
            // The task is discarded, so the constructor returns at once; CheckForUpdatesAsync
            // catches its own exceptions so they are logged rather than lost.
            _ = CheckForUpdatesAsync();
        }
    }

    private void OnClosing(object? sender, WindowClosingEventArgs e)
    {
        // Close all child windows
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return;

        // Close all windows except the main window
        var childWindows = desktop.Windows.Where(window => window != sender as Window).ToList();

        // The windows are first copied into a list so the loop does not enumerate desktop.Windows
        // while Close calls may change it.
        foreach (var window in childWindows)
        {
            window.Close();
        }
    }


    /// <summary>
    /// Checks for updates from the configured update server
    /// </summary>
    private async Task CheckForUpdatesAsync()
    {
        try
        {
            const string baseUrl = "https://updates.example";
            // A null channel lets Velopack use its default channel.
            var configuredChannel = await GetConfiguredUpdateChannelAsync();
            _logger.LogInformation("Checking for updates: baseUrl={BaseUrl}, channel={Channel}", baseUrl, configuredChannel ?? "(default)");

            // Allowing downgrades lets the target release be older than the installed one, for
            // example after switching to another channel.
            var mgr = new Velopack.UpdateManager(baseUrl, new Velopack.UpdateOptions
            {
                ExplicitChannel = configuredChannel,
                AllowVersionDowngrade = true  // 指定バージョンへのロールバックを許可
            });
            // A null result means no update is available, and nothing is shown.
            var updateInfo = await mgr.CheckForUpdatesAsync();

            if (updateInfo != null)
            {
                // 更新確認ポップアップを表示
                var currentVersion = updateInfo.BaseRelease?.Version.ToString() ?? "v0";
                var newVersion = updateInfo.TargetFullRelease.Version.ToString();

                var shouldUpdate = await ShowUpdatePopupAsync(currentVersion, newVersion);

                if (shouldUpdate)
                {
                    // The download completes before ApplyUpdatesAndRestart applies the update and
                    // restarts the app.
                    await mgr.DownloadUpdatesAsync(updateInfo);
                    mgr.ApplyUpdatesAndRestart(updateInfo);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to check for updates");
        }
    }

    private static async Task<string?> GetConfiguredUpdateChannelAsync()
    {
        try
        {
            var configService = App.CurrentServices.GetRequiredService<IConfigurationService>();
            var userState = await configService.GetUserStateAsync();
            return userState.UserPreferences.Settings.UpdateChannel;
        }
        catch
        {
            // 設定が取得できない場合は既定のチャンネルを利用する
            return null;
        }
    }

    /// <summary>
    /// Shows update popup and returns user choice
    /// </summary>
    private Task<bool> ShowUpdatePopupAsync(string currentVersion, string newVersion)
    {
        // The returned task stays pending until the dialog raises DialogClosed, which turns the
        // event into an awaitable result.
        var tcs = new TaskCompletionSource<bool>();

        var updateDialog = new UpdateDialog(currentVersion, newVersion);

        // This assumes the window contains a Panel named PopupOverlay; otherwise the null-forgiven
        // value makes the Children calls below throw.
        var overlay = this.FindControl<Panel>("PopupOverlay")!;

        // DialogClosedイベントのハンドラ
        updateDialog.ViewModel.DialogClosed += result =>
        {
            overlay.Children.Remove(updateDialog);
            // TrySetResult ignores repeated closes, so only the first result counts.
            tcs.TrySetResult(result);
        };

        // The dialog is added after the handler is attached, so a close can never be missed.
        overlay.Children.Add(updateDialog);

        return tcs.Task;
    }
}
