/*
 * Maps the cockpit's calls onto backend paths under the selected machine, escaping the machine
 * code and each id for the URL. Every call needs a selected machine; without one, no request is
 * sent and list calls give an empty list, single reads and adds null, delete false and save
 * Failed. Reads go through the base GET, POST and DELETE helpers, so error statuses come back as
 * null or empty lists. Saving a custom page sends its own PUT instead, to tell a version conflict
 * or a refusal apart from other failures. Gauge rows are grouped into display view models fed by
 * the live data service.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Admin;
using SellaTra.Presentation.Models.Api;
using SellaTra.Presentation.Models.Cockpit;
using SellaTra.Presentation.ViewModels.Cockpit;

namespace SellaTra.Application.Services;

/// <summary>
/// The cockpit's backend paths for the selected machine: api/machines/{machineCode}/cockpit/...
/// (tabs, info pages, gauges, tag tree, custom pages) and api/machines/{machineCode}/excavation/...
/// </summary>
public class CockpitService : BaseApiService, ICockpitService
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly HttpClient _httpClient;
    private readonly IProjectMachineContext _projectMachineContext;
    private readonly ILiveDataService _liveDataService;
    private readonly ILanguageService _languageService;

    public CockpitService(
        IHttpClientFactory httpClientFactory,
        ILogger<CockpitService> logger,
        IProjectMachineContext projectMachineContext,
        ILiveDataService liveDataService,
        ILanguageService languageService,
        IInfoCenterService? infoCenterService = null)
        : base(httpClientFactory.CreateClient("ApiClient"), logger, infoCenterService: infoCenterService)
    {
        // A second client from the same named registration, used only for the custom page PUT,
        // which needs the raw status code; requests on it skip the base class's status logging and
        // backend-reachability reporting.
        _httpClient = httpClientFactory.CreateClient("ApiClient");
        _projectMachineContext = projectMachineContext;
        _liveDataService = liveDataService;
        _languageService = languageService;
    }

    /// <summary>
    /// Null while no machine code is selected; every call below tests it first.
    /// </summary>
    private string? Machine => string.IsNullOrEmpty(_projectMachineContext.SelectedMachineCode)
        ? null
        : Uri.EscapeDataString(_projectMachineContext.SelectedMachineCode);

    public async Task<IReadOnlyList<GaugeDisplayViewModel>> GetGaugeDisplaysAsync()
    {
        // One display per Slot value, ordered by slot ascending; gauges sharing a slot go into the
        // same display in the order the server sent them. Slots 2, 1, 2 give two displays: slot 1
        // with one gauge, then slot 2 with two.
        var gauges = await GetListAsync<HomeGaugeDto>("cockpit/gauges");
        return gauges.GroupBy(g => g.Slot).OrderBy(g => g.Key)
            .Select(slot => new GaugeDisplayViewModel(slot.Select(ToGaugeState).ToList(), _liveDataService, _languageService.GetCustomAppText))
            .ToList();
    }

    public Task<IReadOnlyList<CockpitTabSummaryDto>> GetTabsAsync() => GetListAsync<CockpitTabSummaryDto>("cockpit/tabs");

    /// <summary>
    /// Returns the config as raw JSON text without interpreting it; null on an error status or an
    /// empty body.
    /// </summary>
    public async Task<string?> GetTabConfigAsync(string tabId) =>
        Machine is { } m && await GetAsync<JsonElement?>($"api/machines/{m}/cockpit/tabs/{Uri.EscapeDataString(tabId)}/config") is { } json
            ? json.GetRawText()
            : null;

    public Task<IReadOnlyList<CockpitInfoPageSummaryDto>> GetInfoPagesAsync() => GetListAsync<CockpitInfoPageSummaryDto>("cockpit/info-pages");

    /// <summary>
    /// Unlike the other reads, the layout is deserialised with LayoutJson.Options rather than the
    /// web defaults.
    /// </summary>
    public async Task<LayoutDefinition?> GetInfoPageLayoutAsync(string pageId) =>
        Machine is { } m && await GetAsync<JsonElement?>($"api/machines/{m}/cockpit/info-pages/{Uri.EscapeDataString(pageId)}/config") is { } json
            ? json.Deserialize<LayoutDefinition>(LayoutJson.Options)
            : null;

    public Task<IReadOnlyList<TreeConfiguration>> GetTagTreeAsync() => GetListAsync<TreeConfiguration>("cockpit/tag-tree");

    public Task<IReadOnlyList<CustomPageSummaryDto>> GetCustomPagesAsync() => GetListAsync<CustomPageSummaryDto>("cockpit/custom-pages");

    public async Task<CustomPageDto?> GetCustomPageAsync(string pageId) =>
        Machine is { } m ? await GetAsync<CustomPageDto>($"api/machines/{m}/cockpit/custom-pages/{Uri.EscapeDataString(pageId)}") : null;

    public async Task<CustomPageDto?> AddCustomPageAsync(CustomPageDto page) =>
        Machine is { } m ? await PostAsync<CustomPageDto, CustomPageDto>($"api/machines/{m}/cockpit/custom-pages", page) : null;

    public async Task<CustomPageSaveResult> SaveCustomPageAsync(CustomPageDto page)
    {
        if (Machine is not { } m) return CustomPageSaveResult.Failed;
        try
        {
            using var response = await _httpClient.PutAsJsonAsync($"api/machines/{m}/cockpit/custom-pages/{Uri.EscapeDataString(page.Id)}", page, JsonOptions);
            // 409 and 403 are mapped before the general success test so the caller can tell a
            // version clash or missing rights from other failures; any other non-success status is
            // Failed.
            switch (response.StatusCode)
            {
                case HttpStatusCode.Conflict:
                    return CustomPageSaveResult.Conflict;
                case HttpStatusCode.Forbidden:
                    return CustomPageSaveResult.Forbidden;
            }
            if (!response.IsSuccessStatusCode) return CustomPageSaveResult.Failed;
            // The server's new Version is written back into the caller's page object, so a
            // following save of the same object sends the current version.
            if (await response.Content.ReadFromJsonAsync<CustomPageDto>(JsonOptions) is { } saved) page.Version = saved.Version;
            return CustomPageSaveResult.Success;
        }
        catch (HttpRequestException ex)
        {
            // A network failure here is logged and returned as Failed instead of being thrown,
            // unlike the base helpers.
            Logger.LogError(ex, "Saving custom page {PageId} failed", page.Id);
            return CustomPageSaveResult.Failed;
        }
    }

    /// <summary>
    /// False as well when the server answers an error status.
    /// </summary>
    public async Task<bool> DeleteCustomPageAsync(string pageId) =>
        Machine is { } m && await DeleteAsync($"api/machines/{m}/cockpit/custom-pages/{Uri.EscapeDataString(pageId)}");

    public Task<IReadOnlyList<CurrentAdvanceRawSample>> GetCurrentAdvanceSamplesAsync() =>
        GetListAsync<CurrentAdvanceRawSample>("excavation/current-advance");

    public Task<IReadOnlyList<ExcavationHistoryRawSample>> GetExcavationHistorySamplesAsync(int beltScale, int rings) =>
        GetListAsync<ExcavationHistoryRawSample>($"excavation/history?beltScale={beltScale}&rings={rings}");

    public Task<IReadOnlyList<GroutHistoryRawSample>> GetGroutHistorySamplesAsync(int rings) =>
        GetListAsync<GroutHistoryRawSample>($"excavation/grout-history?rings={rings}");

    /// <summary>api/machines/{machineCode}/{path}; empty without a machine or an answer.</summary>
    private async Task<IReadOnlyList<T>> GetListAsync<T>(string path) =>
        Machine is { } m ? await GetAsync<List<T>>($"api/machines/{m}/{path}") ?? [] : [];

    /// <summary>
    /// A missing unit becomes an empty string and a missing or empty format falls back to "F1", one
    /// fixed-point decimal; the other fields are copied unchanged.
    /// </summary>
    private static GaugeState ToGaugeState(HomeGaugeDto g) => new()
    {
        Id = g.Id,
        SensorId = g.SensorId,
        Label = g.Label,
        Minimum = g.Minimum,
        Maximum = g.Maximum,
        Unit = g.Unit ?? string.Empty,
        Format = string.IsNullOrEmpty(g.Format) ? "F1" : g.Format,
        WarningEnabled = g.WarningEnabled,
        NominalValue = g.NominalValue,
        WarningValue = g.WarningValue,
        IsLevelGauge = g.IsLevelGauge,
        MinWarningValue = g.MinWarningValue,
        MinAlarmValue = g.MinAlarmValue,
        MaxWarningValue = g.MaxWarningValue,
        MaxAlarmValue = g.MaxAlarmValue
    };
}
