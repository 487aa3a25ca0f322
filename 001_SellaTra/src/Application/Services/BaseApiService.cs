using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Messages.InfoCenter;
using SellaTra.Application.Services.Interfaces;

namespace SellaTra.Application.Services;

/// <summary>
/// Base for services that call the backend with JSON (web defaults: camelCase, case-insensitive).
/// An answer with an error status is logged and read as default (null) or false; a request that
/// cannot reach the server, or a body that is not valid JSON, throws to the caller. While the
/// backend cannot be reached, one App message says so in the info centre; it is removed again by
/// the next answer from the server.
/// </summary>
public abstract class BaseApiService
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// One id for every service, so an outage yields a single info centre message.
    /// </summary>
    private static readonly Guid BackendUnreachableMessageId = new("5d0f3c1e-7a42-4a43-9c1b-0e6b2f9a8d17");

    /// <summary>
    /// 1 while the unreachable message is published; shared by all services.
    /// </summary>
    private static int _backendUnreachable;

    private readonly HttpClient _httpClient;
    private readonly TimeProvider _timeProvider;
    private readonly IInfoCenterService? _infoCenterService;

    protected BaseApiService(HttpClient httpClient, ILogger logger, AppTimeProvider? appTimeProvider = null, IInfoCenterService? infoCenterService = null)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        Logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _timeProvider = appTimeProvider ?? TimeProvider.System;
        _infoCenterService = infoCenterService;
    }

    protected ILogger Logger { get; }

    /// <summary>
    /// Null for an error status or an empty body.
    /// </summary>
    protected async Task<T?> GetAsync<T>(string endpoint)
    {
        using var response = await SendAsync(() => _httpClient.GetAsync(endpoint), HttpMethod.Get, endpoint);
        return await ReadAsync<T>(response);
    }

    /// <summary>
    /// Posts the request as JSON; null for an error status or an empty body.
    /// </summary>
    protected async Task<TResponse?> PostAsync<TRequest, TResponse>(string endpoint, TRequest request)
    {
        using var response = await SendAsync(() => _httpClient.PostAsJsonAsync(endpoint, request, JsonOptions), HttpMethod.Post, endpoint);
        return await ReadAsync<TResponse>(response);
    }

    /// <summary>
    /// Puts the request as JSON; null for an error status or an empty body.
    /// </summary>
    protected async Task<TResponse?> PutAsync<TRequest, TResponse>(string endpoint, TRequest request)
    {
        using var response = await SendAsync(() => _httpClient.PutAsJsonAsync(endpoint, request, JsonOptions), HttpMethod.Put, endpoint);
        return await ReadAsync<TResponse>(response);
    }

    /// <summary>
    /// True for a success status (e.g. 204), false for an error status.
    /// </summary>
    protected async Task<bool> DeleteAsync(string endpoint)
    {
        using var response = await SendAsync(() => _httpClient.DeleteAsync(endpoint), HttpMethod.Delete, endpoint);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// The API takes UTC times in ISO 8601 with a "Z" (safe in a query string and in a body). A
    /// time that is not UTC counts as local time of the app's time zone: 14:30 in UTC+02:00 gives
    /// "2025-03-01T12:30:00.000Z".
    /// </summary>
    protected string FormatForApi(DateTime value)
    {
        var utc = value.Kind == DateTimeKind.Utc
            ? value
            : DateTime.SpecifyKind(
                value - _timeProvider.LocalTimeZone.GetUtcOffset(DateTime.SpecifyKind(value, DateTimeKind.Unspecified)),
                DateTimeKind.Utc);
        return utc.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
    }

    private async Task<HttpResponseMessage> SendAsync(Func<Task<HttpResponseMessage>> send, HttpMethod method, string endpoint)
    {
        HttpResponseMessage response;
        try
        {
            response = await send();
        }
        catch (HttpRequestException ex)
        {
            Logger.LogError(ex, "{Method} {Endpoint}: backend not reachable", method, endpoint);
            ReportUnreachable(ex.Message);
            throw;
        }

        ReportReachable();
        if (!response.IsSuccessStatusCode)
        {
            Logger.Log(
                response.StatusCode >= HttpStatusCode.InternalServerError ? LogLevel.Error : LogLevel.Warning,
                "{Method} {Endpoint} answered HTTP {StatusCode}",
                method, endpoint, (int)response.StatusCode);
        }

        return response;
    }

    private static async Task<T?> ReadAsync<T>(HttpResponseMessage response)
    {
        if (!response.IsSuccessStatusCode ||
            response.StatusCode == HttpStatusCode.NoContent ||
            response.Content.Headers.ContentLength == 0)
        {
            return default;
        }

        return await response.Content.ReadFromJsonAsync<T>(JsonOptions);
    }

    private void ReportUnreachable(string detail)
    {
        if (_infoCenterService == null || Interlocked.Exchange(ref _backendUnreachable, 1) == 1) return;

        _infoCenterService.Publish(new InfoMessage(
            BackendUnreachableMessageId,
            InfoCategory.App,
            "Backend not reachable",
            $"The server could not be reached: {detail}",
            _timeProvider.GetUtcNow()));
    }

    private void ReportReachable()
    {
        if (_infoCenterService == null || Interlocked.Exchange(ref _backendUnreachable, 0) == 0) return;

        _infoCenterService.Dismiss(BackendUnreachableMessageId);
    }
}
