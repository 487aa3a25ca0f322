using SellaTra.Presentation.Models.Configuration;
using SellaTra.Presentation.Models.State;

namespace SellaTra.Application.Services.Interfaces
{
    public interface IConfigurationService
    {
        /// <summary>
        /// Reads the per-user state. Every SaveUserStateAsync call overwrites what this returns.
        /// </summary>
        Task<UserState> GetUserStateAsync();
        Task SaveUserStateAsync(UserState userState);
        /// <summary>
        /// Preferences apply to the selected project, so the result changes after ProjectChanged is
        /// raised.
        /// </summary>
        Task<ProjectPreferences> GetProjectPreferencesAsync();
        Task SaveProjectPreferencesAsync(ProjectPreferences projectPreferences);
        /// <summary>
        /// Returns the current settings. A later replacement is announced through SettingsChanged,
        /// so a value held from an earlier call may be out of date.
        /// </summary>
        Task<ApplicationSettings> GetApplicationSettingsAsync();
        /// <summary>
        /// Some code paths depend on the project type, and this check selects those paths for the
        /// current project.
        /// </summary>
        bool IsBriririaColmetoProject();

        /// <summary>
        /// Fires when the selected project changes.
        /// </summary>
        event EventHandler<ProjectChangedEventArgs> ProjectChanged;

        /// <summary>
        /// Fires when the selected machine changes within the current project.
        /// </summary>
        event EventHandler<MachineChangedEventArgs> MachineChanged;

        /// <summary>
        /// Fires when ApplicationSettings are replaced (e.g. login/logout, console toggle).
        /// The payload contains the old and new UserRole, which is the kind of state
        /// downstream services (like <see cref="IApplicationSessionService"/>) need to react to.
        /// </summary>
        event EventHandler<SettingsChangedEventArgs> SettingsChanged;
    }
}
