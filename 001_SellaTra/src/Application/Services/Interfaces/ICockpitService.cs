using SellaTra.Presentation.Models.Admin;
using SellaTra.Presentation.Models.Api;
using SellaTra.Presentation.Models.Cockpit;
using SellaTra.Presentation.ViewModels.Cockpit;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// The cockpit's backend data of the selected machine: its tabs and info pages with their
    /// configuration, the home gauges, the tag tree and the user's custom pages, and the excavation
    /// samples. Reads answer empty (or null) without a selected machine or an answer.
    /// </summary>
    public interface ICockpitService
    {
        /// <summary>The home gauges, one display per slot (its gauges switch in place).</summary>
        Task<IReadOnlyList<GaugeDisplayViewModel>> GetGaugeDisplaysAsync();

        Task<IReadOnlyList<CockpitTabSummaryDto>> GetTabsAsync();

        /// <summary>The tab's configuration JSON, or null.</summary>
        Task<string?> GetTabConfigAsync(string tabId);

        Task<IReadOnlyList<CockpitInfoPageSummaryDto>> GetInfoPagesAsync();

        /// <summary>The info page's configuration: a layout, or null.</summary>
        Task<LayoutDefinition?> GetInfoPageLayoutAsync(string pageId);

        Task<IReadOnlyList<TreeConfiguration>> GetTagTreeAsync();

        Task<IReadOnlyList<CustomPageSummaryDto>> GetCustomPagesAsync();

        Task<CustomPageDto?> GetCustomPageAsync(string pageId);

        /// <summary>Stores a new page; the stored page (with its id and version), or null.</summary>
        Task<CustomPageDto?> AddCustomPageAsync(CustomPageDto page);

        /// <summary>
        /// Saves the page read at page.Version; on success page.Version is the new version.
        /// Conflict when it changed since, Forbidden when it is not the user's.
        /// </summary>
        Task<CustomPageSaveResult> SaveCustomPageAsync(CustomPageDto page);

        Task<bool> DeleteCustomPageAsync(string pageId);

        /// <summary>The minute samples of the current ring.</summary>
        Task<IReadOnlyList<CurrentAdvanceRawSample>> GetCurrentAdvanceSamplesAsync();

        /// <summary>The minute samples of belt scale 1 or 2 over the last rings.</summary>
        Task<IReadOnlyList<ExcavationHistoryRawSample>> GetExcavationHistorySamplesAsync(int beltScale, int rings);

        Task<IReadOnlyList<GroutHistoryRawSample>> GetGroutHistorySamplesAsync(int rings);
    }
}
