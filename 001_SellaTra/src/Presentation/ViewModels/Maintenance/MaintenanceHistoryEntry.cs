namespace SellaTra.Presentation.ViewModels.Maintenance;

/// <summary>
/// One status change of a task as the history panel shows it (texts already formatted).
/// </summary>
public sealed record MaintenanceHistoryEntry(
    string PerformedAt,
    string PerformedBy,
    string Status,
    string Note,
    string MeasuredValue,
    string Photos);
