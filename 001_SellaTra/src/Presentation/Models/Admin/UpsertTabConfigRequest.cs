namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// Creates or replaces a cockpit tab's configuration; ConfigJson is the raw JSON text.
/// </summary>
public record UpsertTabConfigRequest(string ConfigJson);
