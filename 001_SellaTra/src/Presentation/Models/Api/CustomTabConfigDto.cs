using SellaTra.Presentation.Models.Dashboard;

namespace SellaTra.Presentation.Models.Api;

/// <summary>
/// A custom tab as the backend stores it (custom-tab CRUD, shared templates); same content as
/// CustomTabConfiguration.
/// </summary>
public sealed record CustomTabConfigDto
{
    public string Id { get; init; } = string.Empty;

    public string Title { get; init; } = string.Empty;

    public bool IsActive { get; init; } = true;

    public List<GraphConfiguration> Graphs { get; init; } = new();
}
