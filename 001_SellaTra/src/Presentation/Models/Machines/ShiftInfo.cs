namespace SellaTra.Presentation.Models.Machines;

/// <summary>
/// A working shift offered in the filter bar. Id "custom" keeps the times the user typed; "full"
/// is the whole day.
/// </summary>
public record ShiftInfo(string Id, TimeSpan StartTime, TimeSpan EndTime, string DisplayName);
