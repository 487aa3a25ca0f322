namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// Creates a backend user; a new user is active.
/// </summary>
public record CreateUserRequest(string Email, string DisplayName, string? CompanyName);
