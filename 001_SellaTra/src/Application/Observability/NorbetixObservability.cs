/*
 * Reads the Observability section and, when enabled, sends Serilog logs and OpenTelemetry traces
 * over OTLP to the configured collector, both tagged with the same resource attributes. The logger
 * path adds TelemetryContextEnricher and the tracer path adds TelemetryContextProcessor, so logs
 * and spans carry the same ambient context from TelemetryContext. The tracer provider is built
 * once, kept in a static field and flushed by Shutdown. RegisterEnrichment runs after the service
 * provider exists: it subscribes to project, machine and user sources and pushes their current
 * values into TelemetryContext. When enabled, a page heartbeat service is also registered with the
 * configured interval.
 */
using SellaTra.Application.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SellaTra.Application.Services.Interfaces;
using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Instrumentation.Http;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.OpenTelemetry;
using System;
using System.Collections.Generic;
using System.Threading;

namespace SellaTra.Application.Observability;

/// <summary>
/// Stable frontend observability wiring.
/// </summary>
public static class NorbetixObservability
{
    public const string DefaultServiceName = "norbetix-frontend";
    /// <summary>
    /// Set only by AddNorbetixObservability; Shutdown swaps it to null atomically, so flushing and
    /// disposal happen at most once even if Shutdown is called twice.
    /// </summary>
    private static TracerProvider? _tracerProvider;

    /// <summary>
    /// A missing or empty section binds to null, so defaults are used; the default has Enabled
    /// false, which turns everything off.
    /// </summary>
    public static ObservabilityOptions GetOptions(IConfiguration configuration)
        => configuration.GetSection(ObservabilityOptions.SectionName).Get<ObservabilityOptions>()
           ?? new ObservabilityOptions();

    public static LoggerConfiguration ApplyNorbetixObservability(
        this LoggerConfiguration loggerConfiguration,
        IConfiguration configuration,
        string environment,
        string? apiBaseUrl = null,
        string baseServiceName = DefaultServiceName)
    {
        var options = GetOptions(configuration);
        // When disabled, the logger configuration is returned unchanged, so no enricher and no
        // OTLP sink are added.
        if (!ShouldEnable(options))
            return loggerConfiguration;

        // ignoreEnvironment: true keeps OTEL_ environment variables from overriding the settings
        // below.
        return loggerConfiguration
            .Enrich.With<TelemetryContextEnricher>()
            .WriteTo.OpenTelemetry(sink =>
            {
                sink.Endpoint = options.Endpoint.TrimEnd('/');
                sink.Protocol = ParseSerilogProtocol(options.Protocol);
                // The Serilog sink needs a dictionary, so the comma-separated header string is
                // parsed here.
                sink.Headers = ParseHeaders(options.Headers);
                sink.ResourceAttributes = BuildResourceAttributes(options, environment, baseServiceName, apiBaseUrl);
                sink.RestrictedToMinimumLevel = ParseLogEventLevel(options.MinimumLevel);
                // Suppresses instrumentation while the sink exports, so its own HTTP calls do not
                // become spans.
                sink.OnBeginSuppressInstrumentation = SuppressInstrumentationScope.Begin;
            }, ignoreEnvironment: true);
    }

    public static IServiceCollection AddNorbetixObservability(
        this IServiceCollection services,
        IConfiguration configuration,
        string environment,
        string? apiBaseUrl = null,
        string baseServiceName = DefaultServiceName)
    {
        var options = GetOptions(configuration);
        if (!ShouldEnable(options))
            return services;

        var endpoint = options.Endpoint.TrimEnd('/');
        var protocol = ParseOtlpExportProtocol(options.Protocol);

        // ParentBasedSampler applies the ratio only to root spans; child spans follow their
        // parent's decision. A ratio of 1.0 keeps every trace and 0 keeps no new root trace.
        _tracerProvider = Sdk.CreateTracerProviderBuilder()
            .SetResourceBuilder(ResourceBuilder.CreateDefault()
                .AddAttributes(BuildResourceAttributes(options, environment, baseServiceName, apiBaseUrl)))
            .SetSampler(new ParentBasedSampler(new TraceIdRatioBasedSampler(options.TraceSampleRatio)))
            .AddSource(TelemetryContext.ActivitySourceName)
            .AddHttpClientInstrumentation(instrumentation =>
            {
                instrumentation.RecordException = true;
                // Requests to the collector's host are not traced, so exporting does not create
                // further spans to export. Only the host is compared, not the port or path.
                instrumentation.FilterHttpRequestMessage = request =>
                    !IsObservabilityEndpoint(request.RequestUri, endpoint);
            })
            .AddProcessor(new TelemetryContextProcessor())
            .AddOtlpExporter(exporter =>
            {
                exporter.Protocol = protocol;
                // An endpoint set in code is used as given, so HTTP/protobuf needs the traces path
                // added; gRPC takes the base address.
                exporter.Endpoint = protocol == OtlpExportProtocol.HttpProtobuf
                    ? new Uri(endpoint + "/v1/traces")
                    : new Uri(endpoint);
                // The OTLP exporter parses the raw "key=value,key=value" string itself, unlike the
                // Serilog sink above.
                if (!string.IsNullOrWhiteSpace(options.Headers))
                    exporter.Headers = options.Headers;
            })
            .Build();

        // The same instance stays in the static field so Shutdown can flush it without the
        // container.
        services.AddSingleton(_tracerProvider);

        // Zero or a negative interval registers no heartbeat service.
        if (options.PageHeartbeatIntervalSeconds > 0)
        {
            services.AddScoped(serviceProvider => new PageHeartbeatService(
                TimeSpan.FromSeconds(options.PageHeartbeatIntervalSeconds),
                serviceProvider.GetRequiredService<Microsoft.Extensions.Logging.ILogger<PageHeartbeatService>>()));
        }

        return services;
    }

    /// <summary>
    /// Run after the container is built. Services that are not registered are skipped, because
    /// GetService returns null for them.
    /// </summary>
    public static void RegisterEnrichment(IServiceProvider services)
    {
        var projectMachineContext = services.GetService<IProjectMachineContext>();
        if (projectMachineContext is not null)
        {
            // Both machine events refresh the same attributes; the direct calls below seed the
            // values before any event fires.
            projectMachineContext.ProjectChanged += (_, _) => SetProject(projectMachineContext);
            projectMachineContext.MachineChanged += (_, _) => SetMachine(projectMachineContext);
            projectMachineContext.SelectedMachineChanged += (_, _) => SetMachine(projectMachineContext);
            SetProject(projectMachineContext);
            SetMachine(projectMachineContext);
        }

        // The user is read once here; later sign-ins do not change the value through this method.
        var currentUser = services.GetService<ICurrentUserService>()?.CurrentUser;
        if (currentUser is not null)
            TelemetryContext.SetUser(currentUser.UserId);
    }


    public static void Shutdown()
    {
        // The exchange makes only the first caller see the provider; later calls return at once.
        var provider = Interlocked.Exchange(ref _tracerProvider, null);
        if (provider is null)
            return;

        // Flushing waits up to 5000 ms, so spans still buffered are sent before disposal.
        provider.ForceFlush(timeoutMilliseconds: 5000);
        provider.Dispose();
    }

    /// <summary>
    /// The project code falls back to the project name; with no project both values are null, which
    /// removes the attributes.
    /// </summary>
    private static void SetProject(IProjectMachineContext projectMachineContext)
        => TelemetryContext.SetProject(
            projectMachineContext.SelectedProjectApiId,
            projectMachineContext.SelectedProject?.ProjectCode ?? projectMachineContext.SelectedProject?.Name);

    private static void SetMachine(IProjectMachineContext projectMachineContext)
        => TelemetryContext.SetMachine(
            projectMachineContext.SelectedMachineApiId,
            projectMachineContext.SelectedMachineCode);

    /// <summary>
    /// Turned off in the browser even when Enabled is true, and also when no endpoint is set.
    /// </summary>
    private static bool ShouldEnable(ObservabilityOptions options)
        => options.Enabled
           && !OperatingSystem.IsBrowser()
           && !string.IsNullOrWhiteSpace(options.Endpoint);

    /// <summary>
    /// Order: explicit ServiceName, then base plus suffix, then "-local" in Development. E.g.
    /// "norbetix-frontend" in Development becomes "norbetix-frontend-local".
    /// </summary>
    private static string ResolveServiceName(ObservabilityOptions options, string environment, string baseServiceName)
    {
        if (!string.IsNullOrWhiteSpace(options.ServiceName))
            return options.ServiceName;
        // The suffix is appended with no separator, so "-qa" gives "norbetix-frontend-qa" in any
        // environment, Development included.
        if (!string.IsNullOrWhiteSpace(options.ServiceNameSuffix))
            return baseServiceName + options.ServiceNameSuffix;

        return environment.Equals("Development", StringComparison.OrdinalIgnoreCase)
            ? baseServiceName + "-local"
            : baseServiceName;
    }

    private static Dictionary<string, object> BuildResourceAttributes(
        ObservabilityOptions options,
        string environment,
        string baseServiceName,
        string? apiBaseUrl)
    {
        // The version falls back to "unknown" when the assembly has none. The instance id joins
        // machine and user name, e.g. "PC01:alice".
        var attributes = new Dictionary<string, object>
        {
            ["service.name"] = ResolveServiceName(options, environment, baseServiceName),
            ["service.version"] = typeof(NorbetixObservability).Assembly.GetName().Version?.ToString() ?? "unknown",
            ["service.instance.id"] = Environment.MachineName + ":" + Environment.UserName,
            ["deployment.environment.name"] = environment,
            ["norbetix.channel"] = "production"
        };

        // The API base URL is added only when it is not blank, and it is trimmed first.
        if (!string.IsNullOrWhiteSpace(apiBaseUrl))
            attributes["norbetix.api.base_url"] = apiBaseUrl.Trim();

        return attributes;
    }

    private static Dictionary<string, string> ParseHeaders(string? headers)
    {
        var parsed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (string.IsNullOrWhiteSpace(headers))
            return parsed;

        // Empty entries are dropped and spaces trimmed, so "a=1, b = 2,,bad" gives a=1 and b=2,
        // and "bad" is skipped.
        foreach (var header in headers.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // Only the first '=' splits the entry, so a value may contain '=' such as base64
            // padding. An entry with no key ("=x") or no '=' is skipped. Keys ignore case, and a
            // later duplicate replaces an earlier one.
            var separator = header.IndexOf('=');
            if (separator <= 0)
                continue;
            parsed[header[..separator].Trim()] = header[(separator + 1)..].Trim();
        }

        return parsed;
    }

    private static bool IsObservabilityEndpoint(Uri? requestUri, string endpoint)
    {
        // An endpoint that does not parse matches nothing, so no request is filtered out.
        if (requestUri is null || !Uri.TryCreate(endpoint, UriKind.Absolute, out var configured))
            return false;

        return string.Equals(requestUri.Host, configured.Host, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Names are matched ignoring case, e.g. "grpc" gives Grpc; an unknown value falls back to
    /// HttpProtobuf.
    /// </summary>
    private static OtlpProtocol ParseSerilogProtocol(string protocol)
        => Enum.TryParse<OtlpProtocol>(protocol, ignoreCase: true, out var parsed)
            ? parsed
            : OtlpProtocol.HttpProtobuf;

    private static OtlpExportProtocol ParseOtlpExportProtocol(string protocol)
        => Enum.TryParse<OtlpExportProtocol>(protocol, ignoreCase: true, out var parsed)
            ? parsed
            : OtlpExportProtocol.HttpProtobuf;

    /// <summary>
    /// An unknown level name falls back to Information.
    /// </summary>
    private static LogEventLevel ParseLogEventLevel(string level)
        => Enum.TryParse<LogEventLevel>(level, ignoreCase: true, out var parsed)
            ? parsed
            : LogEventLevel.Information;
}
