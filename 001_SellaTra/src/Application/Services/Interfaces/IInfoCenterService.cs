using SellaTra.Application.Messages.InfoCenter;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Single source of truth for in-app informational messages.
    /// Each category (License / Machine / App) is stored independently so producers
    /// cannot accidentally overwrite each other.
    /// </summary>
    public interface IInfoCenterService
    {
        /// <summary>
        /// Add a new message. If a message with the same Id already exists, it is replaced.
        /// Publishing a message that already exists is idempotent.
        /// </summary>
        void Publish(InfoMessage message);

        /// <summary>
        /// Mark a single message as read. No-op if the message does not exist.
        /// </summary>
        void MarkAsRead(Guid id);

        /// <summary>
        /// Mark all messages (optionally restricted to a category) as read.
        /// </summary>
        void MarkAllAsRead(InfoCategory? category = null);

        /// <summary>
        /// Remove a single message entirely. No-op if the message does not exist.
        /// </summary>
        void Dismiss(Guid id);

        /// <summary>
        /// Remove all messages (optionally restricted to a category).
        /// </summary>
        void Clear(InfoCategory? category = null);

        /// <summary>
        /// Snapshot the current messages, optionally filtered to a single category.
        /// Newest first.
        /// </summary>
        IReadOnlyList<InfoMessage> GetAll(InfoCategory? category = null);

        /// <summary>
        /// Total unread count across every category.
        /// </summary>
        int TotalUnread { get; }

        /// <summary>
        /// Unread count for a single category.
        /// </summary>
        int GetUnreadCount(InfoCategory category);

        /// <summary>
        /// Raised whenever the message set changes (publish, dismiss, clear, restore).
        /// </summary>
        event EventHandler MessagesChanged;

        /// <summary>
        /// Raised whenever the unread counters change (read, dismiss, clear). Convenient
        /// for lightweight UI bindings that only need the counts.
        /// </summary>
        event EventHandler CountsChanged;
    }
}
