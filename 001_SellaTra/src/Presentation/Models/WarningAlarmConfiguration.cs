namespace SellaTra.Presentation.Models;

/// <summary>
/// Alarm limits of one tag. A null limit is not monitored; a null description falls back to
/// "Min Alarm" / "Max Alarm".
/// </summary>
public class WarningAlarmConfiguration
{
    public double? MinValueAlarm { get; set; }

    public double? MaxValueAlarm { get; set; }

    public string? AlarmDescriptionMin { get; set; }

    public string? AlarmDescriptionMax { get; set; }
}
