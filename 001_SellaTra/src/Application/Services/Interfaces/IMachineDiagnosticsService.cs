using SellaTra.Presentation.Models;
using SellaTra.Presentation.Models.Admin;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Read-only diagnostics for a project's machines. Live values are keyed by machine code, and
    /// tag lists by project and machine id.
    /// </summary>
    public interface IMachineDiagnosticsService
    {
        /// <summary>
        /// Fetches device statuses for a project
        /// </summary>
        Task<IReadOnlyList<DeviceStatusDto>> GetDeviceStatusesAsync(int projectId, CancellationToken ct = default);

        /// <summary>
        /// Fetches current ring number for a machine
        /// </summary>
        Task<CurrentRingDto> GetCurrentRingAsync(string machineCode, CancellationToken ct = default);

        /// <summary>
        /// Fetches current machine mode for a machine
        /// </summary>
        Task<MachineModeDto> GetCurrentModeAsync(string machineCode, CancellationToken ct = default);

        /// <summary>
        /// Fetches current stroke for a machine
        /// </summary>
        Task<CurrentStrokeDto> GetCurrentStrokeAsync(string machineCode, CancellationToken ct = default);

        /// <summary>
        /// Fetches current chainage for a machine
        /// </summary>
        Task<CurrentChainageDto> GetCurrentChainageAsync(string machineCode, CancellationToken ct = default);

        /// <summary>
        /// Fetches PLC connection status for a machine
        /// </summary>
        Task<PlcConnectionDto> GetPlcConnectionAsync(string machineCode, CancellationToken ct = default);

        /// <summary>
        /// Fetches alert tags for a machine
        /// </summary>
        Task<IReadOnlyList<MachineTagDto>> GetAlertTagsAsync(int projectId, int machineId, CancellationToken ct = default);

        /// <summary>
        /// Fetches error tags for a machine
        /// </summary>
        Task<IReadOnlyList<MachineTagDto>> GetErrorTagsAsync(int projectId, int machineId, CancellationToken ct = default);

        /// <summary>
        /// Fetches IO tags for a machine
        /// </summary>
        Task<IReadOnlyList<MachineTagDto>> GetIOTagsAsync(int projectId, int machineId, CancellationToken ct = default);

        /// <summary>
        /// Fetches PLC tags for a machine
        /// </summary>
        Task<IReadOnlyList<MachineTagDto>> GetPLCTagsAsync(int projectId, int machineId, CancellationToken ct = default);

        /// <summary>
        /// Fetches all active errors for a machine
        /// </summary>
        Task<IReadOnlyList<Presentation.Models.TimeSeriesErrorDto>> GetLiveErrorsAsync(string machineCode, CancellationToken ct = default);

        /// <summary>
        /// Gets today's errors summary directly from the server (SQL aggregation)
        /// </summary>
        Task<IReadOnlyList<ErrorSummaryItemDto>> GetTodayErrorsAsync(string machineCode, CancellationToken ct = default);

        /// <summary>
        /// Gets yesterday's errors summary directly from the server (SQL aggregation)
        /// </summary>
        Task<IReadOnlyList<ErrorSummaryItemDto>> GetYesterdayErrorsAsync(string machineCode, CancellationToken ct = default);

        /// <summary>
        /// Gets today's warnings from backend
        /// </summary>
        Task<IReadOnlyList<Presentation.Models.TimeSeriesErrorDto>> GetTodayWarningsAsync(string machineCode, CancellationToken ct = default);

        /// <summary>
        /// Gets today's alarms from backend
        /// </summary>
        Task<IReadOnlyList<Presentation.Models.TimeSeriesErrorDto>> GetTodayAlarmsAsync(string machineCode, CancellationToken ct = default);

        /// <summary>
        /// Gets yesterday's warnings from backend
        /// </summary>
        Task<IReadOnlyList<Presentation.Models.TimeSeriesErrorDto>> GetYesterdayWarningsAsync(string machineCode, CancellationToken ct = default);

        /// <summary>
        /// Gets yesterday's alarms from backend
        /// </summary>
        Task<IReadOnlyList<Presentation.Models.TimeSeriesErrorDto>> GetYesterdayAlarmsAsync(string machineCode, CancellationToken ct = default);

        /// <summary>
        /// Loads all diagnostic data for a specific machine
        /// </summary>
        Task<MachineDiagnosticSummaryDto> LoadMachineDiagnosticsAsync(int projectId, MachineDetailDto machine, CancellationToken ct = default);
    }
}
