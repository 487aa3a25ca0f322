namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// One tool of the admin API tool catalog; Parameters names the arguments it takes.
/// </summary>
public record AdminApiToolDefinition(string Name, string Description, IReadOnlyList<string> Parameters);
