namespace SellaTra.Presentation.Models.Dashboard;

/// <summary>
/// One user-made dashboard tab and its graphs. It round-trips through System.Text.Json (the
/// dashboard duplicates a tab that way), so every member is a public get/set property.
/// </summary>
public class CustomTabConfiguration
{
    public string Id { get; set; } = string.Empty;

    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// Only active tabs are shown; a new tab is active.
    /// </summary>
    public bool IsActive { get; set; } = true;

    public List<GraphConfiguration> Graphs { get; set; } = new();
}
