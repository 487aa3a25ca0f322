namespace SellaTra.Presentation.Models;

/// <summary>
/// Whether a feature can be used for the current machine and, when not, why (shown as tooltip).
/// </summary>
public record FeatureAvailability(bool IsEnabled, string? DisabledReason = null)
{
    /// <summary>
    /// Available, with no reason.
    /// </summary>
    public static FeatureAvailability Enabled { get; } = new(true);
}
