/*
 * Declares a notification list with an unread count, async refresh, mark-read and dismiss
 * operations, and events raised when the list or count changes.
 */
using SellaTra.Presentation.Models.Api;

namespace SellaTra.Application.Services.Interfaces
{
    public interface INotificationService
    {
        event EventHandler? NotificationsChanged;
        event EventHandler? UnreadCountChanged;

        IReadOnlyList<NotificationDto> Notifications { get; }
        int UnreadCount { get; }

        Task RefreshAsync();
        Task MarkAsReadAsync(int id);
        Task MarkAllReadAsync();
        Task DismissAsync(int id);
    }
}
