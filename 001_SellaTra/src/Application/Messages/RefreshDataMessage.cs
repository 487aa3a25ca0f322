namespace SellaTra.Application.Messages;

/// <summary>
/// Asks data-aware view models to reload; RefreshType names what changed (e.g.
/// "SharedTemplateAccepted") and Data carries an optional payload.
/// </summary>
public record RefreshDataMessage(string RefreshType, object? Data = null);
