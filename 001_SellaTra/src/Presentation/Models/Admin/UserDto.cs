namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// A backend user as managed in the admin dashboard.
/// </summary>
public record UserDto(int Id, string Email, string DisplayName, string? CompanyName, bool IsActive);
