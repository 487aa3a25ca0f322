using System;
using System.Collections.Generic;
using SellaTra.Presentation.Models.Configuration;
using SellaTra.Presentation.Models.Dashboard;

namespace SellaTra.Presentation.Models;

/// <summary>
/// Represents a TBM Machine with complete configuration including tag settings
/// Extended for multi-machine type support (TBM, GasTBM, Other)
/// </summary>
public class TBM
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public int PlantType { get; set; }
    public int Type { get; set; }
    public string ProjectId { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;

    // New multi-machine type properties (backwards compatible - defaults match original TBM usage)
    /// <summary>
    /// Custom display name for this machine
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Name of the machine type
    /// </summary>
    public string? MachineTypeName { get; set; }

    /// <summary>
    /// Number of rings (used by TBM machines only, 0 for other machine types)
    /// </summary>
    public int RingTotal { get; set; } = 0;

    /// <summary>
    /// Length of each ring in meters (used by TBM machines only, 0 for other machine types)
    /// </summary>
    public double RingLength { get; set; } = 0;

    /// <summary>
    /// Total tunnel length in meters (used by TBM machines only, 0 for other machine types)
    /// </summary>
    public double TunnelLength { get; set; } = 0;

    /// <summary>
    /// Start date for data collection for this machine
    /// </summary>
    public DateTime? DataCollectionStartDate { get; set; }

    public bool IsActive { get; set; } = true;

    // TBM-specific properties
    public TagConfiguration TagConfiguration { get; set; } = new();
    /// <summary>
    /// Each instance gets its own lists and configuration objects, so machines never share them.
    /// </summary>
    public List<ApplicationFeature> DisabledFeatures { get; set; } = new();
    public List<DashboardTab> DashboardTabs { get; set; } = new(); // Empty by default = no tabs/charts
    public string TBMLabel { get; set; } = "Equipment"; // Default label for UI display

    /// <summary>
    /// Whether to show average values in configuration page (default: true for backwards compatibility)
    /// </summary>
    public bool? ShowAverageValues { get; set; } = true;

    /// <summary>
    /// Configuration for ProductionDashboard multi-level charts
    /// </summary>
    public ProductionDashboardChartsConfiguration ProductionDashboardCharts { get; set; } = new();

    /// <summary>
    /// Server name where the TBM's database resides (host name or IP address)
    /// </summary>
    public string? ServerName { get; set; }

    /// <summary>
    /// Leaves every property at its initializer value.
    /// </summary>
    public TBM()
    {
    }

    /// <summary>
    /// Unlisted properties keep their initializers: MachineTypeName, DataCollectionStartDate and
    /// ServerName stay null, ShowAverageValues true, TBMLabel "Equipment".
    /// </summary>
    public TBM(string id, string name, string code, int plantType, int type, string projectId,
        string description, string displayName, bool isActive = true,
        int ringTotal = 0, double ringLength = 0, double tunnelLength = 0)
    {
        Id = id;
        Name = name;
        Code = code;
        PlantType = plantType;
        Type = type;
        ProjectId = projectId;
        Description = description;
        DisplayName = displayName;
        IsActive = isActive;
        // The ring values and TunnelLength are stored independently; nothing checks that, e.g.,
        // 1000 rings of 1.5 m match a TunnelLength of 1500.
        RingTotal = ringTotal;
        RingLength = ringLength;
        TunnelLength = tunnelLength;
    }

    public override string ToString()
    {
        // Returns DisplayName even when it is empty; Name is not used as a fallback, so a machine
        // without a display name shows blank wherever ToString supplies the text.
        return DisplayName;
    }
}
