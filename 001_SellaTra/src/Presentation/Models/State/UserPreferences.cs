using SellaTra.Presentation.Models.Configuration;

namespace SellaTra.Presentation.Models.State;

/// <summary>
/// The user's choices: the project and machine last selected, and the settings pane values.
/// </summary>
public class UserPreferences
{
    /// <summary>
    /// Backend id of the project last selected; null when none was selected.
    /// </summary>
    public int? SelectedProjectApiId { get; set; }

    /// <summary>
    /// Backend id of the machine last selected; null when none was selected.
    /// </summary>
    public int? SelectedMachineApiId { get; set; }

    public UserSettings Settings { get; set; } = new();

    /// <summary>
    /// Preferences per project, keyed by project code (IConfigurationService.GetProjectPreferencesAsync).
    /// </summary>
    public Dictionary<string, ProjectPreferences> ProjectPreferences { get; set; } = new();
}
