namespace SellaTra.Presentation.Models.Configuration;

/// <summary>
/// Application-wide settings returned by IConfigurationService.GetApplicationSettingsAsync; a
/// replacement is announced through SettingsChanged. No caller reads a field of it yet.
/// </summary>
public class ApplicationSettings
{
}
