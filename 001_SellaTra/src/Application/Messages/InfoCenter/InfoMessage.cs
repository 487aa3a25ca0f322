namespace SellaTra.Application.Messages.InfoCenter;

/// <summary>
/// One info centre message. Publishing a message with an existing Id replaces it; the service
/// marks a message read by storing a copy (<c>message with { IsRead = true }</c>).
/// </summary>
public record InfoMessage(
    Guid Id,
    InfoCategory Category,
    string Title,
    string Text,
    DateTimeOffset Timestamp,
    bool IsRead = false);
