namespace SellaTra.Presentation.Models.State;

/// <summary>
/// Per-user state kept in {BaseDir}/Data/user-state.json (read by IConfigurationService and by
/// ApiEndpointResolver before the app starts).
/// </summary>
public class UserState
{
    public UserPreferences UserPreferences { get; set; } = new();
}
