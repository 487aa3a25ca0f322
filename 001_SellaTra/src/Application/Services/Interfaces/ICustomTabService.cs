/*
 * Declares the contract for custom dashboard tab configurations: asynchronous list, lookup-by-id,
 * add, update, remove and bulk save, plus synchronous methods for id generation, validation and
 * cache invalidation.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SellaTra.Presentation.Models.Dashboard;

namespace SellaTra.Application.Services.Interfaces;

public interface ICustomTabService
{
    Task<List<CustomTabConfiguration>> GetCustomTabsAsync();
    Task<CustomTabConfiguration?> GetCustomTabAsync(string id);
    Task<CustomTabConfiguration> AddCustomTabAsync(CustomTabConfiguration customTab);
    /// <summary>
    /// Returns a nullable configuration, unlike AddCustomTabAsync, so callers must handle a null
    /// result.
    /// </summary>
    Task<CustomTabConfiguration?> UpdateCustomTabAsync(CustomTabConfiguration customTab);
    Task<bool> RemoveCustomTabAsync(string id);
    Task SaveCustomTabsAsync(List<CustomTabConfiguration> customTabs);
    string GenerateUniqueId();
    bool ValidateCustomTab(CustomTabConfiguration customTab);
    void InvalidateCache();
}
