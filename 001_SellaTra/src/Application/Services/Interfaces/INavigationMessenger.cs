using SellaTra.Application.Messages;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Service for publishing and subscribing to navigation messages between decoupled components
    /// </summary>
    public interface INavigationMessenger
    {
        /// <summary>
        /// Publishes a navigation message to all registered handlers
        /// </summary>
        void Send(NavigationMessage message);

        /// <summary>
        /// Registers a handler to receive navigation messages
        /// </summary>
        void Register<TMessage>(object recipient, Action<TMessage> handler) where TMessage : NavigationMessage;

        /// <summary>
        /// Unregisters a handler from receiving navigation messages
        /// </summary>
        void Unregister<TMessage>(object recipient) where TMessage : NavigationMessage;

        /// <summary>
        /// Publishes a refresh data message to all registered handlers
        /// </summary>
        void SendRefresh(RefreshDataMessage message);

        /// <summary>
        /// Registers a handler to receive refresh data messages (async)
        /// </summary>
        void RegisterRefresh(object recipient, Func<RefreshDataMessage, Task> handler);

        /// <summary>
        /// Unregisters a refresh handler
        /// </summary>
        void UnregisterRefresh(object recipient);
    }
}
