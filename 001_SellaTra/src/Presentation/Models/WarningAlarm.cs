namespace SellaTra.Presentation.Models;

/// <summary>
/// One warning or alarm row of the errors page: a summary over a period, or a live alert (then
/// duration and count are 0 and LastOccurrence is set).
/// </summary>
public class WarningAlarm
{
    public int SensorId { get; set; }

    public int DurationInSeconds { get; set; }

    public string NameOfAlarm { get; set; } = string.Empty;

    public string WarningDescription { get; set; } = string.Empty;

    public int NrOfTimesOccurred { get; set; }

    public AlarmMetadata Metadata { get; set; } = new();

    public bool IsActive { get; set; }

    /// <summary>
    /// Local time of the latest reading; null for period summaries.
    /// </summary>
    public DateTime? LastOccurrence { get; set; }

    /// <summary>
    /// Kind of the alert: warning or alarm, above or below its threshold, or an error.
    /// </summary>
    public class AlarmMetadata
    {
        public bool IsWarning { get; set; }

        public bool IsGreater { get; set; }

        public bool IsError { get; set; }
    }
}
