namespace SellaTra.Presentation.Models;

/// <summary>
/// One occurrence of a warning, alarm or error. EndTime is null while it is still active.
/// </summary>
public class WarningAlarmDetail
{
    public DateTimeOffset StartTime { get; set; }

    public DateTimeOffset? EndTime { get; set; }

    public int DurationInSeconds { get; set; }
}
