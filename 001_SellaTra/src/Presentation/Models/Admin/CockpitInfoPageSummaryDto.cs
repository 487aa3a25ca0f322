namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// One cockpit info page of a machine as listed by the admin API; Id is the pageId of the other calls.
/// </summary>
public record CockpitInfoPageSummaryDto(string Id, string Key, string Title, int Version, bool IsActive);
