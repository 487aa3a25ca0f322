/*
 * Fetches the signed-in user's backend record and keeps it as CurrentUser until the next load or
 * Clear.
 */
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Auth;

namespace SellaTra.Application.Services;

/// <summary>
/// The backend's record of the signed-in user (api/users/me; the bearer token names the user).
/// </summary>
public class CurrentUserService : BaseApiService, ICurrentUserService
{
    public CurrentUserService(IHttpClientFactory httpClientFactory, ILogger<CurrentUserService> logger, IInfoCenterService? infoCenterService = null)
        : base(httpClientFactory.CreateClient("ApiClient"), logger, infoCenterService: infoCenterService)
    {
    }

    public CurrentBackendUser? CurrentUser { get; private set; }

    public async Task<CurrentBackendUser?> LoadCurrentUserAsync()
    {
        try
        {
            var user = await GetAsync<BackendUserDto>("api/users/me");
            // An error status or an empty body leaves no user; the numeric id is kept as text.
            CurrentUser = user == null ? null : new CurrentBackendUser(user.Id.ToString(), user.DisplayName);
        }
        catch (Exception ex) when (ex is HttpRequestException or System.Text.Json.JsonException or TaskCanceledException)
        {
            Logger.LogWarning("Loading the current user failed: {Message}", ex.Message);
            CurrentUser = null;
        }

        return CurrentUser;
    }

    public void Clear() => CurrentUser = null;

    private sealed record BackendUserDto(int Id, string DisplayName);
}
