namespace SellaTra.Presentation.Models.Dashboard;

/// <summary>
/// Stored form of one Y axis of a custom graph.
/// </summary>
public class AxisConfigurationDto
{
    public string Id { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// "Start" (left) or "End" (right).
    /// </summary>
    public string Position { get; set; } = string.Empty;

    /// <summary>
    /// True for the two axes every graph starts with.
    /// </summary>
    public bool IsDefault { get; set; }

    public string CustomName { get; set; } = string.Empty;

    public double? MinLimit { get; set; }

    public double? MaxLimit { get; set; }
}
