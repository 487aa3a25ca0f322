using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models;

namespace SellaTra.Application.Services;

/// <summary>
/// A feature is available when the machine does not list it among its disabled features
/// (api/machines/{machineCode}/disabled-features) and the project has it among its active
/// features (api/projects/{projectId}/features); feature codes are the ApplicationFeature names.
/// Without a selected machine nothing is restricted. The lists are read at each query, so a change
/// on the backend shows the next time the shell asks.
/// </summary>
public class FeatureAvailabilityService : BaseApiService, IFeatureAvailabilityService
{
    private readonly IProjectMachineContext _projectMachineContext;

    public FeatureAvailabilityService(
        IHttpClientFactory httpClientFactory,
        ILogger<FeatureAvailabilityService> logger,
        IProjectMachineContext projectMachineContext,
        IInfoCenterService? infoCenterService = null)
        : base(httpClientFactory.CreateClient("ApiClient"), logger, infoCenterService: infoCenterService)
    {
        _projectMachineContext = projectMachineContext;
    }

    public async Task<FeatureAvailability> GetAvailabilityAsync(ApplicationFeature feature)
    {
        var machine = _projectMachineContext.SelectedMachine;
        var project = _projectMachineContext.SelectedProject;
        if (machine == null || project == null)
        {
            return FeatureAvailability.Enabled;
        }

        var code = Uri.EscapeDataString(machine.MachineCode);
        List<string> disabled, active;
        try
        {
            disabled = await GetAsync<List<string>>($"api/machines/{code}/disabled-features") ?? new List<string>();
            active = await GetAsync<List<string>>($"api/projects/{project.Id}/features") ?? new List<string>();
        }
        catch (HttpRequestException)
        {
            // The shell calls this from event handlers; while the backend cannot be reached the
            // menu is gated by the connection state instead, and the lists are read next time.
            return FeatureAvailability.Enabled;
        }

        var tbm = ProjectMachineContext.ToTbm(machine);
        tbm.DisabledFeatures = disabled
            .Select(name => Enum.TryParse<ApplicationFeature>(name, true, out var f) ? f : (ApplicationFeature?)null)
            .OfType<ApplicationFeature>()
            .ToList();

        var availability = GetAvailability(feature, tbm);
        if (availability.IsEnabled && !active.Contains(feature.ToString(), StringComparer.OrdinalIgnoreCase))
        {
            return new FeatureAvailability(false, $"{feature} is not active for project {project.Name}");
        }

        return availability;
    }

    public FeatureAvailability GetAvailability(ApplicationFeature feature, TBM machine) =>
        machine.DisabledFeatures.Contains(feature)
            ? new FeatureAvailability(false, $"{feature} is not available for {machine.DisplayName}")
            : FeatureAvailability.Enabled;
}
