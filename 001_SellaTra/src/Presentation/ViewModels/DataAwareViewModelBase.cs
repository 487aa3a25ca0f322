using Microsoft.Extensions.Logging;
using SellaTra.Application.Messages;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;

namespace SellaTra.Presentation.ViewModels;

/// <summary>
/// Base class of view models that load backend data: loads once sign-in and connection allow it,
/// and receives <see cref="RefreshDataMessage"/>s.
/// </summary>
public abstract class DataAwareViewModelBase : ViewModelBase
{
    private readonly ILogger _logger;
    private readonly AuthenticationStateManager _authStateManager;
    private readonly INavigationMessenger _navigationMessenger;
    private bool _couldLoadData;

    protected DataAwareViewModelBase(ILogger logger, AuthenticationStateManager authStateManager, INavigationMessenger navigationMessenger)
    {
        _logger = logger;
        _authStateManager = authStateManager;
        _navigationMessenger = navigationMessenger;
        _couldLoadData = authStateManager.CanLoadData;
        _authStateManager.StateChanged += OnAuthenticationStateChanged;
        _navigationMessenger.RegisterRefresh(this, OnRefreshDataMessageCoreAsync);
    }

    /// <summary>
    /// Loads the view model's data; runs when <see cref="AuthenticationStateManager.CanLoadData"/> turns true.
    /// </summary>
    protected abstract Task LoadDataCoreAsync();

    /// <summary>
    /// Handles a refresh request sent through the navigation messenger.
    /// </summary>
    protected virtual Task OnRefreshDataMessageCoreAsync(RefreshDataMessage message) => Task.CompletedTask;

    private async void OnAuthenticationStateChanged()
    {
        var canLoadData = _authStateManager.CanLoadData;
        var becameAvailable = canLoadData && !_couldLoadData;
        _couldLoadData = canLoadData;
        if (!becameAvailable) return;

        try
        {
            await LoadDataCoreAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Loading data after the authentication state changed failed");
        }
    }

    public override void Dispose()
    {
        _authStateManager.StateChanged -= OnAuthenticationStateChanged;
        _navigationMessenger.UnregisterRefresh(this);
        base.Dispose();
    }
}
