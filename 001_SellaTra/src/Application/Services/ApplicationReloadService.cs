using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;

namespace SellaTra.Application.Services;

/// <summary>
/// Reloads the application: a new session scope replaces the current one, the main window gets a
/// new view model of the same type from it, and the old scope (with its view models) is disposed.
/// Singletons (sign-in, selection, user state) carry over.
/// </summary>
public class ApplicationReloadService : IApplicationReloadService
{
    private readonly IApplicationSessionService _sessionService;
    private readonly IApplicationReloadState _reloadState;
    private readonly ILogger<ApplicationReloadService> _logger;

    public ApplicationReloadService(IApplicationSessionService sessionService, IApplicationReloadState reloadState, ILogger<ApplicationReloadService> logger)
    {
        _sessionService = sessionService;
        _reloadState = reloadState;
        _logger = logger;
    }

    public async Task ReloadAsync()
    {
        await Dispatcher.UIThread.InvokeAsync(() => _reloadState.BeginReload("Reloading…"));
        try
        {
            // Background priority lets the overlay render before the new view models are built.
            await Dispatcher.UIThread.InvokeAsync(ReplaceScope, DispatcherPriority.Background);
        }
        finally
        {
            await Dispatcher.UIThread.InvokeAsync(_reloadState.EndReload);
        }
    }

    private void ReplaceScope()
    {
        var newScope = _sessionService.CreateSessionScope();
        var oldScope = _sessionService.ReplaceCurrentScope(newScope);

        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime { MainWindow: { } window } &&
            window.DataContext is { } oldViewModel)
        {
            window.DataContext = newScope.ServiceProvider.GetRequiredService(oldViewModel.GetType());
        }

        oldScope?.Dispose();
        _logger.LogInformation("Application reloaded with a new session scope");
    }
}
