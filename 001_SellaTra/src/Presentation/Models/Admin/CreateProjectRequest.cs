namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// Creates a project; a new project is active.
/// </summary>
public record CreateProjectRequest(string ProjectCode, string Name, string? Description);
