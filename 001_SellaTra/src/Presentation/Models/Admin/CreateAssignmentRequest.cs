namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// Creates a user-project assignment, or (for an update) sets the Role of the pair named in the call.
/// </summary>
public record CreateAssignmentRequest(int UserId, int ProjectId, string Role);
