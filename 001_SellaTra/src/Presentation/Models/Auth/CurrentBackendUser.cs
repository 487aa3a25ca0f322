namespace SellaTra.Presentation.Models.Auth;

/// <summary>
/// The backend's user record for the signed-in account (ICurrentUserService).
/// </summary>
public record CurrentBackendUser(string UserId, string DisplayName);
