/*
 * Builds a ServiceProvider wired like the app's dashboard. It starts from the services
 * BackendFixture provides and adds the context, the dialogs and each dashboard service as a
 * singleton. View models are transient, so each GetRequiredService call yields a new page or
 * dashboard that shares the same services. The context answers as machine TBM-01 with API id 11 in
 * project P100 with API id 1. The save dialog returns the optional export path, which is null when
 * none is given.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Application.Services.NewBE;
using SellaTra.Presentation.Models.Api;
using SellaTra.Presentation.Models.Configuration;
using SellaTra.Presentation.ViewModels.Dashboard;
using SellaTra.Presentation.ViewModels.Shared;

namespace SellaTra.Tests.Dashboard;

/// <summary>
/// The dashboard's services and view models joined as the app registers them, against the backend stand-in,
/// with machine TBM-01 of project P100 selected; the save dialog answers <paramref name="exportPath"/>.
/// </summary>
public static class DashboardServices
{
    public const string Machine = "TBM-01";

    public static ServiceProvider Build(BackendFixture backend, string? exportPath = null)
    {
        // The same record is returned as the selected machine and as the only available machine,
        // so the machine list and the selection agree.
        var machine = new MachineConfigDto(11, Machine, 1, 1, null, "TBM 1 East", true, 2400, 1.5, 3600, new TagConfiguration());
        var services = backend.Services();
        // An empty configuration meets IConfiguration dependencies without supplying any settings.
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        services.AddSingleton(Fake<IProjectMachineContext>.With(new()
        {
            ["get_SelectedMachineCode"] = Machine, ["GetCurrentMachineCode"] = Machine, ["get_SelectedMachine"] = machine,
            ["get_AvailableMachines"] = new List<MachineConfigDto> { machine }, ["get_SelectedProjectApiId"] = 1,
            ["get_SelectedMachineApiId"] = 11, ["get_SelectedProject"] = new BackendProjectDto(1, "P100", "North Line Tunnel")
        }));
        services.AddSingleton(Fake<IConfigurationService>.With(new()));
        services.AddSingleton(Fake<ILanguageService>.With(new()));
        // Confirm prompts resolve to true, letting actions that ask for confirmation go ahead
        // without a user.
        services.AddSingleton(Fake<IDialogService>.With(new() { ["ConfirmAsync"] = Task.FromResult(true) }));
        services.AddSingleton(Fake<IFileDialogService>.With(new() { ["PickSavePathAsync"] = Task.FromResult(exportPath) }));
        // Starts authenticated and connected, the state of a logged-in user who is online.
        services.AddSingleton(new AuthenticationStateManager { IsAuthenticated = true, IsConnected = true });
        services.AddSingleton<AppTimeProvider>();
        services.AddSingleton<IInfoCenterService, InfoCenterService>();
        services.AddSingleton<IApplicationReloadState, ApplicationReloadState>();
        services.AddSingleton<INavigationMessenger, NavigationMessenger>();
        services.AddSingleton<IRefreshIntervalProvider, RefreshIntervalProvider>();
        services.AddSingleton<IServerStatusService, ServerStatusService>();
        services.AddSingleton<IUserMachineApiService, UserMachineApiService>();
        services.AddSingleton<INumberFormatService, NumberFormatService>();
        services.AddSingleton<IDashboardService, DashboardService>();
        services.AddSingleton<ITagService, TagService>();
        services.AddSingleton<IAnalysisService, AnalysisService>();
        services.AddSingleton<IFilterSynchronizationService, FilterSynchronizationService>();
        services.AddSingleton<ICustomTabService, CustomTabService>();
        services.AddSingleton<IErrorsService, ErrorsService>();
        services.AddSingleton<IAlarmService, AlarmService>();
        services.AddSingleton<ICsvExportService, CsvExportService>();
        services.AddTransient<ProjectOverviewViewModel>();
        services.AddTransient<ProductionViewModel>();
        services.AddTransient<DowntimeViewModel>();
        services.AddTransient<ErrorsViewModel>();
        services.AddTransient<CustomTabViewModel>();
        services.AddTransient<DashboardViewModel>();
        // The caller owns the returned provider and must dispose it, as DashboardViewModelTests
        // does.
        return services.BuildServiceProvider();
    }
}
