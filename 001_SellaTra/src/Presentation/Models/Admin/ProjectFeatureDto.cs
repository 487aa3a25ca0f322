namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// A catalog feature and whether it is active for the project (admin overview).
/// </summary>
public record ProjectFeatureDto(string Code, string Name, bool IsActive);
