namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// One cockpit tab of a machine as listed by the admin API; Id is the tabId of the other calls.
/// </summary>
public record CockpitTabSummaryDto(string Id, string Key, string Title, int Version, bool IsActive);
