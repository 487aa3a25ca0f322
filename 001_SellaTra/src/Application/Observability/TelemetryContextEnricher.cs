/*
 * Copies the TelemetryContext snapshot onto every Serilog log event; properties already on the
 * event keep their values.
 */
using Serilog.Core;
using Serilog.Events;

namespace SellaTra.Application.Observability;

public sealed class TelemetryContextEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        foreach (var (key, value) in TelemetryContext.Snapshot())
        {
            if (!logEvent.Properties.ContainsKey(key))
                logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty(key, value));
        }
    }
}
