using System.Threading.Tasks;

namespace SellaTra.Presentation.Models.Maintenance
{
    /// <summary>
    /// Allows a page/ViewModel to hook into page navigation so unsaved input can be protected.
    /// </summary>
    public interface INavigationGuard
    {
        /// <summary>
        /// Returns true when navigation can continue (after applying the requested behavior, e.g. discard or save).
        /// </summary>
        Task<bool> CanNavigateAwayAsync(NavigationLeaveBehavior behavior = NavigationLeaveBehavior.Prompt);
    }
}
