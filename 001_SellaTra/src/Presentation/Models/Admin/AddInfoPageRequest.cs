namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// Adds a cockpit info page to a machine; its configuration is written afterwards with an upsert.
/// </summary>
public record AddInfoPageRequest(string Key, string Title);
