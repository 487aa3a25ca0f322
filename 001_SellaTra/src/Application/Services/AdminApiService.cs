/*
 * Maps each admin endpoint to a one-line call into four private helpers that share one request
 * path. GetListAsync and SendAsync deserialize JSON, GetRawAsync returns the body text, and
 * SucceedsAsync turns the status into a bool. All of them send through SendCoreAsync, which builds
 * a fresh named client, serializes any body as JSON and fires AuthorizationFailed on 401 or 403
 * before returning the response. The throwing helpers then read the body again through
 * ReadDetailAsync to build the exception message. Between calls the service holds no state other
 * than the event's subscribers.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Admin;
using SellaTra.Presentation.Models.Api;

namespace SellaTra.Application.Services;

/// <summary>
/// The admin API under api/admin/... on the "ApiClient". Reads and writes that return a DTO throw
/// an HttpRequestException (with the status code and the server's detail) when the backend answers
/// with an error; deletes, feature activation, denials and enable/disable report success as a
/// bool. An answer 401 or 403 also raises <see cref="AuthorizationFailed"/> with the reason.
/// </summary>
public sealed class AdminApiService : IAdminApiService
{
    /// <summary>
    /// Relative, with no leading slash, so each path resolves under the client's base address; App
    /// gives that address a trailing slash, so a path like api/admin/users lands below it.
    /// </summary>
    private const string Admin = "api/admin";

    /// <summary>
    /// Web defaults: camelCase names written, case-insensitive names read.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// A client is taken from this factory for every request in SendCoreAsync and disposed after
    /// it, so the service keeps no client of its own.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<AdminApiService> _logger;

    /// <summary>
    /// A null factory fails here at construction rather than on the first request.
    /// </summary>
    public AdminApiService(IHttpClientFactory httpClientFactory, ILogger<AdminApiService> logger)
    {
        _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        _logger = logger;
    }

    /// <summary>
    /// Raised synchronously from SendCoreAsync, before the caller gets its result. A 401 on a DTO
    /// call fires this and then throws, while a 401 on a bool call fires this and returns false. An
    /// exception thrown by a handler propagates out of the admin call itself.
    /// </summary>
    public event Action<string>? AuthorizationFailed;

    // Admin API Tools
    public Task<IReadOnlyList<AdminApiToolDefinition>> GetApiToolsAsync(CancellationToken cancellationToken = default)
        => GetListAsync<AdminApiToolDefinition>($"{Admin}/tools", cancellationToken);

    /// <summary>
    /// A response body of JSON null makes SendAsync throw JsonException, so a tool execution never
    /// yields a null result.
    /// </summary>
    public Task<AdminApiToolExecutionResult> ExecuteToolAsync(AdminApiToolExecutionRequest request, CancellationToken cancellationToken = default)
        => SendAsync<AdminApiToolExecutionResult>(HttpMethod.Post, $"{Admin}/tools/execute", request, cancellationToken);

    // Users
    public Task<IReadOnlyList<UserDto>> GetUsersAsync(CancellationToken cancellationToken = default)
        => GetListAsync<UserDto>($"{Admin}/users", cancellationToken);

    // Projects/Machines
    public Task<IReadOnlyList<BackendProjectDto>> GetProjectsAsync(CancellationToken cancellationToken = default)
        => GetListAsync<BackendProjectDto>($"{Admin}/projects", cancellationToken);

    /// <summary>
    /// Without a project the list is unfiltered; with projectId 5 the path becomes
    /// api/admin/machines?projectId=5. GetMachinesByProjectAsync reaches the same data through the
    /// nested projects/{id}/machines route instead.
    /// </summary>
    public Task<IReadOnlyList<MachineConfigDto>> GetMachinesAsync(int? projectId = null, CancellationToken cancellationToken = default)
        => GetListAsync<MachineConfigDto>(projectId is null ? $"{Admin}/machines" : $"{Admin}/machines?projectId={projectId}", cancellationToken);

    // Admin - Projects CRUD
    public Task<ProjectDto> GetProjectAsync(int id, CancellationToken cancellationToken = default)
        => SendAsync<ProjectDto>(HttpMethod.Get, $"{Admin}/projects/{id}", null, cancellationToken);

    public Task<ProjectDto> CreateProjectAsync(CreateProjectRequest request, CancellationToken cancellationToken = default)
        => SendAsync<ProjectDto>(HttpMethod.Post, $"{Admin}/projects", request, cancellationToken);

    /// <summary>
    /// Update sends PUT and expects the updated DTO in the answer body; an error status throws with
    /// the server's detail as message.
    /// </summary>
    public Task<ProjectDto> UpdateProjectAsync(int id, UpdateProjectRequest request, CancellationToken cancellationToken = default)
        => SendAsync<ProjectDto>(HttpMethod.Put, $"{Admin}/projects/{id}", request, cancellationToken);

    /// <summary>
    /// Any non-success status, including 404 for an unknown id, comes back as false rather than an
    /// exception.
    /// </summary>
    public Task<bool> DeleteProjectAsync(int id, CancellationToken cancellationToken = default)
        => SucceedsAsync(HttpMethod.Delete, $"{Admin}/projects/{id}", null, cancellationToken);

    // Admin - Machines CRUD
    public Task<MachineDto> GetMachineAsync(int id, CancellationToken cancellationToken = default)
        => SendAsync<MachineDto>(HttpMethod.Get, $"{Admin}/machines/{id}", null, cancellationToken);

    public Task<IReadOnlyList<MachineConfigDto>> GetMachinesByProjectAsync(int projectId, CancellationToken cancellationToken = default)
        => GetListAsync<MachineConfigDto>($"{Admin}/projects/{projectId}/machines", cancellationToken);

    public Task<MachineDto> CreateMachineAsync(CreateMachineRequest request, CancellationToken cancellationToken = default)
        => SendAsync<MachineDto>(HttpMethod.Post, $"{Admin}/machines", request, cancellationToken);

    public Task<MachineDto> UpdateMachineAsync(int id, UpdateMachineRequest request, CancellationToken cancellationToken = default)
        => SendAsync<MachineDto>(HttpMethod.Put, $"{Admin}/machines/{id}", request, cancellationToken);

    public Task<bool> DeleteMachineAsync(int id, CancellationToken cancellationToken = default)
        => SucceedsAsync(HttpMethod.Delete, $"{Admin}/machines/{id}", null, cancellationToken);

    // Admin - Users CRUD
    public Task<UserDto> GetUserAsync(int id, CancellationToken cancellationToken = default)
        => SendAsync<UserDto>(HttpMethod.Get, $"{Admin}/users/{id}", null, cancellationToken);

    public Task<IReadOnlyList<UserDto>> GetUsersByProjectAsync(int projectId, CancellationToken cancellationToken = default)
        => GetListAsync<UserDto>($"{Admin}/projects/{projectId}/users", cancellationToken);

    public Task<UserDto> CreateUserAsync(CreateUserRequest request, CancellationToken cancellationToken = default)
        => SendAsync<UserDto>(HttpMethod.Post, $"{Admin}/users", request, cancellationToken);

    public Task<UserDto> UpdateUserAsync(int id, UpdateUserRequest request, CancellationToken cancellationToken = default)
        => SendAsync<UserDto>(HttpMethod.Put, $"{Admin}/users/{id}", request, cancellationToken);

    public Task<bool> DeleteUserAsync(int id, CancellationToken cancellationToken = default)
        => SucceedsAsync(HttpMethod.Delete, $"{Admin}/users/{id}", null, cancellationToken);

    // Admin - User-Project Assignments
    public Task<IReadOnlyList<AssignmentDto>> GetAssignmentsByUserAsync(int userId, CancellationToken cancellationToken = default)
        => GetListAsync<AssignmentDto>($"{Admin}/users/{userId}/assignments", cancellationToken);

    public Task<IReadOnlyList<AssignmentDto>> GetAssignmentsByProjectAsync(int projectId, CancellationToken cancellationToken = default)
        => GetListAsync<AssignmentDto>($"{Admin}/projects/{projectId}/assignments", cancellationToken);

    public Task<AssignmentDto> CreateAssignmentAsync(CreateAssignmentRequest request, CancellationToken cancellationToken = default)
        => SendAsync<AssignmentDto>(HttpMethod.Post, $"{Admin}/assignments", request, cancellationToken);

    /// <summary>
    /// An assignment is addressed by its user and project pair in the path, and the body reuses the
    /// create request type.
    /// </summary>
    public Task<AssignmentDto> UpdateAssignmentAsync(int userId, int projectId, CreateAssignmentRequest request, CancellationToken cancellationToken = default)
        => SendAsync<AssignmentDto>(HttpMethod.Put, $"{Admin}/assignments/{userId}/{projectId}", request, cancellationToken);

    public Task<bool> DeleteAssignmentAsync(int userId, int projectId, CancellationToken cancellationToken = default)
        => SucceedsAsync(HttpMethod.Delete, $"{Admin}/assignments/{userId}/{projectId}", null, cancellationToken);

    // Admin - Project Features
    public Task<IReadOnlyList<FeatureDefinition>> GetFeatureCatalogAsync(CancellationToken cancellationToken = default)
        => GetListAsync<FeatureDefinition>($"{Admin}/features", cancellationToken);

    /// <summary>
    /// The project's features arrive as a JSON array of strings and are returned as they are.
    /// </summary>
    public Task<IReadOnlyList<string>> GetProjectFeaturesAsync(int projectId, CancellationToken cancellationToken = default)
        => GetListAsync<string>($"{Admin}/projects/{projectId}/features", cancellationToken);

    /// <summary>
    /// The code is escaped as one path segment, so a code containing a slash or space cannot split
    /// the route. Activation is a PUT without a body, and deactivation is a DELETE on the same
    /// path.
    /// </summary>
    public Task<bool> ActivateFeatureAsync(int projectId, string featureCode, CancellationToken cancellationToken = default)
        => SucceedsAsync(HttpMethod.Put, $"{Admin}/projects/{projectId}/features/{Uri.EscapeDataString(featureCode)}", null, cancellationToken);

    public Task<bool> DeactivateFeatureAsync(int projectId, string featureCode, CancellationToken cancellationToken = default)
        => SucceedsAsync(HttpMethod.Delete, $"{Admin}/projects/{projectId}/features/{Uri.EscapeDataString(featureCode)}", null, cancellationToken);

    // Admin - User Feature Denials
    public Task<IReadOnlyList<string>> GetUserDeniedFeaturesAsync(int userId, int projectId, CancellationToken cancellationToken = default)
        => GetListAsync<string>($"{Admin}/users/{userId}/projects/{projectId}/denied-features", cancellationToken);

    /// <summary>
    /// A denial is created with a JSON body, while RemoveFeatureDenialAsync addresses the same
    /// denial through ids in the path.
    /// </summary>
    public Task<bool> DenyFeatureAsync(DenyFeatureRequest request, CancellationToken cancellationToken = default)
        => SucceedsAsync(HttpMethod.Post, $"{Admin}/denied-features", request, cancellationToken);

    public Task<bool> RemoveFeatureDenialAsync(int userId, int projectId, string featureCode, CancellationToken cancellationToken = default)
        => SucceedsAsync(HttpMethod.Delete, $"{Admin}/users/{userId}/projects/{projectId}/denied-features/{Uri.EscapeDataString(featureCode)}", null, cancellationToken);

    // Dashboard
    public Task<IReadOnlyList<ProjectDetailDto>> GetDashboardProjectsAsync(CancellationToken cancellationToken = default)
        => GetListAsync<ProjectDetailDto>($"{Admin}/dashboard/projects", cancellationToken);

    /// <summary>
    /// A missing project surfaces as an HttpRequestException with status 404, not as null.
    /// </summary>
    public Task<ProjectDetailDto> GetDashboardProjectDetailAsync(int projectId, CancellationToken cancellationToken = default)
        => SendAsync<ProjectDetailDto>(HttpMethod.Get, $"{Admin}/dashboard/projects/{projectId}", null, cancellationToken);

    public Task<IReadOnlyList<MachineDetailDto>> GetDashboardMachinesAsync(CancellationToken cancellationToken = default)
        => GetListAsync<MachineDetailDto>($"{Admin}/dashboard/machines", cancellationToken);

    public Task<MachineDetailDto> GetDashboardMachineDetailAsync(int id, CancellationToken cancellationToken = default)
        => SendAsync<MachineDetailDto>(HttpMethod.Get, $"{Admin}/dashboard/machines/{id}", null, cancellationToken);

    public Task<IReadOnlyList<MachineDetailDto>> GetDashboardMachinesForProjectAsync(int projectId, CancellationToken cancellationToken = default)
        => GetListAsync<MachineDetailDto>($"{Admin}/dashboard/projects/{projectId}/machines", cancellationToken);

    public Task<IReadOnlyList<ProjectFeatureDto>> GetDashboardProjectFeaturesAsync(int projectId, CancellationToken cancellationToken = default)
        => GetListAsync<ProjectFeatureDto>($"{Admin}/dashboard/projects/{projectId}/features", cancellationToken);

    // Dashboard - Cockpit Tabs
    public Task<IReadOnlyList<CockpitTabSummaryDto>> GetCockpitTabsAllAsync(int projectId, int machineId, CancellationToken cancellationToken = default)
        => GetListAsync<CockpitTabSummaryDto>(CockpitPath(projectId, machineId, "cockpit-tabs"), cancellationToken);

    public Task<CockpitTabSummaryDto> AddCockpitTabAsync(int projectId, int machineId, AddTabRequest request, CancellationToken cancellationToken = default)
        => SendAsync<CockpitTabSummaryDto>(HttpMethod.Post, CockpitPath(projectId, machineId, "cockpit-tabs"), request, cancellationToken);

    /// <summary>
    /// The config comes back as raw text for the caller to parse; this service never checks that it
    /// is JSON.
    /// </summary>
    public Task<string> GetCockpitTabConfigAsync(int projectId, int machineId, string tabId, CancellationToken cancellationToken = default)
        => GetRawAsync(CockpitPath(projectId, machineId, "cockpit-tabs", tabId, "config"), cancellationToken);

    /// <summary>
    /// Upsert is a PUT on the tab's config path and returns the tab summary after the write.
    /// </summary>
    public Task<CockpitTabSummaryDto> UpsertCockpitTabConfigAsync(int projectId, int machineId, string tabId, UpsertTabConfigRequest request, CancellationToken cancellationToken = default)
        => SendAsync<CockpitTabSummaryDto>(HttpMethod.Put, CockpitPath(projectId, machineId, "cockpit-tabs", tabId, "config"), request, cancellationToken);

    public Task<bool> DeleteCockpitTabAsync(int projectId, int machineId, string tabId, CancellationToken cancellationToken = default)
        => SucceedsAsync(HttpMethod.Delete, CockpitPath(projectId, machineId, "cockpit-tabs", tabId), null, cancellationToken);

    /// <summary>
    /// The enabled flag travels in the request body, and the result reports only whether the status
    /// was a success.
    /// </summary>
    public Task<bool> SetCockpitTabEnabledAsync(int projectId, int machineId, string tabId, SetEnabledRequest request, CancellationToken cancellationToken = default)
        => SucceedsAsync(HttpMethod.Put, CockpitPath(projectId, machineId, "cockpit-tabs", tabId, "enabled"), request, cancellationToken);

    // Dashboard - Cockpit Info Pages
    public Task<IReadOnlyList<CockpitInfoPageSummaryDto>> GetCockpitInfoPagesAllAsync(int projectId, int machineId, CancellationToken cancellationToken = default)
        => GetListAsync<CockpitInfoPageSummaryDto>(CockpitPath(projectId, machineId, "info-pages"), cancellationToken);

    public Task<CockpitInfoPageSummaryDto> AddCockpitInfoPageAsync(int projectId, int machineId, AddInfoPageRequest request, CancellationToken cancellationToken = default)
        => SendAsync<CockpitInfoPageSummaryDto>(HttpMethod.Post, CockpitPath(projectId, machineId, "info-pages"), request, cancellationToken);

    public Task<string> GetCockpitInfoPageConfigAsync(int projectId, int machineId, string pageId, CancellationToken cancellationToken = default)
        => GetRawAsync(CockpitPath(projectId, machineId, "info-pages", pageId, "config"), cancellationToken);

    public Task<CockpitInfoPageSummaryDto> UpsertCockpitInfoPageConfigAsync(int projectId, int machineId, string pageId, UpsertInfoPageConfigRequest request, CancellationToken cancellationToken = default)
        => SendAsync<CockpitInfoPageSummaryDto>(HttpMethod.Put, CockpitPath(projectId, machineId, "info-pages", pageId, "config"), request, cancellationToken);

    public Task<bool> DeleteCockpitInfoPageAsync(int projectId, int machineId, string pageId, CancellationToken cancellationToken = default)
        => SucceedsAsync(HttpMethod.Delete, CockpitPath(projectId, machineId, "info-pages", pageId), null, cancellationToken);

    public Task<bool> SetCockpitInfoPageEnabledAsync(int projectId, int machineId, string pageId, SetEnabledRequest request, CancellationToken cancellationToken = default)
        => SucceedsAsync(HttpMethod.Put, CockpitPath(projectId, machineId, "info-pages", pageId, "enabled"), request, cancellationToken);

    /// <summary>
    /// A tab or page id is escaped as one path segment, e.g. "api/admin/projects/1/machines/11/cockpit-tabs/home/config".
    /// </summary>
    private static string CockpitPath(int projectId, int machineId, string kind, string? id = null, string? action = null)
    {
        // The integer ids need no escaping, and kind is one of the fixed literals the callers
        // pass.
        var path = $"{Admin}/projects/{projectId}/machines/{machineId}/{kind}";
        // Only the caller-supplied id is escaped: a tab id "my tab" becomes my%20tab, and "a/b"
        // becomes a%2Fb so it stays one segment.
        if (id != null) path += "/" + Uri.EscapeDataString(id);
        // With action null the path ends at the id or at kind, which is how the delete and list
        // calls address an item or a collection.
        return action == null ? path : $"{path}/{action}";
    }

    /// <summary>
    /// Deserializes into List&lt;T&gt; and hands it out as a read-only list. An empty JSON array
    /// gives an empty list, while a JSON null body makes SendAsync throw.
    /// </summary>
    private async Task<IReadOnlyList<T>> GetListAsync<T>(string path, CancellationToken cancellationToken)
        => await SendAsync<List<T>>(HttpMethod.Get, path, null, cancellationToken);

    /// <summary>
    /// The body as the server sent it, without parsing.
    /// </summary>
    private async Task<string> GetRawAsync(string path, CancellationToken cancellationToken)
    {
        // The response is owned and disposed here. The status is checked before the body is read,
        // so an error page is never returned as config text.
        using var response = await SendCoreAsync(HttpMethod.Get, path, null, cancellationToken);
        await EnsureSuccessAsync(response, cancellationToken);
        // A successful answer with an empty body yields an empty string.
        return await response.Content.ReadAsStringAsync(cancellationToken);
    }

    private async Task<T> SendAsync<T>(HttpMethod method, string path, object? body, CancellationToken cancellationToken)
    {
        using var response = await SendCoreAsync(method, path, body, cancellationToken);
        await EnsureSuccessAsync(response, cancellationToken);
        // ReadFromJsonAsync gives null for a JSON null literal, and that case becomes a
        // JsonException naming the method and path.
        return await response.Content.ReadFromJsonAsync<T>(JsonOptions, cancellationToken)
               ?? throw new JsonException($"The admin API returned no content for {method} {path}.");
    }

    /// <summary>
    /// False for an error status (logged); a request that cannot reach the server still throws.
    /// </summary>
    private async Task<bool> SucceedsAsync(HttpMethod method, string path, object? body, CancellationToken cancellationToken)
    {
        // The body is not read here; only the numeric status code goes to the log.
        using var response = await SendCoreAsync(method, path, body, cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogWarning("{Method} {Path} answered HTTP {StatusCode}", method, path, (int)response.StatusCode);
        }

        // Network failures and cancellation are not caught and reach the caller as exceptions. A
        // 401 or 403 has already raised AuthorizationFailed by this point.
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Sends one request; an answer 401 or 403 raises AuthorizationFailed before the caller
    /// looks at it. The response content is buffered, so it stays readable after the client is
    /// disposed.
    /// </summary>
    private async Task<HttpResponseMessage> SendCoreAsync(HttpMethod method, string path, object? body, CancellationToken cancellationToken)
    {
        // Each call builds a client from the ApiClient registration, which supplies the base
        // address and the bearer token handler. Disposing it leaves the factory's pooled handlers
        // open.
        using var client = _httpClientFactory.CreateClient("ApiClient");
        using var request = new HttpRequestMessage(method, path);
        if (body != null)
        {
            // The runtime type is passed so that all properties of the actual request object are
            // written, not only those of the declared type object.
            request.Content = JsonContent.Create(body, body.GetType(), options: JsonOptions);
        }

        // Exceptions from the send, such as a failed connection or cancellation, leave this method
        // before any status check.
        var response = await client.SendAsync(request, cancellationToken);
        if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
        {
            // The body is searched for a problem detail; without one, the message names the
            // request, e.g. The backend refused DELETE api/admin/users/7 (HTTP 403).
            var message = await ReadDetailAsync(response, cancellationToken)
                          ?? $"The backend refused {method} {path} (HTTP {(int)response.StatusCode}).";
            _logger.LogWarning("Admin API authorization failed: {Message}", message);
            // With no subscribers nothing is raised. The response is still returned unchanged, so
            // the caller's own handling, a throw or false, follows.
            AuthorizationFailed?.Invoke(message);
        }

        // The response is not disposed here; ownership passes to the caller, whose using block
        // disposes it.
        return response;
    }

    private static async Task EnsureSuccessAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        if (response.IsSuccessStatusCode)
        {
            return;
        }

        // The status code is carried on the exception; the message is the server's detail when
        // present, otherwise for example "Admin API: HTTP 404.".
        var detail = await ReadDetailAsync(response, cancellationToken);
        // The HttpStatusCode is set on the exception so callers can branch on StatusCode, and no
        // inner exception is attached. A detail that is only whitespace counts as absent.
        throw new HttpRequestException(
            string.IsNullOrWhiteSpace(detail) ? $"Admin API: HTTP {(int)response.StatusCode}." : detail,
            null,
            response.StatusCode);
    }

    /// <summary>
    /// The "detail" of a problem answer (RFC 7807), or null for any other body.
    /// </summary>
    private static async Task<string?> ReadDetailAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        // Reads the whole body as text; since the content was buffered, the caller can still read
        // it again afterwards.
        var text = await response.Content.ReadAsStringAsync(cancellationToken);
        try
        {
            // An empty or non-JSON body, such as an HTML error page, makes Parse throw
            // JsonException, which the catch below turns into null.
            using var document = JsonDocument.Parse(text);
            // Only a root object with a string detail counts: {"detail":"Not found"} gives Not
            // found, while {"detail":5}, an array root or a missing detail all give null.
            return document.RootElement.ValueKind == JsonValueKind.Object &&
                   document.RootElement.TryGetProperty("detail", out var detail) &&
                   detail.ValueKind == JsonValueKind.String
                ? detail.GetString()
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
