/*
 * Copies the TelemetryContext snapshot as tags onto each recorded span when it ends, replacing
 * tags with the same key.
 */
using OpenTelemetry;
using System.Diagnostics;

namespace SellaTra.Application.Observability;

public sealed class TelemetryContextProcessor : BaseProcessor<Activity>
{
    public override void OnEnd(Activity data)
    {
        // Spans that are not recorded get no tags.
        if (!data.IsAllDataRequested)
            return;

        foreach (var (key, value) in TelemetryContext.Snapshot())
            data.SetTag(key, value);
    }
}
