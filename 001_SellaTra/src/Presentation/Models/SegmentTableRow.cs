using System;
using System.ComponentModel;

namespace SellaTra.Presentation.Models;

public class SegmentTableRow : INotifyPropertyChanged
{
    /// <summary>
    /// Null shows as "N/A" in RingNumberDisplay; zero shows as "0".
    /// </summary>
    public int? RingNumber { get; set; }

    /// <summary>
    /// Display text for the ring number column (handles empty/zero cases)
    /// </summary>
    public string RingNumberDisplay => RingNumber?.ToString() ?? "N/A";
    public string Type { get; set; } = string.Empty;

    // Chainage values
    public double? ChainageFrom { get; set; }
    public double? ChainageTo { get; set; }

    // Display values for the UI (handles "N/A" for no data)
    public string ChainageFromDisplay { get; set; } = "N/A";
    /// <summary>
    /// Neither display string is computed from ChainageFrom or ChainageTo; both stay "N/A" until a
    /// caller assigns them.
    /// </summary>
    public string ChainageToDisplay { get; set; } = "N/A";

    // Time values from PLC
    public DateTime? FromTime { get; set; }
    public DateTime? ToTime { get; set; }

    // Duration calculated from PLC time difference
    public TimeSpan? Duration { get; set; }

    // Formatted durations from PLC times
    public string FromTimeDisplay { get; set; } = string.Empty;     // Formatted "yyyy-MM-dd HH:mm:ss"
    public string ToTimeDisplay { get; set; } = string.Empty;       // Formatted "yyyy-MM-dd HH:mm:ss"
    /// <summary>
    /// These three start empty, not "N/A", and nothing here derives them from FromTime, ToTime or
    /// Duration.
    /// </summary>
    public string DurationDisplay { get; set; } = string.Empty;     // Formatted "HH:mm:ss" or "N/A"

    
    // Row characteristics for UI styling
    public bool IsNoData { get; set; }           // No PLC data available
    public bool IsMaintenance { get; set; }      // Maintenance period
    public bool IsPartialData { get; set; }      // Partially complete data

    public event PropertyChangedEventHandler? PropertyChanged;
}
