/*
 * Checks sign-in through two providers over one token file: the first signs in and loads the
 * account's user, and the second finds the stored token and signs in without asking. Without
 * sign-in no current user is loaded.
 */
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.DependencyInjection;
using SellaTra.Application.Services.Interfaces;

namespace SellaTra.Tests.Shared;

public class SignInTests : IClassFixture<BackendFixture>, IDisposable
{
    private readonly BackendFixture _backend;
    /// <summary>
    /// Each test instance gets its own file, so the test without sign-in starts with no stored
    /// token.
    /// </summary>
    private readonly string _tokenFile = Path.Combine(Path.GetTempPath(), $"signin-{Guid.NewGuid():N}.txt");

    public SignInTests(BackendFixture backend) => _backend = backend;

    [AvaloniaFact]
    public async Task SignedInRequestsLoadTheAccountsUserAndTheNextStartSignsInSilently()
    {
        using (var app = SharedServices.Build(_backend, _tokenFile))
        {
            Assert.True(await app.GetRequiredService<IAuthService>().SignInAsync());
            Assert.Equal("Shift Engineer", (await app.GetRequiredService<ICurrentUserService>().LoadCurrentUserAsync())?.DisplayName);
        }

        using var next = SharedServices.Build(_backend, _tokenFile);
        var auth = next.GetRequiredService<IAuthService>();
        Assert.True(auth.HasStoredToken);
        // Silent sign-in uses the token the first provider stored; the user id then loaded is "2".
        Assert.True(await auth.TryAutoLoginAsync());
        Assert.Equal("2", (await next.GetRequiredService<ICurrentUserService>().LoadCurrentUserAsync())?.UserId);
    }

    [AvaloniaFact]
    public async Task WithoutSignInTheBackendKnowsNoCurrentUser()
    {
        using var app = SharedServices.Build(_backend, _tokenFile);

        Assert.Null(await app.GetRequiredService<ICurrentUserService>().LoadCurrentUserAsync());
    }

    public void Dispose() => File.Delete(_tokenFile);
}
