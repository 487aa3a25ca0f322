using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Api;

namespace SellaTra.Application.Services;

/// <summary>
/// The signed-in user's projects and machines, and the live status of the selected machine
/// (api/users/me/projects, api/projects/{id}/machines, api/machines/{machineCode}/...). The status
/// reads return null while no machine is selected or when the backend has no answer.
/// </summary>
public class UserMachineApiService : BaseApiService, IUserMachineApiService
{
    private readonly IServiceProvider _serviceProvider;
    private IProjectMachineContext? _projectMachineContext;

    public UserMachineApiService(
        IHttpClientFactory httpClientFactory,
        ILogger<UserMachineApiService> logger,
        IServiceProvider serviceProvider,
        IInfoCenterService? infoCenterService = null)
        : base(httpClientFactory.CreateClient("ApiClient"), logger, infoCenterService: infoCenterService)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// The context loads its lists through this service, so it is resolved on first use instead of
    /// being injected.
    /// </summary>
    private IProjectMachineContext ProjectMachineContext =>
        _projectMachineContext ??= _serviceProvider.GetRequiredService<IProjectMachineContext>();

    public async Task<IReadOnlyList<BackendProjectDto>> GetProjectsForCurrentUserAsync() =>
        await GetAsync<List<BackendProjectDto>>("api/users/me/projects") ?? new List<BackendProjectDto>();

    public async Task<IReadOnlyList<MachineConfigDto>> GetMachinesForProjectAsync(int projectApiId) =>
        await GetAsync<List<MachineConfigDto>>($"api/projects/{projectApiId}/machines") ?? new List<MachineConfigDto>();

    public Task<MachineStatusDto> GetCurrentModeStatusAsync() => GetMachineValueAsync<MachineStatusDto>("mode-status");

    public Task<PlcConnectedStatusDto> GetPlcConnectedStatusAsync() => GetMachineValueAsync<PlcConnectedStatusDto>("plc-connected");

    public async Task<bool?> IsAdvanceAsync() => (await GetMachineValueAsync<AdvanceDto>("advance"))?.IsAdvance;

    public Task<CurrentRingDto> GetCurrentRingAsync() => GetMachineValueAsync<CurrentRingDto>("ring");

    public Task<CurrentStrokeDto> GetCurrentStrokeAsync() => GetMachineValueAsync<CurrentStrokeDto>("stroke");

    public Task<CurrentChainageDto> GetCurrentChainageAsync() => GetMachineValueAsync<CurrentChainageDto>("chainage");

    public async Task<DateTime?> GetLastUpdatedTimeAsync() =>
        (await GetMachineValueAsync<LastUpdatedDto>("last-updated"))?.LastUpdated?.LocalDateTime;

    public async Task<double?> GetCurrentRotationAnimationAngleAsync() =>
        (await GetMachineValueAsync<RotationAngleDto>("rotation-angle"))?.Angle;

    /// <summary>
    /// Null without a selected machine, for an error status, or when the backend cannot be
    /// reached (the timers of the cockpit and the dashboard call these reads and expect no throw).
    /// </summary>
    private async Task<T?> GetMachineValueAsync<T>(string value) where T : class
    {
        var machineCode = ProjectMachineContext.SelectedMachineCode;
        if (string.IsNullOrEmpty(machineCode)) return null;

        try
        {
            return await GetAsync<T>($"api/machines/{Uri.EscapeDataString(machineCode)}/{value}");
        }
        catch (Exception ex) when (ex is HttpRequestException or System.Text.Json.JsonException or TaskCanceledException)
        {
            Logger.LogWarning("Reading {Value} of machine {MachineCode} failed: {Message}", value, machineCode, ex.Message);
            return null;
        }
    }

    private sealed record AdvanceDto(bool? IsAdvance);

    private sealed record LastUpdatedDto(DateTimeOffset? LastUpdated);

    private sealed record RotationAngleDto(double? Angle);
}
