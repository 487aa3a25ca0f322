// Stand-in for the client's HTTP backend: accepts OTLP/HTTP exports on /v1/traces and /v1/logs, keeps a count
// and the total size of what arrived per signal, and logs each post. The answer is an empty export response.
namespace StubBackend.Endpoints;

public sealed class OtlpLog
{
    private readonly Dictionary<string, (int Count, long Bytes)> _received = new();

    public (int Count, long Bytes) Received(string signal)
    {
        lock (_received) return _received.GetValueOrDefault(signal);
    }

    public (int Count, long Bytes) Add(string signal, long bytes)
    {
        lock (_received)
        {
            var (count, total) = _received.GetValueOrDefault(signal);
            return _received[signal] = (count + 1, total + bytes);
        }
    }
}

public static class OtlpEndpoints
{
    public static IEndpointRouteBuilder MapOtlpEndpoints(this IEndpointRouteBuilder app)
    {
        foreach (var signal in new[] { "traces", "logs" })
        {
            app.MapPost($"/v1/{signal}", async (HttpRequest request, OtlpLog log, ILoggerFactory loggers) =>
            {
                using var buffer = new MemoryStream();
                await request.Body.CopyToAsync(buffer);
                var (count, bytes) = log.Add(signal, buffer.Length);
                loggers.CreateLogger("Otlp").LogInformation("OTLP {Signal}: {Size} bytes ({ContentType}); {Count} posts, {Total} bytes so far",
                    signal, buffer.Length, request.ContentType, count, bytes);
                // An empty message is a valid (protobuf) ExportServiceResponse; JSON exporters get "{}".
                return request.ContentType?.StartsWith("application/json") == true
                    ? Results.Text("{}", "application/json")
                    : Results.Bytes([], "application/x-protobuf");
            });
        }
        return app;
    }
}
