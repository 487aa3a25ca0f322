namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// A project as managed in the admin dashboard.
/// </summary>
public record ProjectDto(int Id, string ProjectCode, string Name, string? Description, bool IsActive);
