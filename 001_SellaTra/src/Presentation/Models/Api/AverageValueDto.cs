namespace SellaTra.Presentation.Models.Api;

/// <summary>
/// One average over the selected period. ItemType is the DashboardItemType number; TagId is set
/// for TagBasedMetric; Value is null when there is no data.
/// </summary>
public record AverageValueDto(int ItemType, int? TagId, double? Value);
