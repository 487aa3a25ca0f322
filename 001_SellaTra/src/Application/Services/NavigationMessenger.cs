/*
 * Wraps one WeakReferenceMessenger owned by this service for navigation and refresh messages.
 * Register adapts a plain handler to the toolkit's recipient-and-message callback. The toolkit
 * holds recipients weakly, so a recipient that has been collected stops receiving. For refresh
 * messages the callback starts RunAsync and returns at once, so SendRefresh does not wait for
 * handlers, and an exception from a handler ends in the log rather than at the sender.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Messages;
using SellaTra.Application.Services.Interfaces;

namespace SellaTra.Application.Services;

/// <summary>
/// In-process messenger (a private toolkit WeakReferenceMessenger): a recipient registers once per
/// message type; a refresh handler runs without being awaited and its failure is logged.
/// </summary>
public class NavigationMessenger : INavigationMessenger
{
    private readonly IMessenger _messenger = new WeakReferenceMessenger();
    private readonly ILogger<NavigationMessenger> _logger;

    public NavigationMessenger(ILogger<NavigationMessenger> logger)
    {
        _logger = logger;
    }

    public void Send(NavigationMessage message) => _messenger.Send(message);

    public void Register<TMessage>(object recipient, Action<TMessage> handler) where TMessage : NavigationMessage =>
        _messenger.Register<object, TMessage>(recipient, (_, message) => handler(message));

    public void Unregister<TMessage>(object recipient) where TMessage : NavigationMessage =>
        _messenger.Unregister<TMessage>(recipient);

    public void SendRefresh(RefreshDataMessage message) => _messenger.Send(message);

    /// <summary>
    /// The discard drops the task so delivery stays synchronous; failures are caught inside
    /// RunAsync.
    /// </summary>
    public void RegisterRefresh(object recipient, Func<RefreshDataMessage, Task> handler) =>
        _messenger.Register<object, RefreshDataMessage>(recipient, (_, message) => _ = RunAsync(handler, message));

    public void UnregisterRefresh(object recipient) => _messenger.Unregister<RefreshDataMessage>(recipient);

    private async Task RunAsync(Func<RefreshDataMessage, Task> handler, RefreshDataMessage message)
    {
        try
        {
            await handler(message);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Refresh handler failed for {RefreshType}", message.RefreshType);
        }
    }
}
