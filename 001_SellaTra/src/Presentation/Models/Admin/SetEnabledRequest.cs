namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// Enables or disables a cockpit tab or info page without deleting it.
/// </summary>
public record SetEnabledRequest(bool IsEnabled);
