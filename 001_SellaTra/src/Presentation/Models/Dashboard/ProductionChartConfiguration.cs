namespace SellaTra.Presentation.Models.Dashboard;

/// <summary>
/// One production chart: the tags it plots, in legend order.
/// </summary>
public class ProductionChartConfiguration
{
    public List<int> TagIds { get; set; } = new();
}
