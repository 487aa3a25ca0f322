using SellaTra.Application.Configuration;
using SellaTra.Presentation.Models;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Service for managing project selection and persistence
    /// Persists the selected project by code in appsettings.json
    /// </summary>
    public interface IProjectService
    {
        /// <summary>
        /// Gets the currently selected project from the persisted configuration
        /// </summary>
        Task<ProjectConfig?> GetSelectedProjectAsync();

        /// <summary>
        /// Gets all available projects
        /// </summary>
        Task<List<ProjectConfig>> GetAllProjectsAsync();

        /// <summary>
        /// Sets the currently selected project and persists it to appsettings.json
        /// </summary>
        Task SetSelectedProjectAsync(ProjectConfig project);

        /// <summary>
        /// Gets available machines for the selected project
        /// </summary>
        Task<IEnumerable<MachineConfiguration>> GetAvailableMachinesAsync();
    }
}
