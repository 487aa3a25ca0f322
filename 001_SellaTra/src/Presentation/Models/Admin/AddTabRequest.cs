namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// Adds a cockpit tab to a machine; its configuration is written afterwards with an upsert.
/// </summary>
public record AddTabRequest(string Key, string Title);
