/*
 * Gathers start-page figures for the selected machine. Ring, chainage and mode come from backend
 * reads, the totals and names from the selected machine and project, and the connection text from
 * the server status service. No value is cached here, so each call asks again.
 */
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models;

namespace SellaTra.Application.Services;

/// <summary>
/// The start page's figures for the selected machine: live values through
/// <see cref="IUserMachineApiService"/>, the machine's totals from <see cref="IProjectMachineContext"/>,
/// the online state through <see cref="IServerStatusService"/>; numbers use the user's separators.
/// </summary>
public class StartPageService : IStartPageService
{
    private readonly IUserMachineApiService _userMachineApiService;
    private readonly IServerStatusService _serverStatusService;
    private readonly IProjectMachineContext _projectMachineContext;
    private readonly INumberFormatService _numberFormatService;

    public StartPageService(
        IUserMachineApiService userMachineApiService,
        IServerStatusService serverStatusService,
        IProjectMachineContext projectMachineContext,
        INumberFormatService numberFormatService)
    {
        _userMachineApiService = userMachineApiService;
        _serverStatusService = serverStatusService;
        _projectMachineContext = projectMachineContext;
        _numberFormatService = numberFormatService;
    }

    /// <summary>
    /// These give null, or an empty mode, wherever the user machine service gives null, for example
    /// with no machine selected or no answer from the backend.
    /// </summary>
    public async Task<int?> GetCurrentRingAsync() => (await _userMachineApiService.GetCurrentRingAsync())?.Ring;

    public async Task<double?> GetCurrentChainageAsync() => (await _userMachineApiService.GetCurrentChainageAsync())?.Chainage;

    public async Task<string> GetCurrentModeAsync() => (await _userMachineApiService.GetCurrentModeStatusAsync())?.Mode ?? string.Empty;

    public Task<DateTime?> GetOfflineTimeoutAsync() =>
        _serverStatusService.GetOfflineTimeoutAsync(_projectMachineContext.SelectedMachineCode);

    /// <summary>
    /// Ring and chainage are two separate reads, so they may come from different moments. A missing
    /// value shows as 0, and the chainage is rounded to even: 1234.5 becomes 1234 and 1234.6
    /// becomes 1235. The name falls back from display name to machine code to empty.
    /// </summary>
    public async Task<StartPageData> GetStartPageDataAsync()
    {
        var machine = _projectMachineContext.SelectedMachine;
        var ring = await GetCurrentRingAsync();
        var chainage = await GetCurrentChainageAsync();
        return new StartPageData(
            ring ?? 0,
            (int)Math.Round(chainage ?? 0),
            machine?.RingTotal ?? 0,
            machine?.TunnelLength ?? 0,
            machine?.MachineTypeName ?? string.Empty,
            machine?.DisplayName ?? machine?.MachineCode ?? string.Empty,
            _projectMachineContext.SelectedProject?.Name ?? string.Empty);
    }

    public async Task<(double currentChainage, double targetChainage)> GetTunnelProgressAsync() =>
        (await GetCurrentChainageAsync() ?? 0, _projectMachineContext.SelectedMachine?.TunnelLength ?? 0);

    /// <summary>
    /// E.g. "1 234.5 m / 3 600.0 m (34.3 %)"; only the chainage while the tunnel length is unknown.
    /// </summary>
    public async Task<string> GetProgressTextAsync()
    {
        var (current, target) = await GetTunnelProgressAsync();
        var format = _numberFormatService.GetNumberFormatInfo();
        // The target check keeps the percentage from dividing by zero; with no machine selected
        // both values are 0 and the text is "0.0 m". Separators come from the user's number
        // format.
        return target > 0
            ? $"{current.ToString("N1", format)} m / {target.ToString("N1", format)} m ({(current / target * 100).ToString("N1", format)} %)"
            : $"{current.ToString("N1", format)} m";
    }

    /// <summary>
    /// "Online", "Offline since {time}" or "No data" (no machine selected, or no data of it).
    /// </summary>
    public async Task<string> GetConnectionStatusTextAsync()
    {
        var machineCode = _projectMachineContext.SelectedMachineCode;
        // The last-updated value is read twice: this read decides "No data", and IsOnlineAsync
        // reads it again to compare with the local time now. The time shown is the last update
        // plus the configured offline window, that is, the moment the server counts as offline.
        var timeout = await _serverStatusService.GetOfflineTimeoutAsync(machineCode);
        if (timeout == null) return "No data";
        return await _serverStatusService.IsOnlineAsync(machineCode)
            ? "Online"
            : $"Offline since {timeout.Value:g}";
    }
}
