using System.Text.Json.Nodes;
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models;
using SellaTra.Presentation.ViewModels;
using SellaTra.Presentation.ViewModels.Admin;
using SellaTra.Presentation.ViewModels.Cockpit;

namespace SellaTra.Tests.Admin;

/// <summary>
/// The admin dashboard as App joins it (App.ConfigureServices, one session scope) against the backend stand-in,
/// signed in as the given account; admin@example.com is the stand-in's administrator.
/// </summary>
[Collection(UserStateFileCollection.Name)]
public class AdminDashboardTests : IClassFixture<BackendFixture>, IDisposable
{
    private const string AdminAccount = "admin@example.com";

    private readonly BackendFixture _backend;
    private readonly UserStateFile _userState = new();
    /// <summary>
    /// Each test instance gets its own token file, so a sign-in in one test is never read back by
    /// auto-login in another; Dispose deletes it.
    /// </summary>
    private readonly string _tokenFile = Path.Combine(Path.GetTempPath(), $"admin-signin-{Guid.NewGuid():N}.txt");
    private readonly List<IDisposable> _disposables = [];

    public AdminDashboardTests(BackendFixture backend)
    {
        _backend = backend;
        // Each test starts without a saved user state left by an earlier run.
        _userState.Delete();
    }

    private IServiceProvider Session(string account)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ApiBaseUrl"] = _backend.BaseAddress.ToString(),
            ["SignIn:Account"] = account,
            ["SignIn:TokenFile"] = _tokenFile
        }).Build();
        var services = new ServiceCollection();
        App.ConfigureServices(services, configuration, "Test");
        var app = services.BuildServiceProvider();
        var scope = app.CreateScope();
        // Both the provider and the scope are kept so that Dispose can release them, scope first,
        // when the test ends.
        _disposables.Add(app);
        _disposables.Add(scope);
        // Services resolved from the scope are shared within one session, so the auth service
        // signed in here is the one the dashboard and the other services use.
        return scope.ServiceProvider;
    }

    /// <summary>The dashboard of a session signed in with <paramref name="account"/>, loaded.</summary>
    private async Task<(IServiceProvider Session, AdminDashboardViewModel Admin)> OpenAsync(string account)
    {
        var session = Session(account);
        // SignInAsync returns false only when no account is configured; asserting true catches a
        // configuration that did not reach the service.
        Assert.True(await session.GetRequiredService<IAuthService>().SignInAsync());
        var admin = session.GetRequiredService<AdminDashboardViewModel>();
        await admin.LoadAsync();
        return (session, admin);
    }

    private static async Task WaitUntilAsync(Func<bool> condition)
    {
        // Polls every 50 ms for up to 20 seconds and fails the test with "timed out" once the
        // deadline passes.
        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            await Task.Delay(50);
        }
    }

    [AvaloniaFact]
    public async Task TheCompanyCaptionOpensTheDashboardBeforeSignIn()
    {
        // No sign-in happens here, which is what makes the company caption's command reachable
        // before sign-in.
        var main = Session("operator@example.com").GetRequiredService<MainViewModel>();
        // The status bar is used only after the main view's menu holds six items.
        await WaitUntilAsync(() => main.Items.Count == 6);

        main.StatusBarViewModel.CompanyCommand.Execute(null);

        await WaitUntilAsync(() => main.CurrentViewModel is AdminDashboardViewModel);
    }

    [AvaloniaFact]
    public async Task AUserWhoIsNoAdministratorIsShownTheRefusal()
    {
        var (_, admin) = await OpenAsync("operator@example.com");

        // A signed-in non-administrator gets a refusal text built from the account name, and no
        // projects are listed.
        Assert.Equal("operator@example.com is not an administrator.", admin.AuthorizationError);
        Assert.Empty(admin.Projects);
    }

    [AvaloniaFact]
    public async Task ARefusedLoadShowsNoEarlierDataAndASignInLoadsThePageAgain()
    {
        var session = Session(AdminAccount);
        var main = session.GetRequiredService<MainViewModel>();
        await WaitUntilAsync(() => main.Items.Count == 6);
        // The test expects the first UserCommand to sign the admin in and the second to sign out,
        // as the later AuthorizationError shows.
        await main.StatusBarViewModel.UserCommand.ExecuteAsync(null);
        var admin = session.GetRequiredService<AdminDashboardViewModel>();
        await admin.LoadAsync();
        admin.SelectedProject = admin.Projects.Single(p => p.ProjectCode == "P100");
        // Selecting a project starts a load exposed as SelectionLoad; it is awaited so the
        // assertions see the loaded details.
        await admin.SelectionLoad;

        await main.StatusBarViewModel.UserCommand.ExecuteAsync(null);
        await admin.LoadAsync();
        await admin.SelectionLoad;

        Assert.NotNull(admin.AuthorizationError);
        // The counts cannot be negative, so a sum of zero means every list is empty after the
        // refused load.
        Assert.True(admin.Projects.Count + admin.Users.Count + admin.Machines.Count + admin.OverviewProjects.Count + admin.Tools.Count == 0);
        // Clearing also resets the selection, the project code field and the project's users.
        Assert.Equal((null, "", 0), (admin.SelectedProject, admin.ProjectCode, admin.ProjectUsers.Count));

        await main.StatusBarViewModel.UserCommand.ExecuteAsync(null);
        // After the next sign-in the page reloads without LoadAsync being called; a selected tool
        // is taken as the sign that the reload has finished.
        await WaitUntilAsync(() => admin.SelectedTool is not null);
        Assert.Null(admin.AuthorizationError);
        Assert.Contains(admin.Projects, p => p.ProjectCode == "P100");
    }

    [AvaloniaFact]
    public async Task ProjectsMachinesAndAssignmentsMadeHereAreWhatTheStartPageLists()
    {
        var (session, admin) = await OpenAsync(AdminAccount);
        var userApi = session.GetRequiredService<IUserMachineApiService>();

        (admin.ProjectCode, admin.ProjectName) = ("P200", "South Line");
        await admin.SaveProjectCommand.ExecuteAsync(null);
        await admin.SelectionLoad;
        var project = admin.SelectedProject!;
        admin.SelectedUser = admin.Users.Single(u => u.Id == 3);
        await admin.SelectionLoad;
        (admin.AssignmentProject, admin.AssignmentRole) = (project, "Viewer");
        await admin.CreateAssignmentCommand.ExecuteAsync(null);
        admin.NewMachineCommand.Execute(null);
        await admin.SelectionLoad;
        (admin.MachineCode, admin.MachineDisplayName, admin.MachineRingTotal) = ("TBM-09", "TBM 9", 900);
        await admin.SaveMachineCommand.ExecuteAsync(null);
        await admin.SelectionLoad;

        Assert.Contains(await userApi.GetProjectsForCurrentUserAsync(), p => p.ProjectCode == "P200");
        // Assert.Single fails unless the project has exactly one machine, and it returns that
        // machine so its display name can be checked.
        Assert.Equal("TBM 9", Assert.Single(await userApi.GetMachinesForProjectAsync(project.Id)).DisplayName);
        // The overview counts one machine and one user for the new project, from the machine and
        // the assignment made above.
        Assert.Contains(admin.OverviewProjects, p => p.ProjectCode == "P200" && p.MachineCount == 1 && p.UserCount == 1);
        Assert.Contains(admin.Assignments, a => a.ProjectId == project.Id && a.Role == "Viewer");

        admin.MachineDisplayName = "TBM 9 South";
        await admin.SaveMachineCommand.ExecuteAsync(null);
        Assert.Equal("TBM 9 South", Assert.Single(await userApi.GetMachinesForProjectAsync(project.Id)).DisplayName);
        // A project keeps its name: an update without one is refused as a create is.
        admin.SelectedProject = project;
        admin.ProjectName = "";
        await admin.SaveProjectCommand.ExecuteAsync(null);
        Assert.Equal(("Project code and name are required.", "South Line"), (admin.StatusMessage, _backend.State.Projects.Single(p => p.Id == project.Id).Name));

        await admin.DeleteProjectCommand.ExecuteAsync(null);
        Assert.DoesNotContain(await userApi.GetProjectsForCurrentUserAsync(), p => p.ProjectCode == "P200");
        Assert.DoesNotContain(_backend.State.Machines, m => m.MachineCode == "TBM-09");
        Assert.DoesNotContain(admin.Projects, p => p.ProjectCode == "P200");
    }

    [AvaloniaFact]
    public async Task AUserMadeHereCanSignInUntilDeleted()
    {
        var (_, admin) = await OpenAsync(AdminAccount);

        (admin.UserEmail, admin.UserDisplayName, admin.UserCompanyName) = ("surveyor@example.com", "Surveyor", "Tunnel Works");
        await admin.SaveUserCommand.ExecuteAsync(null);
        await admin.SelectionLoad;
        admin.UserDisplayName = "Chief Surveyor";
        // The second save updates the existing user, so the new account signs in under the changed
        // display name.
        await admin.SaveUserCommand.ExecuteAsync(null);

        var surveyor = Session("surveyor@example.com");
        await surveyor.GetRequiredService<IAuthService>().SignInAsync();
        var currentUser = surveyor.GetRequiredService<ICurrentUserService>();
        Assert.Equal("Chief Surveyor", (await currentUser.LoadCurrentUserAsync())?.DisplayName);

        await admin.DeleteUserCommand.ExecuteAsync(null);
        // After deletion the token still exists, but the backend no longer knows the account, so
        // loading the current user returns null.
        Assert.Null(await currentUser.LoadCurrentUserAsync());
        Assert.DoesNotContain(admin.Users, u => u.Email == "surveyor@example.com");
    }

    [AvaloniaFact]
    public async Task ADeactivatedProjectFeatureDisablesItsMenuItem()
    {
        var session = Session(AdminAccount);
        var main = session.GetRequiredService<MainViewModel>();
        await WaitUntilAsync(() => main.Items.Count == 6);
        await main.StatusBarViewModel.UserCommand.ExecuteAsync(null);
        var cockpit = main.Items.Single(i => i.Feature == ApplicationFeature.Cockpit);
        // The Cockpit menu item must first be enabled, so that the later change to disabled can
        // only come from the deactivation.
        await WaitUntilAsync(() => cockpit.IsEnabled);
        var admin = session.GetRequiredService<AdminDashboardViewModel>();
        await admin.LoadAsync();

        admin.SelectedProject = admin.Projects.Single(p => p.ProjectCode == "P100");
        await admin.SelectionLoad;
        admin.SelectedProjectFeature = "Cockpit";
        await admin.DeactivateFeatureCommand.ExecuteAsync(null);
        Assert.DoesNotContain("Cockpit", admin.ProjectFeatures);

        // The shell reads the project's features when the machine changes.
        var context = session.GetRequiredService<IProjectMachineContext>();
        await context.SetSelectedMachineAsync(_backend.State.Machines.Single(m => m.MachineCode == "TBM-02").Id);
        // The shell is expected to disable the item once it has reread the project's features.
        await WaitUntilAsync(() => !cockpit.IsEnabled);

        admin.FeatureToActivate = admin.FeatureCatalog.Single(f => f.Code == "Cockpit");
        await admin.ActivateFeatureCommand.ExecuteAsync(null);
        Assert.Contains("Cockpit", _backend.State.Projects.Single(p => p.ProjectCode == "P100").Features);
    }

    [AvaloniaFact]
    public async Task AFeatureDeniedToAUserIsListedUntilTheDenialIsRemoved()
    {
        var (_, admin) = await OpenAsync(AdminAccount);
        admin.SelectedProject = admin.Projects.Single(p => p.ProjectCode == "P100");
        admin.SelectedUser = admin.Users.Single(u => u.Email == "engineer@example.com");
        await admin.SelectionLoad;

        admin.FeatureToDeny = admin.FeatureCatalog.Single(f => f.Code == "Maintenance");
        await admin.DenyFeatureCommand.ExecuteAsync(null);
        // The denial shows up as the only denied feature for the selected user and project.
        Assert.Equal(["Maintenance"], admin.DeniedFeatures);

        admin.SelectedDeniedFeature = "Maintenance";
        await admin.RemoveDenialCommand.ExecuteAsync(null);
        Assert.Empty(admin.DeniedFeatures);
        Assert.Empty(_backend.State.Users.Single(u => u.Email == "engineer@example.com").DeniedFeatures[1]);
    }

    [AvaloniaFact]
    public async Task AnApiToolRunsAndShowsItsResultOrItsError()
    {
        var (_, admin) = await OpenAsync(AdminAccount);
        admin.SelectedTool = admin.Tools.Single(t => t.Name == "machine-status");

        admin.ToolArguments.Single(a => a.Name == "machineCode").Value = "TBM-01";
        await admin.ExecuteToolCommand.ExecuteAsync(null);
        Assert.StartsWith("TBM-01: ", admin.ToolOutput);

        // The tool has a single argument, so it can be found without its name.
        admin.ToolArguments.Single().Value = "TBM-99";
        await admin.ExecuteToolCommand.ExecuteAsync(null);
        // A failing tool call shows "Failed: " followed by the backend's message.
        Assert.Equal("Failed: There is no machine TBM-99.", admin.ToolOutput);
    }

    [AvaloniaFact]
    public async Task CockpitPagesConfiguredHereAreWhatTheCockpitShows()
    {
        var (session, admin) = await OpenAsync(AdminAccount);
        // The project and machine context is set up as after a login before the machine
        // configuration is opened.
        await session.GetRequiredService<IProjectMachineContext>().InitializeAfterLoginAsync();
        admin.SelectedMachine = admin.Machines.Single(m => m.MachineCode == "TBM-01");
        await admin.SelectionLoad;
        await admin.ConfigureMachineCommand.ExecuteAsync(null);
        var config = admin.MachineConfig!;

        var page = config.SelectedInfoPage = config.InfoPages.Single(p => p.Key == "Data");
        // The page's layout text loads after selection, so the test waits until it is no longer
        // empty before parsing it.
        await WaitUntilAsync(() => config.ConfigText != "");
        var layout = JsonNode.Parse(config.ConfigText)!;
        layout["id"] = "edited";
        config.ConfigText = layout.ToJsonString();
        await config.SaveCommand.ExecuteAsync(null);
        // Saving the edited layout is expected to give the page version 2.
        Assert.Equal(2, config.SelectedInfoPage!.Version);
        config.SelectedTab = config.Tabs.Single(t => t.Key == "ExcavationAnalysis");
        await config.ToggleEnabledCommand.ExecuteAsync(null);
        Assert.False(config.SelectedTab!.IsActive);

        var cockpit = session.GetRequiredService<CockpitViewModel>();
        await cockpit.LoadAsync();
        // The cockpit, loaded afterwards, leaves out the tab switched off above.
        Assert.DoesNotContain(cockpit.Tabs, t => t.Description == "ExcavationAnalysis");
        // The layout is read back through the cockpit service, so the edited id is checked as
        // stored by the backend.
        Assert.Equal("edited", (await session.GetRequiredService<ICockpitService>().GetInfoPageLayoutAsync(page.Id))!.Id);
    }

    public void Dispose()
    {
        // Disposed in reverse order so each scope goes before its provider; File.Delete does not
        // throw when a test never wrote the token file.
        foreach (var disposable in Enumerable.Reverse(_disposables)) disposable.Dispose();
        File.Delete(_tokenFile);
        _userState.Delete();
    }
}
