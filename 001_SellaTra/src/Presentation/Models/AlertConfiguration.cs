namespace SellaTra.Presentation.Models;

/// <summary>
/// Configuration of one alert id, held by IWarningAlarmConfigurationService. Nothing reads a
/// member of it yet.
/// </summary>
public class AlertConfiguration
{
}
