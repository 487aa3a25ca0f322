namespace SellaTra.Application.Configuration;

/// <summary>
/// Bound from the "Observability" configuration section; when the section is missing, the defaults
/// below are used.
/// </summary>
public sealed class ObservabilityOptions
{
    public const string SectionName = "Observability";

    /// <summary>Master switch.</summary>
    public bool Enabled { get; set; }

    /// <summary>Production OTLP endpoint (HTTPS to the collector).</summary>
    public string Endpoint { get; set; } = "https://otel.collector.example";

    /// <summary>
    /// Parsed without regard to case, e.g. "Grpc" or "HttpProtobuf"; unknown values fall back to
    /// HttpProtobuf.
    /// </summary>
    public string Protocol { get; set; } = "HttpProtobuf";

    /// <summary>
    /// Comma separated OTLP headers, e.g. "Authorization=Basic base64(user:pass)".
    /// </summary>
    public string? Headers { get; set; }

    /// <summary>
    /// Sampling probability for root spans, between 0 and 1.
    /// </summary>
    public double TraceSampleRatio { get; set; } = 1.0;

    /// <summary>
    /// A Serilog LogEventLevel name; unknown names fall back to Information.
    /// </summary>
    public string MinimumLevel { get; set; } = "Information";

    /// <summary>
    /// Explicit environment identity. Development resolves to norbetix-frontend-local unless this is set.
    /// </summary>
    public string? ServiceName { get; set; }

    /// <summary>
    /// Appended to the base service name; ignored when ServiceName is set.
    /// </summary>
    public string? ServiceNameSuffix { get; set; }

    /// <summary>Emit a periodic heartbeat while the user stays on the same page (0 disables it).</summary>
    public int PageHeartbeatIntervalSeconds { get; set; } = 300;
}
