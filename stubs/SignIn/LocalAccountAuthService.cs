// Stand-in for the external identity provider (the sign-in service is not rebuilt here): signs in the local
// account named in configuration ("SignIn:Account"), keeps its token in a token file ("SignIn:TokenFile",
// default {BaseDir}/Data/signin-token.txt) and hands it out as the access token. The token is the account name
// in base64 (UTF-8), no secret; the backend stand-in reads it from the bearer header and knows the account as
// the user with that e-mail address.
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Auth;

namespace SellaTra.Stubs.SignIn;

public class LocalAccountAuthService : IAuthService
{
    private readonly IConfiguration _configuration;
    private readonly ILogger<LocalAccountAuthService> _logger;
    private string? _token;

    public LocalAccountAuthService(IConfiguration configuration, ILogger<LocalAccountAuthService> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    public AuthenticatedAccount CurrentAccount { get; private set; }

    public event Action<bool>? AuthenticationStateChanged;

    public bool HasStoredToken => File.Exists(TokenFile);

    private string TokenFile =>
        _configuration["SignIn:TokenFile"] is { Length: > 0 } path
            ? path
            : Path.Combine(AppContext.BaseDirectory, "Data", "signin-token.txt");

    /// <summary>False when no account is configured.</summary>
    public async Task<bool> SignInAsync()
    {
        var account = _configuration["SignIn:Account"]?.Trim();
        if (string.IsNullOrEmpty(account))
        {
            _logger.LogWarning("Sign-in needs an account in the configuration key SignIn:Account");
            return false;
        }

        var token = Convert.ToBase64String(Encoding.UTF8.GetBytes(account));
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(TokenFile))!);
        await File.WriteAllTextAsync(TokenFile, token);
        SetSignedIn(account, token);
        return true;
    }

    public Task SignOutAsync()
    {
        _token = null;
        CurrentAccount = null;
        _logger.LogInformation("Signed out");
        AuthenticationStateChanged?.Invoke(false);
        return Task.CompletedTask;
    }

    /// <summary>False without a token file or with one that does not hold a token.</summary>
    public async Task<bool> TryAutoLoginAsync()
    {
        if (!HasStoredToken) return false;

        var token = (await File.ReadAllTextAsync(TokenFile)).Trim();
        string account;
        try
        {
            account = Encoding.UTF8.GetString(Convert.FromBase64String(token));
        }
        catch (FormatException)
        {
            _logger.LogWarning("The stored token in {TokenFile} is not valid", TokenFile);
            return false;
        }

        if (string.IsNullOrWhiteSpace(account)) return false;
        SetSignedIn(account, token);
        return true;
    }

    /// <summary>The signed-in account's token; the scopes are not used here.</summary>
    public Task<string> GetAccessTokenAsync(string[] scopes) =>
        _token is { } token
            ? Task.FromResult(token)
            : Task.FromException<string>(new InvalidOperationException("Nobody is signed in"));

    public void ClearStoredToken()
    {
        if (File.Exists(TokenFile)) File.Delete(TokenFile);
    }

    private void SetSignedIn(string account, string token)
    {
        _token = token;
        CurrentAccount = new AuthenticatedAccount(account);
        _logger.LogInformation("Signed in as {Account}", account);
        AuthenticationStateChanged?.Invoke(true);
    }
}
