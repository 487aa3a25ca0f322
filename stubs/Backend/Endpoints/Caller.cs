// Stand-in for the client's HTTP backend: who is calling. The sign-in stand-in (stubs/SignIn) sends the account
// name in base64 as a bearer token; the account is the user with that e-mail address. A request without a
// token acts as the first user of the seed.
using System.Text;
using StubBackend.State;

namespace StubBackend.Endpoints;

public static class Caller
{
    public static User User(HttpContext context, BackendState state) => SignedIn(context, state) ?? state.Users[0];

    /// <summary>The user the request's bearer token names, or null without a token of a known user.</summary>
    public static User? SignedIn(HttpContext context, BackendState state)
    {
        var header = context.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;

        string account;
        try
        {
            account = Encoding.UTF8.GetString(Convert.FromBase64String(header["Bearer ".Length..].Trim()));
        }
        catch (FormatException)
        {
            return null;
        }

        lock (state.Sync)
        {
            return state.Users.FirstOrDefault(u => string.Equals(u.Email, account, StringComparison.OrdinalIgnoreCase));
        }
    }
}
