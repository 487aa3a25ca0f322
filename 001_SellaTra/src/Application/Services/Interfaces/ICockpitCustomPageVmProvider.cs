using SellaTra.Presentation.ViewModels.Cockpit;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Caches one view model per custom page id, so the same page keeps its state between visits.
    /// </summary>
    public interface ICockpitCustomPageVmProvider
    {
        /// <summary>
        /// Returns the cached view model for pageId.
        /// </summary>
        CockpitCustomPageViewModel Get(string pageId);

        /// <summary>
        /// Drops the cached VM for a page (e.g. when the page is deleted).
        /// </summary>
        void Remove(string pageId);
    }
}
