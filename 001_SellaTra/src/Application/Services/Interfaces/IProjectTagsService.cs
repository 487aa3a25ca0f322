using SellaTra.Presentation.Models.ProjectTags;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Service for fetching project-level tags (dates, statistics, live data).
    /// Fetches data from API endpoints and manages real-time updates via polling.
    /// </summary>
    public interface IProjectTagsService
    {
        /// <summary>
        /// Fetches current project tags snapshot filtered by machine.
        /// Single API call returning all dates, statistics, and live data combined.
        /// </summary>
        /// <param name="machineCode">Machine code to filter timeseries data</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>ProjectTags object with current data</returns>
        Task<ProjectTags> GetProjectTagsAsync(string machineCode, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the current in-memory project tags snapshot without API call.
        /// Returns null if tags have not been loaded yet.
        /// </summary>
        ProjectTags? CurrentProjectTags { get; }

        /// <summary>
        /// Event fired when project tags are refreshed (manually or via polling)
        /// </summary>
        event EventHandler<ProjectTags>? ProjectTagsRefreshed;

        /// <summary>
        /// Starts background polling for project tags updates at configured interval.
        /// Automatically fetches new data and fires ProjectTagsRefreshed event.
        /// </summary>
        /// <param name="machineCode">Machine code to monitor</param>
        Task StartBackgroundRefreshAsync(string machineCode);

        /// <summary>
        /// Stops background polling
        /// </summary>
        Task StopBackgroundRefreshAsync();

        /// <summary>
        /// Force an immediate refresh of project tags (e.g. after re-populating the tag list).
        /// </summary>
        Task RefreshNowAsync(string machineCode, CancellationToken cancellationToken = default);
    }
}
