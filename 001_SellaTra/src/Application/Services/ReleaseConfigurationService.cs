using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Diagnosis;

namespace SellaTra.Application.Services;

/// <summary>
/// The release conditions of a machine from the backend
/// (api/machines/{machineCode}/release-configuration?projectCode=). An error status or an empty
/// answer gives an empty list; a backend that cannot be reached throws to the caller.
/// </summary>
public class ReleaseConfigurationService : BaseApiService, IReleaseConfigurationService
{
    public ReleaseConfigurationService(
        IHttpClientFactory httpClientFactory,
        ILogger<ReleaseConfigurationService> logger,
        IInfoCenterService? infoCenterService = null)
        : base(httpClientFactory.CreateClient("ApiClient"), logger, infoCenterService: infoCenterService)
    {
    }

    public async Task<List<ReleaseDataConfiguration>> GetReleaseConfigurationAsync(string projectCode, string machineCode) =>
        await GetAsync<List<ReleaseDataConfiguration>>(
            $"api/machines/{Uri.EscapeDataString(machineCode)}/release-configuration?projectCode={Uri.EscapeDataString(projectCode)}")
        ?? new List<ReleaseDataConfiguration>();
}
