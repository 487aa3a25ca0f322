using SellaTra.Presentation.Models.Api;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Service for preloading / caching events (TIMESERIES_ERROR rows) for a given
    /// period, so that subsequent event queries can be served from memory.
    /// </summary>
    public interface IErrorCachingService
    {
        /// <summary>
        /// Fetches all events for the given period and stores them in the local cache
        /// </summary>
        Task CacheStateErrorsAsync(string machineCode, DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default);
    }
}
