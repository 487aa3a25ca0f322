namespace SellaTra.Presentation.Models.Api;

/// <summary>
/// A user of the machine's project, offered as a recipient when sharing a custom tab.
/// </summary>
public record ProjectUserDto(int UserId, string? DisplayName, string? Email, string? CompanyName);
