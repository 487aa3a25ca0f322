namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// One entry of the feature catalog; Code is what project features and denials refer to.
/// </summary>
public record FeatureDefinition(string Code, string Name, string? Description);
