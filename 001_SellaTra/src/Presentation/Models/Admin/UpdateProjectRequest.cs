namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// Replaces the editable fields of a project.
/// </summary>
public record UpdateProjectRequest(string ProjectCode, string Name, string? Description, bool IsActive);
