namespace SellaTra.Presentation.Models.Api;

/// <summary>
/// Represents a summary of a shared template.
/// </summary>
public class SharedTemplateSummaryDto {
    /// <summary>
    /// Gets or sets the name of the template.
    /// </summary>
    public string Name { get; set; }
    /// <summary>
    /// Gets or sets the display name of the sender.
    /// </summary>
    public string SenderDisplayName { get; set; }
    /// <summary>
    /// Gets or sets the description of the template.
    /// </summary>
    public string Description { get; set; }
}
