using System;

namespace SellaTra.Presentation.Models.Cards;

/// <summary>
/// Defines the types of cards available for display in shifts
/// </summary>
public enum CardType
{
    /// <summary>
    /// Progress over time - Production
    /// </summary>
    Production,
    
    /// <summary>
    /// Downtime events
    /// </summary>
    Downtime,
    
    /// <summary>
    /// Maintenance page
    /// </summary>
    Maintenance,
    
    /// <summary>
    /// Downtime overview per project
    /// </summary>
    DowntimeProjectOverview,

    /// <summary>
    /// No data available
    /// </summary>
    NoData
}
