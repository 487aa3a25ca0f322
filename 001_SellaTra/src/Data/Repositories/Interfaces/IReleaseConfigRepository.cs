using SellaTra.Presentation.Models.Diagnosis;

namespace SellaTra.Data.Repositories.Interfaces;

/// <summary>
/// Read-only source of release condition configurations, either in full or filtered by group.
/// </summary>
public interface IReleaseConfigRepository
{
    /// <summary>
    /// Retrieves all release data configurations from the database
    /// </summary>
    Task<List<ReleaseDataConfiguration>> GetReleaseDataAsync();

    /// <summary>
    /// Retrieves release data configurations by group ID
    /// </summary>
    Task<List<ReleaseDataConfiguration>> GetReleaseDataByGroupIdAsync(int groupId);
}
