namespace SellaTra.Presentation.Models.Api;

/// <summary>
/// Dashboard layout of a machine: the built-in tabs in order, the average-value sidebar items and
/// whether users may add custom tabs. Absent lists read as empty.
/// </summary>
public sealed record DashboardConfigDto
{
    public List<DashboardTabConfigDto> Tabs { get; init; } = new();

    public List<AverageValueItemConfigDto> AverageValueItems { get; init; } = new();

    public bool AllowCustomTabs { get; init; }
}

/// <summary>
/// Type is "ProjectOverview", "ProductionCharts", "CardsTab" (downtime), "Errors" or "Custom";
/// other values are skipped.
/// </summary>
public record DashboardTabConfigDto(string Type);
