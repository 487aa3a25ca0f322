/*
 * Keeps the info centre's messages in memory, grouped by category and keyed by id, with every read
 * and write under one lock. Each mutation goes through Change, which counts unread messages before
 * and after it and raises the events once the lock is left, so a handler can call back into the
 * service without blocking. Messages are handled as records: marking one read stores a copy in
 * place of the old instance.
 */
using SellaTra.Application.Messages.InfoCenter;
using SellaTra.Application.Services.Interfaces;

namespace SellaTra.Application.Services;

/// <summary>
/// The info centre's messages, in memory, one store per category. Events are raised after the
/// change, outside the lock, and only when something changed.
/// </summary>
public class InfoCenterService : IInfoCenterService
{
    private readonly object _sync = new();
    /// <summary>
    /// A store is created up front for every category value, so _messages[category] never misses a
    /// key.
    /// </summary>
    private readonly Dictionary<InfoCategory, Dictionary<Guid, InfoMessage>> _messages =
        Enum.GetValues<InfoCategory>().ToDictionary(c => c, _ => new Dictionary<Guid, InfoMessage>());

    public event EventHandler? MessagesChanged;
    public event EventHandler? CountsChanged;

    public int TotalUnread
    {
        get
        {
            lock (_sync) return _messages.Values.Sum(CountUnread);
        }
    }

    public void Publish(InfoMessage message)
    {
        ArgumentNullException.ThrowIfNull(message);
        Change(() =>
        {
            var store = _messages[message.Category];
            // Publishing a message equal by record equality changes nothing and raises no event. A
            // different message with the same id replaces the stored one.
            if (store.TryGetValue(message.Id, out var existing) && existing == message) return false;
            store[message.Id] = message;
            return true;
        });
    }

    public void MarkAsRead(Guid id) =>
        Change(() => MarkRead(_messages.Values.Where(s => s.ContainsKey(id)), m => m.Id == id));

    public void MarkAllAsRead(InfoCategory? category = null) =>
        Change(() => MarkRead(Stores(category), _ => true));

    /// <summary>
    /// Removes the id from every category store. The result is true when any store held it.
    /// </summary>
    public void Dismiss(Guid id) =>
        Change(() => _messages.Values.Aggregate(false, (removed, store) => store.Remove(id) | removed));

    public void Clear(InfoCategory? category = null) =>
        Change(() =>
        {
            var any = false;
            foreach (var store in Stores(category))
            {
                // Recorded before clearing, so clearing stores that were already empty reports no
                // change.
                any |= store.Count > 0;
                store.Clear();
            }
            return any;
        });

    public IReadOnlyList<InfoMessage> GetAll(InfoCategory? category = null)
    {
        lock (_sync)
        {
            // Returns the selected categories newest first, as a new list that callers can keep
            // after the lock is released.
            return Stores(category).SelectMany(s => s.Values).OrderByDescending(m => m.Timestamp).ToList();
        }
    }

    public int GetUnreadCount(InfoCategory category)
    {
        lock (_sync) return CountUnread(_messages[category]);
    }

    private IEnumerable<Dictionary<Guid, InfoMessage>> Stores(InfoCategory? category) =>
        category is { } c ? new[] { _messages[c] } : _messages.Values;

    private static int CountUnread(Dictionary<Guid, InfoMessage> store) => store.Values.Count(m => !m.IsRead);

    private static bool MarkRead(IEnumerable<Dictionary<Guid, InfoMessage>> stores, Func<InfoMessage, bool> match)
    {
        var any = false;
        foreach (var store in stores)
        {
            // ToList takes a snapshot because the loop writes back into the same dictionary, which
            // would break a live enumeration.
            foreach (var message in store.Values.Where(m => !m.IsRead && match(m)).ToList())
            {
                store[message.Id] = message with { IsRead = true };
                any = true;
            }
        }
        return any;
    }

    /// <summary>
    /// Runs <paramref name="change"/> under the lock; MessagesChanged follows a change of the
    /// message set or of a message, CountsChanged a change of the unread total.
    /// </summary>
    private void Change(Func<bool> change)
    {
        bool changed;
        int unreadBefore, unreadAfter;
        lock (_sync)
        {
            // Example: with three unread, MarkAsRead on one of them counts 3 before and 2 after,
            // so both events fire. Marking an already read message fires neither.
            unreadBefore = _messages.Values.Sum(CountUnread);
            changed = change();
            unreadAfter = _messages.Values.Sum(CountUnread);
        }

        if (changed) MessagesChanged?.Invoke(this, EventArgs.Empty);
        if (unreadBefore != unreadAfter) CountsChanged?.Invoke(this, EventArgs.Empty);
    }
}
