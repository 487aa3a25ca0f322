using SellaTra.Presentation.Models.Diagnosis;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Service for fetching diagnosis data from various sources
    /// Aggregates data from LiveDataService, ReleaseSensorDataService, and ErrorsService
    /// </summary>
    public interface IDiagnosisDataService
    {
        /// <summary>
        /// Gets all diagnosis page data in one call
        /// Fetches in parallel and returns aggregated result
        /// </summary>
        /// <param name="releaseId">Release ID to fetch data for</param>
        /// <returns>DiagnosisPageData containing all diagnosis information</returns>
        Task<DiagnosisPageData> GetDiagnosisPageDataAsync(int releaseId);
    }
}
