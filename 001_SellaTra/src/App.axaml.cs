/*
 * Starts the desktop program in a fixed order: pick the environment name, build layered
 * configuration, resolve the API base address, replace the static Serilog logger, then fill and
 * build the service container. The session service then creates the first session scope and makes
 * it current. Only after that are view models taken from CurrentServices, so the window's view
 * models belong to that scope. Singletons outlive every scope, scoped view models are built again
 * for each new scope, and transient ones are built anew on every resolve.
 */
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using SellaTra.Application.Configuration;
using SellaTra.Application.Observability;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Application.Services.NewBE;
using SellaTra.Presentation.Models.Maintenance;
using SellaTra.Presentation.ViewModels;
using SellaTra.Presentation.ViewModels.Admin;
using SellaTra.Presentation.ViewModels.Cockpit;
using SellaTra.Presentation.ViewModels.Dashboard;
using SellaTra.Presentation.ViewModels.Diagnosis;
using SellaTra.Presentation.ViewModels.Maintenance;
using SellaTra.Presentation.ViewModels.Shared;
using SellaTra.Presentation.ViewModels.Support;
using SellaTra.Presentation.Views;
using SellaTra.Stubs.SignIn;

namespace SellaTra;

/// <summary>
/// Joins the program: configuration, logging, observability, the service container with its
/// session scope, and the main window showing <see cref="MainViewModel"/>.
/// </summary>
public partial class App : Avalonia.Application
{
    /// <summary>The root service provider.</summary>
    public static IServiceProvider Services { get; private set; } = null!;

    /// <summary>The services of the current session scope (replaced when the application reloads).</summary>
    public static IServiceProvider CurrentServices =>
        Services.GetRequiredService<IApplicationSessionService>().CurrentServices;

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
        // Stores the logo bitmap under the resource key AppLogo so views can look it up by that
        // key. The asset stream is opened here at start-up, so an asset missing from the build
        // makes AssetLoader.Open throw before any window exists.
        Resources["AppLogo"] = new Bitmap(AssetLoader.Open(new Uri("avares://SellaTra/Presentation/Assets/logo_norbetix.png")));
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Without the variable the environment is Production, which selects
        // appsettings.Production.json as the second configuration layer.
        var environment = Environment.GetEnvironmentVariable("AVALONIA_ENVIRONMENT") ?? "Production";
        var configuration = BuildConfiguration(environment);
        // The base address is resolved here for the logging setup and the start-up message, and
        // again inside ConfigureServices for the HTTP client, both from the same configuration.
        var apiBaseUrl = ApiEndpointResolver.Resolve(configuration);
        // Logging is replaced before the container is built, because AddSerilog in
        // ConfigureServices writes through the static Log.Logger that this call sets.
        ConfigureLogging(configuration, environment, apiBaseUrl);

        var services = new ServiceCollection();
        ConfigureServices(services, configuration, environment);
        // Services is assigned here, and CurrentServices cannot be read until this line and the
        // scope setup below have run.
        Services = services.BuildServiceProvider();

        var sessionService = Services.GetRequiredService<IApplicationSessionService>();
        // Creates the first session scope and makes it current; CurrentServices reads this scope,
        // so every lookup below depends on this call having run first.
        sessionService.ReplaceCurrentScope(sessionService.CreateSessionScope());
        Log.Information("Starting with API {ApiBaseUrl} ({Environment})", apiBaseUrl, environment);

        // Only the classic desktop lifetime gets a main window; under any other lifetime the
        // container and session scope exist, but no view model is resolved here.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // MainViewModel is registered as scoped, so it comes from the current session scope;
            // after the scope is replaced, CurrentServices yields a different instance.
            var mainViewModel = CurrentServices.GetRequiredService<MainViewModel>();
            desktop.MainWindow = new MainWindow { DataContext = mainViewModel };
            NorbetixObservability.RegisterEnrichment(CurrentServices);
            // GetService is used instead of GetRequiredService, so if no PageHeartbeatService is
            // registered the start is skipped rather than throwing.
            CurrentServices.GetService<PageHeartbeatService>()?.Start(mainViewModel);
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// The same sources as the start-up logging: appsettings.json, appsettings.{environment}.json,
    /// then environment variables, each overriding the one before.
    /// </summary>
    public static IConfiguration BuildConfiguration(string environment) =>
        new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: true, reloadOnChange: false)
            .AddJsonFile($"appsettings.{environment}.json", optional: true, reloadOnChange: false)
            .AddEnvironmentVariables()
            .Build();

    /// <summary>
    /// Replaces the start-up logger: console, daily files under {BaseDir}/logs, and the OTLP sink
    /// when observability is switched on.
    /// </summary>
    private static void ConfigureLogging(IConfiguration configuration, string environment, string apiBaseUrl)
    {
        // Information is the floor, while the System.Net.Http and Microsoft categories pass only
        // Warning and above, which keeps per-request HTTP client chatter out of the logs. The file
        // sink rolls daily, inserts the date before the extension and keeps 14 files, so about two
        // weeks of logs stay beside the executable.
        var logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .MinimumLevel.Override("System.Net.Http", Serilog.Events.LogEventLevel.Warning)
            .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Warning)
            .Enrich.FromLogContext()
            .ApplyNorbetixObservability(configuration, environment, apiBaseUrl)
            .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {SourceContext}: {Message:lj}{NewLine}{Exception}")
            .WriteTo.File(Path.Combine(AppContext.BaseDirectory, "logs", "sellatra-.log"),
                rollingInterval: RollingInterval.Day, retainedFileCountLimit: 14)
            .CreateLogger();

        // Flushes and closes whatever logger was active before, so events it still buffers are
        // written before the static logger is swapped.
        Log.CloseAndFlush();
        Log.Logger = logger;
    }

    /// <summary>
    /// Services are shared for the whole run; view models live in the session scope, so a reload
    /// builds them anew.
    /// </summary>
    public static void ConfigureServices(IServiceCollection services, IConfiguration configuration, string environment)
    {
        // Resolved again from the passed configuration, so the method depends only on its
        // arguments and not on the value computed at start-up.
        var apiBaseUrl = ApiEndpointResolver.Resolve(configuration);

        // Registers the built IConfiguration instance itself, so every consumer shares the same
        // layered values.
        services.AddSingleton(configuration);
        // dispose: false leaves the static Serilog logger alive when the container is disposed;
        // ConfigureLogging is what closes and replaces it.
        services.AddLogging(logging => logging.AddSerilog(dispose: false));
        services.AddNorbetixObservability(configuration, environment, apiBaseUrl);

        // The client factory resolves this handler for each handler chain it builds, so it is
        // registered as transient rather than shared.
        services.AddTransient<BearerTokenHandler>();
        // TrimEnd plus one slash gives the base address exactly one trailing slash. For example, a
        // base ending in /base or in /base/ both become /base/, so relative request paths such as
        // api/admin/users are appended under base instead of replacing its last segment.
        services.AddHttpClient("ApiClient", client => client.BaseAddress = new Uri(apiBaseUrl.TrimEnd('/') + "/"))
            .AddHttpMessageHandler<BearerTokenHandler>();

        // Session, sign-in and state
        services.AddSingleton<IApplicationSessionService, ApplicationSessionService>();
        services.AddSingleton<IApplicationReloadState, ApplicationReloadState>();
        services.AddSingleton<IAuthService, LocalAccountAuthService>();
        services.AddSingleton<AuthenticationStateManager>();
        services.AddSingleton<UserStateStore>();
        services.AddSingleton<IConfigurationService, ConfigurationService>();
        services.AddSingleton<IProjectMachineContext, ProjectMachineContext>();
        services.AddSingleton<ICurrentUserService, CurrentUserService>();
        services.AddSingleton<INavigationMessenger, NavigationMessenger>();
        services.AddSingleton<IInfoCenterService, InfoCenterService>();
        services.AddSingleton<IDialogService, DialogService>();
        services.AddSingleton<IFileDialogService, FileDialogService>();
        services.AddSingleton<AppTimeProvider>();

        // Texts, tags, formats, intervals
        services.AddSingleton<ILanguageService, LanguageService>();
        services.AddSingleton<ITagService, TagService>();
        services.AddSingleton<IProjectTagsService, ProjectTagsService>();
        services.AddSingleton<INumberFormatService, NumberFormatService>();
        services.AddSingleton<IRefreshIntervalProvider, RefreshIntervalProvider>();
        services.AddSingleton<IFeatureAvailabilityService, FeatureAvailabilityService>();

        // Backend data
        services.AddSingleton<IUserMachineApiService, UserMachineApiService>();
        services.AddSingleton<IServerStatusService, ServerStatusService>();
        services.AddSingleton<IStartPageService, StartPageService>();
        services.AddSingleton<ILiveDataService, LiveDataService>();
        services.AddSingleton<IDashboardService, DashboardService>();
        services.AddSingleton<IAlarmService, AlarmService>();
        services.AddSingleton<IErrorsService, ErrorsService>();
        services.AddSingleton<IAnalysisService, AnalysisService>();
        services.AddSingleton<ICustomTabService, CustomTabService>();
        services.AddSingleton<IFilterSynchronizationService, FilterSynchronizationService>();
        services.AddSingleton<IMaintenanceApiService, MaintenanceApiService>();
        services.AddSingleton<IAdminApiService, AdminApiService>();
        services.AddSingleton<ICsvExportService, CsvExportService>();
        services.AddSingleton<IReleaseConfigurationService, ReleaseConfigurationService>();
        services.AddSingleton<IMaintenanceTranslationService, MaintenanceTranslationService>();
        services.AddSingleton<MaintenanceSessionState>();

        // View models of the session
        services.AddScoped<MainViewModel>();
        services.AddScoped<StatusBarViewModel>();
        services.AddScoped<StartPageViewModel>();
        services.AddScoped<SettingsPageViewModel>();
        services.AddScoped<InfoCenterViewModel>();
        services.AddScoped<DashboardViewModel>();
        // Transient view models are created anew on every resolve, even within one session scope,
        // unlike the scoped ones around them.
        services.AddTransient<ProjectOverviewViewModel>();
        services.AddTransient<ProductionViewModel>();
        services.AddTransient<DowntimeViewModel>();
        services.AddTransient<ErrorsViewModel>();
        services.AddTransient<CustomTabViewModel>();
        services.AddScoped<CockpitViewModel>();
        // ICockpitService is a singleton among the view model registrations. Like every singleton
        // it must not take scoped view models as dependencies, or it would keep the first scope's
        // instances after a reload.
        services.AddSingleton<ICockpitService, CockpitService>();
        services.AddScoped<ICockpitCustomPageVmProvider, CockpitCustomPageVmProvider>();
        services.AddScoped<DiagnosisViewModel>();
        services.AddScoped<MaintenanceChecklistViewModel>();
        services.AddTransient<MaintenanceTodayViewModel>();
        services.AddTransient<MaintenanceWeeklyPreviewViewModel>();
        services.AddTransient<MaintenanceMonthlyPreviewViewModel>();
        services.AddScoped<SupportPageViewModel>();
        services.AddScoped<AdminDashboardViewModel>();
    }
}
