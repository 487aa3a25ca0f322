namespace SellaTra.Presentation.Models.Configuration;

/// <summary>
/// Preferences of the selected project, read and saved through IConfigurationService. No caller
/// reads a field of it yet.
/// </summary>
public class ProjectPreferences
{
}
