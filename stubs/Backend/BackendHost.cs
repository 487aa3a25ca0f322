// Stand-in for the client's HTTP backend: builds the web application (JSON web defaults, the in-memory
// state, one Map...Endpoints call per area) and starts it in-process for tests.
using System.Text.Json;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using StubBackend.Endpoints;
using StubBackend.State;

namespace StubBackend;

public static class BackendHost
{
    public const string DefaultUrl = "http://localhost:5096";

    /// <summary>
    /// Builds the app. <paramref name="url"/> wins over --urls/ASPNETCORE_URLS; without either it listens on
    /// <see cref="DefaultUrl"/>.
    /// </summary>
    public static WebApplication Create(string[]? args = null, string? url = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args ?? [],
            ApplicationName = typeof(BackendHost).Assembly.GetName().Name,
            ContentRootPath = AppContext.BaseDirectory
        });
        var configured = builder.Configuration["urls"];
        builder.WebHost.UseUrls(url ?? (string.IsNullOrEmpty(configured) ? DefaultUrl : configured));
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
        });
        builder.Services.AddSingleton(_ => BackendState.CreateSeeded(DateTimeOffset.UtcNow));
        builder.Services.AddSingleton<OtlpLog>();

        var app = builder.Build();
        app.MapDashboardEndpoints();
        app.MapAnalysisEndpoints();
        app.MapAlertEndpoints();
        app.MapSensorDataEndpoints();
        app.MapMaintenanceEndpoints();
        app.MapOtlpEndpoints();
        app.MapUserMachineEndpoints();
        app.MapCockpitEndpoints();
        app.MapAdminEndpoints();
        app.MapDiagnosisEndpoints();
        return app;
    }

    /// <summary>
    /// Starts the app on <paramref name="url"/> (port 0 = a free port) and returns it running; the
    /// bound base address is <see cref="BaseAddress"/>.
    /// </summary>
    public static async Task<WebApplication> StartAsync(string url = "http://127.0.0.1:0")
    {
        var app = Create(url: url);
        await app.StartAsync();
        return app;
    }

    /// <summary>The first address the running app listens on, with a trailing slash.</summary>
    public static Uri BaseAddress(this WebApplication app)
    {
        var addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses;
        return new Uri(addresses.First().TrimEnd('/') + "/");
    }
}
