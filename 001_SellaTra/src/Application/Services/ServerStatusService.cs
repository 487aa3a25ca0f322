using System.Globalization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;

namespace SellaTra.Application.Services;

/// <summary>
/// A machine's server status from the backend (api/machines/{machineCode}/mode-status and
/// /last-updated). The server counts as offline once its last data is older than
/// "ServerStatus:OfflineAfterSeconds" (configuration, default 120 s).
/// </summary>
public class ServerStatusService : BaseApiService, IServerStatusService
{
    private readonly TimeProvider _timeProvider;
    private readonly TimeSpan _offlineAfter;

    public ServerStatusService(
        IHttpClientFactory httpClientFactory,
        ILogger<ServerStatusService> logger,
        IConfiguration configuration,
        AppTimeProvider? appTimeProvider = null,
        IInfoCenterService? infoCenterService = null)
        : base(httpClientFactory.CreateClient("ApiClient"), logger, appTimeProvider, infoCenterService)
    {
        _timeProvider = appTimeProvider ?? TimeProvider.System;
        _offlineAfter = TimeSpan.FromSeconds(
            double.TryParse(configuration["ServerStatus:OfflineAfterSeconds"], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) && seconds > 0
                ? seconds
                : 120);
    }

    /// <summary>
    /// The moment the server counts as offline unless newer data arrives (local time); null when
    /// the backend knows no data of the machine.
    /// </summary>
    public async Task<DateTime?> GetOfflineTimeoutAsync(string machineCode)
    {
        var lastUpdated = (await GetMachineValueAsync<LastUpdatedDto>(machineCode, "last-updated"))?.LastUpdated;
        return lastUpdated is { } last ? (last + _offlineAfter).LocalDateTime : null;
    }

    public async Task<bool> IsOnlineAsync(string machineCode)
    {
        var timeout = await GetOfflineTimeoutAsync(machineCode);
        return timeout.HasValue && timeout.Value > _timeProvider.GetLocalNow().DateTime;
    }

    public async Task<string> GetCurrentModeAsync(string machineCode) =>
        (await GetMachineValueAsync<ModeStatusDto>(machineCode, "mode-status"))?.Mode ?? string.Empty;

    public async Task<int?> GetCurrentModeIdAsync(string machineCode) =>
        (await GetMachineValueAsync<ModeStatusDto>(machineCode, "mode-status"))?.ModeId;

    private async Task<T?> GetMachineValueAsync<T>(string machineCode, string value) where T : class =>
        string.IsNullOrEmpty(machineCode)
            ? null
            : await GetAsync<T>($"api/machines/{Uri.EscapeDataString(machineCode)}/{value}");

    private sealed record ModeStatusDto(string? Mode, int? ModeId);

    private sealed record LastUpdatedDto(DateTimeOffset? LastUpdated);
}
