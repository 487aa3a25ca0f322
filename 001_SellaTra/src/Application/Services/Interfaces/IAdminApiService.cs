/*
 * Declares the asynchronous contract for admin and dashboard work. It covers API tool listing and
 * execution, CRUD for projects, machines and users, user-project assignments, project feature
 * activation and per-user feature denials, and per-machine cockpit tabs and info pages. Every
 * method returns a Task and takes an optional cancellation token that defaults to none. Most
 * records are keyed by an integer id. Assignments are keyed by the user and project id pair
 * instead. Cockpit tabs and info pages are keyed by project id, machine id and a string id.
 */
using SellaTra.Presentation.Models.Admin;
using SellaTra.Presentation.Models.Api;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Service for Admin API operations
    /// </summary>
    public interface IAdminApiService
    {
        // Admin API Tools
        Task<IReadOnlyList<AdminApiToolDefinition>> GetApiToolsAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// Runs one tool described by the request object. The outcome comes back as a result object
        /// rather than a plain value.
        /// </summary>
        Task<AdminApiToolExecutionResult> ExecuteToolAsync(AdminApiToolExecutionRequest request, CancellationToken cancellationToken = default);

        // Users
        Task<IReadOnlyList<UserDto>> GetUsersAsync(CancellationToken cancellationToken = default);

        // Projects/Machines
        Task<IReadOnlyList<BackendProjectDto>> GetProjectsAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// The projectId is nullable and defaults to null, so callers may omit it.
        /// GetMachinesByProjectAsync, by contrast, requires a project id.
        /// </summary>
        Task<IReadOnlyList<MachineConfigDto>> GetMachinesAsync(int? projectId = null, CancellationToken cancellationToken = default);

        // Admin - Projects CRUD
        Task<ProjectDto> GetProjectAsync(int id, CancellationToken cancellationToken = default);
        /// <summary>
        /// Create and update take separate request types, and update also takes the target id. Both
        /// return the resulting ProjectDto.
        /// </summary>
        Task<ProjectDto> CreateProjectAsync(CreateProjectRequest request, CancellationToken cancellationToken = default);
        Task<ProjectDto> UpdateProjectAsync(int id, UpdateProjectRequest request, CancellationToken cancellationToken = default);
        /// <summary>
        /// Deletion reports its outcome only as a bool rather than returning the removed record.
        /// </summary>
        Task<bool> DeleteProjectAsync(int id, CancellationToken cancellationToken = default);

        // Admin - Machines CRUD
        Task<MachineDto> GetMachineAsync(int id, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns the same MachineConfigDto shape as GetMachinesAsync, whereas the single-machine
        /// lookup above returns a MachineDto.
        /// </summary>
        Task<IReadOnlyList<MachineConfigDto>> GetMachinesByProjectAsync(int projectId, CancellationToken cancellationToken = default);
        Task<MachineDto> CreateMachineAsync(CreateMachineRequest request, CancellationToken cancellationToken = default);
        Task<MachineDto> UpdateMachineAsync(int id, UpdateMachineRequest request, CancellationToken cancellationToken = default);
        Task<bool> DeleteMachineAsync(int id, CancellationToken cancellationToken = default);

        // Admin - Users CRUD
        Task<UserDto> GetUserAsync(int id, CancellationToken cancellationToken = default);
        Task<IReadOnlyList<UserDto>> GetUsersByProjectAsync(int projectId, CancellationToken cancellationToken = default);
        Task<UserDto> CreateUserAsync(CreateUserRequest request, CancellationToken cancellationToken = default);
        Task<UserDto> UpdateUserAsync(int id, UpdateUserRequest request, CancellationToken cancellationToken = default);
        Task<bool> DeleteUserAsync(int id, CancellationToken cancellationToken = default);

        // Admin - User-Project Assignments
        Task<IReadOnlyList<AssignmentDto>> GetAssignmentsByUserAsync(int userId, CancellationToken cancellationToken = default);
        Task<IReadOnlyList<AssignmentDto>> GetAssignmentsByProjectAsync(int projectId, CancellationToken cancellationToken = default);
        Task<AssignmentDto> CreateAssignmentAsync(CreateAssignmentRequest request, CancellationToken cancellationToken = default);
        /// <summary>
        /// Update reuses CreateAssignmentRequest as its body. It locates the assignment by the
        /// userId and projectId pair, since assignments have no id of their own.
        /// </summary>
        Task<AssignmentDto> UpdateAssignmentAsync(int userId, int projectId, CreateAssignmentRequest request, CancellationToken cancellationToken = default);
        /// <summary>
        /// Deletion also identifies the assignment only by the user and project id pair.
        /// </summary>
        Task<bool> DeleteAssignmentAsync(int userId, int projectId, CancellationToken cancellationToken = default);

        // Admin - Project Features
        Task<IReadOnlyList<FeatureDefinition>> GetFeatureCatalogAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// Unlike the catalog, which returns full FeatureDefinition objects, this returns only
        /// feature code strings. Those codes are what activation and denial calls take.
        /// </summary>
        Task<IReadOnlyList<string>> GetProjectFeaturesAsync(int projectId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Activation and deactivation both address a feature by project id plus its string code.
        /// </summary>
        Task<bool> ActivateFeatureAsync(int projectId, string featureCode, CancellationToken cancellationToken = default);
        Task<bool> DeactivateFeatureAsync(int projectId, string featureCode, CancellationToken cancellationToken = default);

        // Admin - User Feature Denials
        Task<IReadOnlyList<string>> GetUserDeniedFeaturesAsync(int userId, int projectId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Denying takes a request object, while removing a denial takes user id, project id and
        /// feature code directly. Denials are therefore scoped to one user within one project.
        /// </summary>
        Task<bool> DenyFeatureAsync(DenyFeatureRequest request, CancellationToken cancellationToken = default);
        Task<bool> RemoveFeatureDenialAsync(int userId, int projectId, string featureCode, CancellationToken cancellationToken = default);

        // Dashboard
        Task<IReadOnlyList<ProjectDetailDto>> GetDashboardProjectsAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// Dashboard queries return detail DTOs, which differ from the plain DTOs that the CRUD
        /// methods above use.
        /// </summary>
        Task<ProjectDetailDto> GetDashboardProjectDetailAsync(int projectId, CancellationToken cancellationToken = default);
        Task<IReadOnlyList<MachineDetailDto>> GetDashboardMachinesAsync(CancellationToken cancellationToken = default);
        Task<MachineDetailDto> GetDashboardMachineDetailAsync(int id, CancellationToken cancellationToken = default);
        Task<IReadOnlyList<MachineDetailDto>> GetDashboardMachinesForProjectAsync(int projectId, CancellationToken cancellationToken = default);
        Task<IReadOnlyList<ProjectFeatureDto>> GetDashboardProjectFeaturesAsync(int projectId, CancellationToken cancellationToken = default);

        // Dashboard - Cockpit Tabs
        Task<IReadOnlyList<CockpitTabSummaryDto>> GetCockpitTabsAllAsync(int projectId, int machineId, CancellationToken cancellationToken = default);
        Task<CockpitTabSummaryDto> AddCockpitTabAsync(int projectId, int machineId, AddTabRequest request, CancellationToken cancellationToken = default);
        /// <summary>
        /// Tab configuration is read back as a raw string rather than a typed object.
        /// </summary>
        Task<string> GetCockpitTabConfigAsync(int projectId, int machineId, string tabId, CancellationToken cancellationToken = default);
        /// <summary>
        /// The upsert writes the configuration for the given tab id and returns the tab's summary
        /// rather than the configuration string.
        /// </summary>
        Task<CockpitTabSummaryDto> UpsertCockpitTabConfigAsync(int projectId, int machineId, string tabId, UpsertTabConfigRequest request, CancellationToken cancellationToken = default);
        Task<bool> DeleteCockpitTabAsync(int projectId, int machineId, string tabId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Enabling and disabling go through a SetEnabledRequest. Info pages below use the same
        /// request type.
        /// </summary>
        Task<bool> SetCockpitTabEnabledAsync(int projectId, int machineId, string tabId, SetEnabledRequest request, CancellationToken cancellationToken = default);

        // Dashboard - Cockpit Info Pages
        Task<IReadOnlyList<CockpitInfoPageSummaryDto>> GetCockpitInfoPagesAllAsync(int projectId, int machineId, CancellationToken cancellationToken = default);
        Task<CockpitInfoPageSummaryDto> AddCockpitInfoPageAsync(int projectId, int machineId, AddInfoPageRequest request, CancellationToken cancellationToken = default);
        Task<string> GetCockpitInfoPageConfigAsync(int projectId, int machineId, string pageId, CancellationToken cancellationToken = default);
        Task<CockpitInfoPageSummaryDto> UpsertCockpitInfoPageConfigAsync(int projectId, int machineId, string pageId, UpsertInfoPageConfigRequest request, CancellationToken cancellationToken = default);
        Task<bool> DeleteCockpitInfoPageAsync(int projectId, int machineId, string pageId, CancellationToken cancellationToken = default);
        Task<bool> SetCockpitInfoPageEnabledAsync(int projectId, int machineId, string pageId, SetEnabledRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Carries a single string to subscribers. It is raised independently of the methods'
        /// return values.
        /// </summary>
        event Action<string> AuthorizationFailed;
    }
}
