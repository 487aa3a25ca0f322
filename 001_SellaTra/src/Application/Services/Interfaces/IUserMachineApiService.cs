using SellaTra.Presentation.Models.Api;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Per-user project / machine list and machine signal status.
    /// </summary>
    public interface IUserMachineApiService
    {
        /// <summary>
        /// Projects visible to the current authenticated user.
        /// </summary>
        Task<IReadOnlyList<BackendProjectDto>> GetProjectsForCurrentUserAsync();

        /// <summary>Machines under a project.</summary>
        Task<IReadOnlyList<MachineConfigDto>> GetMachinesForProjectAsync(int projectApiId);

        /// <summary>
        /// Mode-status snapshot — online status and current mode in one read.
        /// </summary>
        Task<MachineStatusDto> GetCurrentModeStatusAsync();

        /// <summary>
        /// Current PLC connection flag.
        /// </summary>
        Task<PlcConnectedStatusDto> GetPlcConnectedStatusAsync();

        /// <summary>
        /// Advance signal. Returns null when not available.
        /// </summary>
        Task<bool?> IsAdvanceAsync();

        /// <summary>
        /// Current ring number.
        /// </summary>
        Task<CurrentRingDto> GetCurrentRingAsync();

        /// <summary>
        /// Current stroke.
        /// </summary>
        Task<CurrentStrokeDto> GetCurrentStrokeAsync();

        /// <summary>
        /// Current chainage.
        /// </summary>
        Task<CurrentChainageDto> GetCurrentChainageAsync();

        /// <summary>
        /// Last successful PLC poll timestamp. Returns <c>null</c> when not available.
        /// </summary>
        Task<System.DateTime?> GetLastUpdatedTimeAsync();

        /// <summary>
        /// Current cutter-head rotation animation angle in degrees.
        /// Returns <c>null</c> when not available.
        /// </summary>
        Task<double?> GetCurrentRotationAnimationAngleAsync();
    }
}
