namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// Replaces the editable fields of a backend user.
/// </summary>
public record UpdateUserRequest(string Email, string DisplayName, string? CompanyName, bool IsActive);
