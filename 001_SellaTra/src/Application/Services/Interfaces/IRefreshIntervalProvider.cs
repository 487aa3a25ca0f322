namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Provides app-wide refresh intervals derived from configuration
    /// </summary>
    public interface IRefreshIntervalProvider
    {
        /// <summary>Cockpit live data refresh interval</summary>
        TimeSpan CockpitInterval { get; }

        /// <summary>Diagnosis live data refresh interval</summary>
        TimeSpan DiagnosisInterval { get; }

        /// <summary>Mode toggle auto-check refresh interval</summary>
        TimeSpan ModeInterval { get; }

        /// <summary>Reloads intervals based on connection type (LAN vs VPN)</summary>
        Task ReloadAsync();
    }
}
