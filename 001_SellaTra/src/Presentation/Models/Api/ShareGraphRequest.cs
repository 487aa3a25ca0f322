namespace SellaTra.Presentation.Models.Api;

/// <summary>
/// Body of a custom-tab share: the users who receive the template and a note for them.
/// </summary>
public sealed record ShareGraphRequest
{
    public List<int> RecipientUserIds { get; init; } = new();

    public string Message { get; init; } = string.Empty;
}
