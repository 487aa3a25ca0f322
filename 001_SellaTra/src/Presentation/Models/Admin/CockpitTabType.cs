using System;

namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// Enum representing the types of tabs in the Cockpit
/// </summary>
public enum CockpitTabType
{
    /// <summary>
    /// Tabs group page kinds: Graphics covers data and synoptic pages.
    /// </summary>
    Home,      // Home Page
    Graphics,  // Data Page or Synoptic Page
    Data       // Info Page
}
