/*
 * Serves and saves the user state through the store, and keeps the selected project's preferences
 * as an entry of that state keyed by project code. Saving the whole user state compares the
 * settings before and after, property by property, to raise change events; saving project
 * preferences writes straight to the store and raises none. Project and machine changes are
 * forwarded from the context with this service as sender.
 */
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Configuration;
using SellaTra.Presentation.Models.State;

namespace SellaTra.Application.Services;

/// <summary>
/// The user state ({BaseDir}/Data/user-state.json, through <see cref="UserStateStore"/>), the
/// selected project's preferences and the application settings. Re-raises the project and machine
/// changes of <see cref="IProjectMachineContext"/>; a saved user state raises SettingsChanged once
/// per changed setting, named after the <see cref="UserSettings"/> property.
/// </summary>
public class ConfigurationService : IConfigurationService
{
    private const string BriririaColmetoProjectCode = "BriririaColmeto";

    private readonly UserStateStore _userStateStore;
    private readonly IProjectMachineContext _projectMachineContext;
    private readonly ILogger<ConfigurationService> _logger;
    /// <summary>
    /// Built once with its defaults and handed out as the same instance on each call; nothing here
    /// loads or saves it.
    /// </summary>
    private readonly ApplicationSettings _applicationSettings = new();

    public ConfigurationService(UserStateStore userStateStore, IProjectMachineContext projectMachineContext, ILogger<ConfigurationService> logger)
    {
        _userStateStore = userStateStore;
        _projectMachineContext = projectMachineContext;
        _logger = logger;

        _projectMachineContext.ProjectChanged += (_, e) => ProjectChanged?.Invoke(this, e);
        _projectMachineContext.MachineChanged += (_, e) => MachineChanged?.Invoke(this, e);
    }

    public event EventHandler<ProjectChangedEventArgs>? ProjectChanged;
    public event EventHandler<MachineChangedEventArgs>? MachineChanged;
    public event EventHandler<SettingsChangedEventArgs>? SettingsChanged;

    public Task<UserState> GetUserStateAsync() => _userStateStore.GetAsync();

    public async Task SaveUserStateAsync(UserState userState)
    {
        // The store returns the state it held before this save, which is the baseline for the
        // comparison below.
        var previous = await _userStateStore.SaveAsync(userState);
        _logger.LogInformation("User state saved to {Path}", UserStateStore.FilePath);

        var before = previous.UserPreferences.Settings;
        var after = userState.UserPreferences.Settings;
        foreach (var property in typeof(UserSettings).GetProperties())
        {
            // Properties are compared with Equals, so a reference-typed setting whose type keeps
            // the default Equals counts as changed whenever before and after hold different
            // instances. Two differing properties raise two events, in reflection order.
            if (!Equals(property.GetValue(before), property.GetValue(after)))
            {
                SettingsChanged?.Invoke(this, new SettingsChangedEventArgs(property.Name));
            }
        }
    }

    /// <summary>
    /// Throws InvalidOperationException while no project is selected.
    /// </summary>
    public async Task<ProjectPreferences> GetProjectPreferencesAsync()
    {
        var projectCode = _projectMachineContext.GetCurrentProjectCode();
        var state = await _userStateStore.GetAsync();
        // A project with no stored entry gets a fresh, unsaved ProjectPreferences; it is kept only
        // once passed to SaveProjectPreferencesAsync.
        return state.UserPreferences.ProjectPreferences.TryGetValue(projectCode, out var preferences)
            ? preferences
            : new ProjectPreferences();
    }

    public async Task SaveProjectPreferencesAsync(ProjectPreferences projectPreferences)
    {
        var projectCode = _projectMachineContext.GetCurrentProjectCode();
        var state = await _userStateStore.GetAsync();
        // Replaces the current project's entry in a freshly read state and saves the whole state;
        // other projects' entries stay as stored.
        state.UserPreferences.ProjectPreferences[projectCode] = projectPreferences;
        await _userStateStore.SaveAsync(state);
    }

    public Task<ApplicationSettings> GetApplicationSettingsAsync() => Task.FromResult(_applicationSettings);

    /// <summary>
    /// False while no project is selected.
    /// </summary>
    public bool IsBriririaColmetoProject() =>
        string.Equals(_projectMachineContext.SelectedProject?.ProjectCode, BriririaColmetoProjectCode, StringComparison.OrdinalIgnoreCase);
}
