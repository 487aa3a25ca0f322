namespace SellaTra.Presentation.Models.Cockpit;

/// <summary>One gauge of the cockpit home page as configured for the machine; gauges of one Slot share a place.</summary>
public record HomeGaugeDto(
    int Slot,
    string Id,
    int SensorId,
    int Label,
    double Minimum,
    double Maximum,
    string? Unit,
    string? Format,
    bool WarningEnabled,
    double NominalValue,
    double WarningValue,
    bool IsLevelGauge,
    double MinWarningValue,
    double MinAlarmValue,
    double MaxWarningValue,
    double MaxAlarmValue);

/// <summary>A custom cockpit page in the list of the user's pages.</summary>
public record CustomPageSummaryDto(string Id, string Name, int Version);

/// <summary>A custom cockpit page as stored: its name, the version it was read at, its sections.</summary>
public class CustomPageDto
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public int Version { get; set; }
    public List<CustomPageSectionDto> Sections { get; set; } = new();
}

public class CustomPageSectionDto
{
    public string Title { get; set; } = string.Empty;
    public bool Visible { get; set; } = true;
    public int GridRow { get; set; }
    public int GridColumn { get; set; }
    public int GridRowSpan { get; set; } = 1;
    public List<CustomPageItemDto> Items { get; set; } = new();
}

public record CustomPageItemDto(int TagId);

/// <summary>
/// The configuration of the excavation analysis tab: the excavation diameter (m), the warning and
/// alarm bands around the theoretical volume (percent) and how many rings the history shows.
/// </summary>
public class ExcavationAnalysisConfig
{
    public double ExcavationDiameter { get; set; }
    public double WarningPercent { get; set; }
    public double AlarmPercent { get; set; }
    public int HistoryRings { get; set; } = 15;
}
