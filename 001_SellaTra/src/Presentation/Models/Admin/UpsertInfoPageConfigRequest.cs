namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// Creates or replaces a cockpit info page's configuration; ConfigJson is the raw JSON text.
/// </summary>
public record UpsertInfoPageConfigRequest(string ConfigJson);
