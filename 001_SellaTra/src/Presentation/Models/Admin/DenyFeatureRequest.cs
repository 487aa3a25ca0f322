namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// Denies one feature of a project to one user.
/// </summary>
public record DenyFeatureRequest(int UserId, int ProjectId, string FeatureCode);
