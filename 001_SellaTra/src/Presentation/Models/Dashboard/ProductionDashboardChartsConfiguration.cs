namespace SellaTra.Presentation.Models.Dashboard;

/// <summary>
/// Which tags the two production charts show: chart 1 (advance speed, thrust force) and chart 2
/// (penetration, rotation, torque).
/// </summary>
public class ProductionDashboardChartsConfiguration
{
    public ProductionChartConfiguration Chart1 { get; set; } = new();

    public ProductionChartConfiguration Chart2 { get; set; } = new();
}
