using System.Net;

namespace SellaTra.Tests;

/// <summary>
/// An "ApiClient" factory whose handler records each request and answers with the given status and body.
/// </summary>
public sealed class RecordingHttp : HttpMessageHandler, IHttpClientFactory
{
    private readonly HttpStatusCode _status;
    private readonly string _body;

    public RecordingHttp(HttpStatusCode status, string body)
    {
        _status = status;
        _body = body;
    }

    public List<HttpRequestMessage> Requests { get; } = new();

    public HttpClient CreateClient(string name) => new(this, disposeHandler: false) { BaseAddress = new Uri("http://backend.test/") };

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        Requests.Add(request);
        return Task.FromResult(new HttpResponseMessage(_status) { Content = new StringContent(_body, System.Text.Encoding.UTF8, "application/json") });
    }
}
