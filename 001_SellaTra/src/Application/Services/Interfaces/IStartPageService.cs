using SellaTra.Presentation.Models;
using System;
using System.Threading.Tasks;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Interface for start page data service
    /// </summary>
    public interface IStartPageService
    {
        /// <summary>
        /// Gets the current ring number
        /// </summary>
        /// <returns>Current ring number or null if not available</returns>
        Task<int?> GetCurrentRingAsync();

        /// <summary>
        /// Gets the current chainage
        /// </summary>
        /// <returns>Current chainage or null if not available</returns>
        Task<double?> GetCurrentChainageAsync();

        /// <summary>
        /// Gets the current TBM mode description
        /// </summary>
        /// <returns>Current TBM mode</returns>
        Task<string> GetCurrentModeAsync();

        /// <summary>
        /// Gets the server offline timeout
        /// </summary>
        /// <returns>Offline timeout DateTime or null if not available</returns>
        Task<DateTime?> GetOfflineTimeoutAsync();

        /// <summary>
        /// Gets comprehensive start page data
        /// </summary>
        /// <returns>StartPageData with all available information</returns>
        Task<StartPageData> GetStartPageDataAsync();

        /// <summary>
        /// Retrieves the current tunnel progress
        /// </summary>
        /// <returns>Tuple of current chainage and target chainage</returns>
        Task<(double currentChainage, double targetChainage)> GetTunnelProgressAsync();

        /// <summary>
        /// Retrieves the tunnel progress text based on current tunnel state
        /// </summary>
        /// <returns>String representation of tunnel progress for display</returns>
        Task<string> GetProgressTextAsync();

        /// <summary>
        /// Retrieves the server connection status text
        /// </summary>
        /// <returns>Connection status text</returns>
        Task<string> GetConnectionStatusTextAsync();
    }
}
