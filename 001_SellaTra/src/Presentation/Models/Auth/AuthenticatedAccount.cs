namespace SellaTra.Presentation.Models.Auth;

/// <summary>
/// The account signed in through IAuthService.
/// </summary>
public record AuthenticatedAccount(string Username);
