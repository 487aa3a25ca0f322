using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Api;
using SellaTra.Presentation.Models.Dashboard;

namespace SellaTra.Application.Services;

/// <summary>
/// The user's custom dashboard tabs of the selected machine, stored by the backend through
/// IDashboardService. The tabs of one machine are read once and kept until InvalidateCache or a
/// machine change; the cached objects are the ones handed out, so a caller that changes a tab and
/// passes it to UpdateCustomTabAsync sees the same object on the next lookup.
/// </summary>
public class CustomTabService : ICustomTabService
{
    private readonly IDashboardService _dashboardService;
    private readonly IProjectMachineContext _projectMachineContext;
    private readonly ILogger<CustomTabService> _logger;
    private List<CustomTabConfiguration>? _cache;
    private string? _cachedMachineCode;

    public CustomTabService(IDashboardService dashboardService, IProjectMachineContext projectMachineContext, ILogger<CustomTabService> logger)
    {
        _dashboardService = dashboardService;
        _projectMachineContext = projectMachineContext;
        _logger = logger;
    }

    private string MachineCode => _projectMachineContext.SelectedMachineCode;

    /// <summary>
    /// Empty without a selected machine.
    /// </summary>
    public async Task<List<CustomTabConfiguration>> GetCustomTabsAsync()
    {
        var machineCode = MachineCode;
        if (string.IsNullOrEmpty(machineCode))
        {
            return new List<CustomTabConfiguration>();
        }

        if (_cache == null || !string.Equals(_cachedMachineCode, machineCode, StringComparison.Ordinal))
        {
            var dtos = await _dashboardService.GetCustomTabsAsync(machineCode) ?? new List<CustomTabConfigDto>();
            _cache = dtos.Select(FromDto).ToList();
            _cachedMachineCode = machineCode;
        }

        return _cache.ToList();
    }

    public async Task<CustomTabConfiguration?> GetCustomTabAsync(string id)
    {
        var tabs = await GetCustomTabsAsync();
        return tabs.FirstOrDefault(t => t.Id == id);
    }

    /// <summary>
    /// Gives the tab an id when it has none, then stores it; throws when it is not valid or the
    /// backend does not store it.
    /// </summary>
    public async Task<CustomTabConfiguration> AddCustomTabAsync(CustomTabConfiguration customTab)
    {
        if (string.IsNullOrWhiteSpace(customTab.Id))
        {
            customTab.Id = GenerateUniqueId();
        }

        if (!ValidateCustomTab(customTab))
        {
            throw new ArgumentException("A custom tab needs an id and a title.", nameof(customTab));
        }

        await GetCustomTabsAsync();
        var saved = await _dashboardService.SaveCustomTabAsync(MachineCode, ToDto(customTab));
        var added = FromDto(saved!);
        StoreInCache(added);
        return added;
    }

    /// <summary>
    /// Null when the tab is not valid or could not be stored.
    /// </summary>
    public async Task<CustomTabConfiguration?> UpdateCustomTabAsync(CustomTabConfiguration customTab)
    {
        if (!ValidateCustomTab(customTab))
        {
            return null;
        }

        try
        {
            await GetCustomTabsAsync();
            await _dashboardService.SaveCustomTabAsync(MachineCode, ToDto(customTab));
            StoreInCache(customTab);
            return customTab;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error saving custom tab {TabId}", customTab.Id);
            return null;
        }
    }

    public async Task<bool> RemoveCustomTabAsync(string id)
    {
        var machineCode = MachineCode;
        if (string.IsNullOrEmpty(machineCode))
        {
            return false;
        }

        var removed = await _dashboardService.DeleteCustomTabAsync(machineCode, id);
        if (removed)
        {
            _cache?.RemoveAll(t => t.Id == id);
        }

        return removed;
    }

    public async Task SaveCustomTabsAsync(List<CustomTabConfiguration> customTabs)
    {
        foreach (var customTab in customTabs)
        {
            await UpdateCustomTabAsync(customTab);
        }
    }

    public string GenerateUniqueId() => Guid.NewGuid().ToString();

    public bool ValidateCustomTab(CustomTabConfiguration customTab)
    {
        return customTab != null
            && !string.IsNullOrWhiteSpace(customTab.Id)
            && !string.IsNullOrWhiteSpace(customTab.Title);
    }

    public void InvalidateCache()
    {
        _cache = null;
        _cachedMachineCode = null;
    }

    private void StoreInCache(CustomTabConfiguration customTab)
    {
        if (_cache == null)
        {
            return;
        }

        var index = _cache.FindIndex(t => t.Id == customTab.Id);
        if (index >= 0)
        {
            _cache[index] = customTab;
        }
        else
        {
            _cache.Add(customTab);
        }
    }

    private static CustomTabConfiguration FromDto(CustomTabConfigDto dto) => new()
    {
        Id = dto.Id,
        Title = dto.Title,
        IsActive = dto.IsActive,
        Graphs = dto.Graphs?.ToList() ?? new List<GraphConfiguration>(),
    };

    private static CustomTabConfigDto ToDto(CustomTabConfiguration tab) => new()
    {
        Id = tab.Id,
        Title = tab.Title,
        IsActive = tab.IsActive,
        Graphs = tab.Graphs.ToList(),
    };
}
