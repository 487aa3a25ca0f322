/*
 * Declares sign-in, sign-out, auto-login and scoped token retrieval. It also exposes the current
 * account, a stored-token flag and an authentication-state event.
 */
using SellaTra.Presentation.Models.Auth;

namespace SellaTra.Application.Services.Interfaces
{
    public interface IAuthService
    {
        AuthenticatedAccount CurrentAccount { get; }
        event Action<bool> AuthenticationStateChanged;
        Task<bool> SignInAsync();
        Task SignOutAsync();
        Task<bool> TryAutoLoginAsync();
        Task<string> GetAccessTokenAsync(string[] scopes);
        void ClearStoredToken();
        bool HasStoredToken { get; }
    }
}
