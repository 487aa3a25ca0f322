using System;
using System.Threading.Tasks;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Interface for retrieving TBM server status information
    /// </summary>
    public interface IServerStatusService
    {
        /// <summary>
        /// Gets the timeout value for when a server is considered offline
        /// </summary>
        /// <returns>The offline timeout as a DateTime</returns>
        Task<DateTime?> GetOfflineTimeoutAsync(string machineCode);

        /// <summary>
        /// Determines if the server is currently online
        /// </summary>
        /// <returns>True if the server is online, false if offline</returns>
        Task<bool> IsOnlineAsync(string machineCode);

        /// <summary>
        /// Gets the current mode description
        /// </summary>
        /// <returns>The current mode description</returns>
        Task<string> GetCurrentModeAsync(string machineCode);

        /// <summary>
        /// Gets the current mode ID
        /// </summary>
        /// <returns>The current mode ID or null if not available</returns>
        Task<int?> GetCurrentModeIdAsync(string machineCode);
    }
}
