/*
 * Calls a machine-scoped maintenance HTTP API and turns its JSON replies into DTOs. Each API path
 * is built by CreateRequestUri under /api/machines/{code}/maintenance. Requests go through the
 * named "ApiClient" client and are checked by EnsureSuccessAsync, and replies are read with the
 * shared ReadOptions. A JSON null reply becomes a JsonException. List reads go through
 * GetListAsync, while the POST actions each read back one result object. Attachment uploads run
 * three steps in a fixed order: register the file with the API, PUT the bytes to the returned
 * upload URL with a plain client, then post a completion for the returned attachment id.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Data.DTOs;

namespace SellaTra.Application.Services.NewBE;

public sealed class MaintenanceApiService : IMaintenanceApiService
{
    /// <summary>
    /// Source of the HTTP clients. Each method creates its own client and disposes it when the
    /// method ends, so no client outlives a call.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;

    public MaintenanceApiService(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
    }

    public Task<IReadOnlyList<MaintenanceTranslationDto>> GetTranslationsAsync(
        string machineCode,
        CancellationToken cancellationToken = default)
        => GetListAsync<MaintenanceTranslationDto>(machineCode, "translations", cancellationToken);

    public Task<IReadOnlyList<MaintenancePersonDto>> GetPersonsAsync(
        string machineCode,
        CancellationToken cancellationToken = default)
        => GetListAsync<MaintenancePersonDto>(machineCode, "persons", cancellationToken);

    public Task<IReadOnlyList<ActiveMaintenanceTaskDto>> GetTodayTasksAsync(
        string machineCode,
        CancellationToken cancellationToken = default)
        => GetListAsync<ActiveMaintenanceTaskDto>(machineCode, "tasks/today", cancellationToken);

    public Task<IReadOnlyList<MaintenancePreviewTaskDto>> GetPreviewTasksAsync(
        string machineCode,
        MaintenanceFrequencyType frequencyType,
        CancellationToken cancellationToken = default)
    {
        // Only Weekly and Monthly pass this check. Any other value, including an undefined enum
        // number, throws before a client is created or a request is sent.
        if (frequencyType is not (MaintenanceFrequencyType.Weekly or MaintenanceFrequencyType.Monthly))
        {
            throw new ArgumentOutOfRangeException(
                nameof(frequencyType),
                frequencyType,
                "Preview is only available for weekly and monthly schedules.");
        }

        // The enum's numeric value, not its name, goes into the path segment after
        // "tasks/preview/".
        return GetListAsync<MaintenancePreviewTaskDto>(
            machineCode,
            $"tasks/preview/{(int)frequencyType}",
            cancellationToken);
    }

    public async Task<ActiveMaintenanceTaskDto> PullForwardAsync(
        string machineCode,
        int scheduleDefinitionId,
        PullForwardMaintenanceTaskRequestDto request,
        CancellationToken cancellationToken = default)
    {
        var requestUri = CreateRequestUri(machineCode, $"schedules/{scheduleDefinitionId}/pull-forward");

        using var client = _httpClientFactory.CreateClient("ApiClient");
        // The request body is written with PostAsJsonAsync's default options, not ReadOptions, so
        // enums in outgoing DTOs go out without the string enum converter.
        using var response = await client.PostAsJsonAsync(requestUri, request, cancellationToken);
        await EnsureSuccessAsync(response, cancellationToken);

        // A reply body of JSON null becomes a JsonException rather than a null result, so callers
        // can rely on a non-null task.
        return await response.Content.ReadFromJsonAsync<ActiveMaintenanceTaskDto>(ReadOptions, cancellationToken)
               ?? throw new JsonException("The maintenance API returned no activated task.");
    }

    public async Task<IReadOnlyList<ActiveMaintenanceTaskDto>> ActivateManualTasksAsync(
        string machineCode,
        CancellationToken cancellationToken = default)
    {
        var requestUri = CreateRequestUri(machineCode, "tasks/manual/activate");

        using var client = _httpClientFactory.CreateClient("ApiClient");
        // This action posts a bare request with no body. The machine code in the path is its only
        // input.
        using var request = new HttpRequestMessage(HttpMethod.Post, requestUri);
        using var response = await client.SendAsync(request, cancellationToken);
        await EnsureSuccessAsync(response, cancellationToken);

        // An empty JSON array comes back as an empty list. Only a literal null throws.
        return await response.Content.ReadFromJsonAsync<List<ActiveMaintenanceTaskDto>>(ReadOptions, cancellationToken)
               ?? throw new JsonException("The maintenance API returned null instead of the activated manual tasks.");
    }

    public async Task<ActiveMaintenanceTaskDto> ChangeTaskStatusAsync(
        string machineCode,
        int taskInstanceId,
        ChangeMaintenanceTaskStatusRequestDto request,
        CancellationToken cancellationToken = default)
    {
        var requestUri = CreateRequestUri(machineCode, $"tasks/{taskInstanceId}/change-status");

        using var client = _httpClientFactory.CreateClient("ApiClient");
        using var response = await client.PostAsJsonAsync(requestUri, request, cancellationToken);
        await EnsureSuccessAsync(response, cancellationToken);

        return await response.Content.ReadFromJsonAsync<ActiveMaintenanceTaskDto>(ReadOptions, cancellationToken)
               ?? throw new JsonException("The maintenance API returned no updated task.");
    }

    /// <summary>
    /// Same POST-then-read shape as ChangeTaskStatusAsync, but keyed by partId under "subgroups"
    /// and read as a subgroup result.
    /// </summary>
    public async Task<MaintenanceSubgroupChangeResultDto> ChangeSubgroupAsync(
        string machineCode,
        int partId,
        ChangeMaintenanceSubgroupRequestDto request,
        CancellationToken cancellationToken = default)
    {
        var requestUri = CreateRequestUri(machineCode, $"subgroups/{partId}/change-status");

        using var client = _httpClientFactory.CreateClient("ApiClient");
        using var response = await client.PostAsJsonAsync(requestUri, request, cancellationToken);
        await EnsureSuccessAsync(response, cancellationToken);

        return await response.Content.ReadFromJsonAsync<MaintenanceSubgroupChangeResultDto>(ReadOptions, cancellationToken)
               ?? throw new JsonException("The maintenance API returned no subgroup result.");
    }

    public async Task<MaintenanceAssemblyChangeResultDto> ChangeAssemblyAsync(
        string machineCode,
        int assemblyId,
        ChangeMaintenanceAssemblyRequestDto request,
        CancellationToken cancellationToken = default)
    {
        var requestUri = CreateRequestUri(machineCode, $"assemblies/{assemblyId}/change-status");

        using var client = _httpClientFactory.CreateClient("ApiClient");
        using var response = await client.PostAsJsonAsync(requestUri, request, cancellationToken);
        await EnsureSuccessAsync(response, cancellationToken);

        return await response.Content.ReadFromJsonAsync<MaintenanceAssemblyChangeResultDto>(ReadOptions, cancellationToken)
               ?? throw new JsonException("The maintenance API returned no assembly result.");
    }

    /// <summary>
    /// Observation attachments share the three-step core with task attachments. Only the base path
    /// differs.
    /// </summary>
    public Task<MaintenanceAttachmentDto> UploadObservationAttachmentAsync(
        string machineCode,
        int observationId,
        int performedByPersonId,
        string fileName,
        string contentType,
        byte[] content,
        CancellationToken cancellationToken = default)
        => UploadAttachmentCoreAsync(
            machineCode,
            $"observations/{observationId}/attachments",
            performedByPersonId,
            fileName,
            contentType,
            content,
            cancellationToken);

    public async Task<MaintenanceSubgroupObservationDto> GetObservationAsync(
        string machineCode,
        int observationId,
        CancellationToken cancellationToken = default)
    {
        var requestUri = CreateRequestUri(machineCode, $"observations/{observationId}");
        using var client = _httpClientFactory.CreateClient("ApiClient");
        // Reads one observation with a GET. A null body throws instead of returning null.
        using var response = await client.GetAsync(requestUri, cancellationToken);
        await EnsureSuccessAsync(response, cancellationToken);
        return await response.Content.ReadFromJsonAsync<MaintenanceSubgroupObservationDto>(
                   ReadOptions,
                   cancellationToken)
               ?? throw new JsonException("The maintenance API returned no observation.");
    }

    public Task<MaintenanceAttachmentDto> UploadAttachmentAsync(
        string machineCode,
        int taskInstanceId,
        int statusChangeId,
        int performedByPersonId,
        string fileName,
        string contentType,
        byte[] content,
        CancellationToken cancellationToken = default)
    {
        // This path is used twice by the core: as-is for the create step, and with the attachment
        // id and "complete" appended for the final step.
        var attachmentsPath = $"tasks/{taskInstanceId}/status-changes/{statusChangeId}/attachments";
        return UploadAttachmentCoreAsync(
            machineCode,
            attachmentsPath,
            performedByPersonId,
            fileName,
            contentType,
            content,
            cancellationToken);
    }

    private async Task<MaintenanceAttachmentDto> UploadAttachmentCoreAsync(
        string machineCode,
        string attachmentsPath,
        int performedByPersonId,
        string fileName,
        string contentType,
        byte[] content,
        CancellationToken cancellationToken)
    {
        // Checked before any request, because content.Length is sent as ContentLength in the
        // create step and the same bytes are PUT later.
        ArgumentNullException.ThrowIfNull(content);

        var createRequestUri = CreateRequestUri(machineCode, attachmentsPath);

        using var apiClient = _httpClientFactory.CreateClient("ApiClient");
        // Step one registers the attachment's metadata with the API. No file bytes are sent yet.
        using var createResponse = await apiClient.PostAsJsonAsync(
            createRequestUri,
            new CreateMaintenanceAttachmentRequestDto
            {
                PerformedByPersonId = performedByPersonId,
                FileName = fileName,
                ContentType = contentType,
                ContentLength = content.Length
            },
            cancellationToken);
        await EnsureSuccessAsync(createResponse, cancellationToken);

        // The reply carries both the UploadUrl used for the PUT and the AttachmentId needed to
        // build the completion path.
        var upload = await createResponse.Content.ReadFromJsonAsync<MaintenanceAttachmentUploadDto>(
                         ReadOptions,
                         cancellationToken)
                     ?? throw new JsonException("The maintenance API returned no attachment upload URL.");

        // The picture upload uses the default client, without the API client's configuration.
        using var uploadClient = _httpClientFactory.CreateClient();
        using var uploadContent = new ByteArrayContent(content);
        // MediaTypeHeaderValue.Parse throws a FormatException on a malformed contentType. That
        // happens after the attachment was registered but before any bytes are uploaded.
        uploadContent.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
        // The target URL is whatever the create reply returned, sent through a client without the
        // "ApiClient" settings.
        using var uploadResponse = await uploadClient.PutAsync(upload.UploadUrl, uploadContent, cancellationToken);
        // This check does not go through EnsureSuccessAsync, so no "detail" text is read. The
        // message carries only the status code, and the completion step is never reached.
        if (!uploadResponse.IsSuccessStatusCode)
        {
            throw new HttpRequestException(
                $"Picture upload failed: HTTP {(int)uploadResponse.StatusCode}.",
                null,
                uploadResponse.StatusCode);
        }

        // Example: observationId 7, attachment id 12 and machine code "M 1" give
        // /api/machines/M%201/maintenance/observations/7/attachments/12/complete.
        var completeRequestUri = CreateRequestUri(
            machineCode,
            $"{attachmentsPath}/{upload.AttachmentId}/complete");
        // Step three reuses the same "ApiClient" instance as step one, sending only the person id.
        using var completeResponse = await apiClient.PostAsJsonAsync(
            completeRequestUri,
            new CompleteMaintenanceAttachmentRequestDto { PerformedByPersonId = performedByPersonId },
            cancellationToken);
        await EnsureSuccessAsync(completeResponse, cancellationToken);

        // The completed attachment DTO from this last reply is what callers receive. The upload
        // DTO from step one is not returned.
        return await completeResponse.Content.ReadFromJsonAsync<MaintenanceAttachmentDto>(ReadOptions, cancellationToken)
               ?? throw new JsonException("The maintenance API returned no completed attachment.");
    }

    public Task<IReadOnlyList<MaintenanceStatusChangeDto>> GetStatusChangeHistoryAsync(
        string machineCode,
        int taskInstanceId,
        CancellationToken cancellationToken = default)
        => GetListAsync<MaintenanceStatusChangeDto>(machineCode, $"tasks/{taskInstanceId}/status-changes", cancellationToken);

    /// <summary>
    /// Shared GET path for every list read. T is the element type, and the JSON array is read as
    /// List&lt;T&gt;, which is returned as a read-only list.
    /// </summary>
    private async Task<IReadOnlyList<T>> GetListAsync<T>(
        string machineCode,
        string relativePath,
        CancellationToken cancellationToken)
    {
        var requestUri = CreateRequestUri(machineCode, relativePath);

        using var client = _httpClientFactory.CreateClient("ApiClient");
        using var response = await client.GetAsync(requestUri, cancellationToken);
        await EnsureSuccessAsync(response, cancellationToken);

        return await response.Content.ReadFromJsonAsync<List<T>>(ReadOptions, cancellationToken)
               ?? throw new JsonException("The maintenance API returned null instead of a list.");
    }

    private static string CreateRequestUri(string machineCode, string relativePath)
    {
        // Null, empty and whitespace-only machine codes all throw here. That happens before a
        // client is created, so every public method fails fast on them.
        if (string.IsNullOrWhiteSpace(machineCode))
        {
            throw new ArgumentException("Machine code is required.", nameof(machineCode));
        }

        // Escaping keeps the machine code to one path segment. For example, "A/B 1" becomes
        // "A%2FB%201", so a slash cannot add path levels. The relative path is not escaped, so ids
        // and fixed words are joined as given.
        var escapedMachineCode = Uri.EscapeDataString(machineCode);
        // The result is relative, starting with "/", so requests resolve against the named
        // client's configured base address.
        return $"/api/machines/{escapedMachineCode}/maintenance/{relativePath}";
    }

    private static async Task EnsureSuccessAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        // Any 2xx status returns at once without touching the body.
        if (response.IsSuccessStatusCode)
        {
            return;
        }

        string? detail = null;
        try
        {
            // The error body is read only on failure. Cancellation and I/O errors are not caught
            // here and propagate as they are.
            await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
            // A plain-text or empty body makes ParseAsync throw JsonException. The catch below
            // turns that into the generic message.
            using var document = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken);
            // The detail is used only when the root is an object whose "detail" property is a
            // string. A number or null there, or an array root, falls back to the generic message.
            if (document.RootElement.ValueKind == JsonValueKind.Object &&
                document.RootElement.TryGetProperty("detail", out var detailElement) &&
                detailElement.ValueKind == JsonValueKind.String)
            {
                detail = detailElement.GetString();
            }
        }
        catch (JsonException)
        {
            // Keep generic status error for plain-text or non-RFC-7807 responses.
        }

        // Example: a 404 with body {"detail":"Machine not found"} throws with that text. A 404
        // with no usable detail throws "Maintenance API: HTTP 404.". Both carry the status code
        // for callers to check.
        throw new HttpRequestException(
            string.IsNullOrWhiteSpace(detail)
                ? $"Maintenance API: HTTP {(int)response.StatusCode}."
                : detail,
            null,
            response.StatusCode);
    }

    private static JsonSerializerOptions CreateReadOptions()
    {
        // Web defaults read camelCase property names case-insensitively and accept numbers written
        // as JSON strings.
        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        // Enums in replies can then be read from their names. Integer enum values are still
        // accepted by this converter's default settings.
        options.Converters.Add(new System.Text.Json.Serialization.JsonStringEnumConverter());
        return options;
    }

    /// <summary>
    /// Built once when the type is first used and shared by all instances and reads, so the
    /// serializer's cached metadata is reused across calls.
    /// </summary>
    private static readonly JsonSerializerOptions ReadOptions = CreateReadOptions();
}
