namespace SellaTra.Presentation.Models.Cards;

/// <summary>
/// The four summary cards of the project overview: production (advance and ring building),
/// maintenance, no data and downtime.
/// </summary>
public class CardsData
{
    public SummaryCardData ProductionCard { get; set; } = new();

    public SummaryCardData MaintenanceCard { get; set; } = new();

    public SummaryCardData NoDataCard { get; set; } = new();

    public SummaryCardData DowntimeCard { get; set; } = new();
}
