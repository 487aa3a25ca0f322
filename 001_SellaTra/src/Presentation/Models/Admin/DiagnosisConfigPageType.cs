using System;

namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// Enum representing the types of Diagnosis configuration pages
/// </summary>
public enum DiagnosisConfigPageType
{
    /// <summary>
    /// One value per configurable Diagnosis page in the admin area.
    /// </summary>
    ReleaseConditions,
    ReleaseStatus,
    Errors, 
    WarningsAndAlarms
}
