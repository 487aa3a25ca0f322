/*
 * Checks that a machine chosen after sign-in raises ProjectChanged and MachineChanged, is saved in
 * the user state and is chosen again at the next start. Two providers are built one after the
 * other over the same token and state files; the second signs in again and initializes. Tests in
 * UserStateFileCollection don't run in parallel, since they share the state file.
 */
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.DependencyInjection;
using SellaTra.Application.Services.Interfaces;

namespace SellaTra.Tests.Shared;

[Collection(UserStateFileCollection.Name)]
public class ProjectMachineSelectionTests : IClassFixture<BackendFixture>, IDisposable
{
    private readonly BackendFixture _backend;
    private readonly UserStateFile _stateFile = new();
    /// <summary>
    /// A new file name for each test instance, removed in Dispose.
    /// </summary>
    private readonly string _tokenFile = Path.Combine(Path.GetTempPath(), $"signin-{Guid.NewGuid():N}.txt");

    public ProjectMachineSelectionTests(BackendFixture backend) => _backend = backend;

    [AvaloniaFact]
    public async Task SelectionIsAnnouncedPersistedAndChosenAgainAtTheNextSignIn()
    {
        // Starts without a saved state, so the first initialization has no earlier selection.
        _stateFile.Delete();
        using (var app = SharedServices.Build(_backend, _tokenFile))
        {
            await app.GetRequiredService<IAuthService>().SignInAsync();
            var context = app.GetRequiredService<IProjectMachineContext>();
            var configuration = app.GetRequiredService<IConfigurationService>();
            var projects = new List<string>();
            var machines = new List<string?>();
            configuration.ProjectChanged += (_, e) => projects.Add(e.NewProject.ProjectCode);
            configuration.MachineChanged += (_, e) => machines.Add(e.NewMachine?.Code);
            // Before InitializeAfterLoginAsync no project is current, and asking for its code
            // throws.
            Assert.Throws<InvalidOperationException>(() => context.GetCurrentProjectCode());

            await context.InitializeAfterLoginAsync();
            // Initializing selects TBM-01 first and machine 12 then switches to TBM-02, giving two
            // machine events but one project event.
            await context.SetSelectedMachineAsync(12);

            Assert.Equal(["P100"], projects);
            Assert.Equal(["TBM-01", "TBM-02"], machines);
            Assert.Equal("P100", context.GetCurrentProjectCode());
            Assert.Equal(12, (await configuration.GetUserStateAsync()).UserPreferences.SelectedMachineApiId);
        }

        // Built after the first provider is disposed, so only the files carry the selection
        // across.
        using var next = SharedServices.Build(_backend, _tokenFile);
        await next.GetRequiredService<IAuthService>().SignInAsync();
        var nextContext = next.GetRequiredService<IProjectMachineContext>();
        await nextContext.InitializeAfterLoginAsync();

        Assert.Equal("TBM-02", nextContext.SelectedMachineCode);
    }

    /// <summary>
    /// Runs after each test and removes both files.
    /// </summary>
    public void Dispose()
    {
        _stateFile.Delete();
        File.Delete(_tokenFile);
    }
}
