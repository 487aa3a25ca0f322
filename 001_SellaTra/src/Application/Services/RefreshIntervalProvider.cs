using System.Globalization;
using Microsoft.Extensions.Configuration;
using SellaTra.Application.Services.Interfaces;

namespace SellaTra.Application.Services;

/// <summary>
/// Refresh intervals from configuration: "RefreshIntervals:ConnectionType" ("Lan", the default, or
/// "Vpn") picks the section "RefreshIntervals:{type}" with CockpitSeconds, DiagnosisSeconds and
/// ModeSeconds. A missing or non-positive value takes the default of its connection type.
/// </summary>
public class RefreshIntervalProvider : IRefreshIntervalProvider
{
    private readonly IConfiguration _configuration;

    public RefreshIntervalProvider(IConfiguration configuration)
    {
        _configuration = configuration;
        Load();
    }

    public TimeSpan CockpitInterval { get; private set; }
    public TimeSpan DiagnosisInterval { get; private set; }
    public TimeSpan ModeInterval { get; private set; }

    public Task ReloadAsync()
    {
        Load();
        return Task.CompletedTask;
    }

    private void Load()
    {
        var vpn = string.Equals(_configuration["RefreshIntervals:ConnectionType"], "Vpn", StringComparison.OrdinalIgnoreCase);
        var section = _configuration.GetSection(vpn ? "RefreshIntervals:Vpn" : "RefreshIntervals:Lan");
        CockpitInterval = Read(section, "CockpitSeconds", vpn ? 5 : 2);
        DiagnosisInterval = Read(section, "DiagnosisSeconds", vpn ? 5 : 2);
        ModeInterval = Read(section, "ModeSeconds", vpn ? 15 : 5);
    }

    private static TimeSpan Read(IConfigurationSection section, string key, double defaultSeconds) =>
        TimeSpan.FromSeconds(
            double.TryParse(section[key], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) && seconds > 0
                ? seconds
                : defaultSeconds);
}
