using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Stubs.SignIn;

namespace SellaTra.Tests.Shared;

/// <summary>
/// The shared services joined as the app registers them, with the sign-in stand-in and the "ApiClient"
/// pointed at the backend stand-in and carrying the bearer token.
/// </summary>
public static class SharedServices
{
    public static ServiceProvider Build(BackendFixture backend, string tokenFile, string account = "engineer@example.com")
    {
        var services = backend.Services();
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["SignIn:Account"] = account,
            ["SignIn:TokenFile"] = tokenFile
        }).Build());
        services.AddSingleton<IAuthService, LocalAccountAuthService>();
        services.AddTransient<BearerTokenHandler>();
        services.AddHttpClient("ApiClient").AddHttpMessageHandler<BearerTokenHandler>();
        services.AddSingleton<UserStateStore>();
        services.AddSingleton<IUserMachineApiService, UserMachineApiService>();
        services.AddSingleton<IProjectMachineContext, ProjectMachineContext>();
        services.AddSingleton<IConfigurationService, ConfigurationService>();
        services.AddSingleton<ICurrentUserService, CurrentUserService>();
        return services.BuildServiceProvider();
    }
}
