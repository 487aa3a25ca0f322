namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// Links a user to a project; the (UserId, ProjectId) pair is its key and Role the user's role
/// in that project.
/// </summary>
public record AssignmentDto(int UserId, int ProjectId, string Role);
