using System;

namespace SellaTra.Presentation.Models.Diagnosis;

/// <summary>
/// Enum representing the state of a release condition
/// </summary>
public enum ReleaseConditionState
{
    /// <summary>
    /// States used to choose how a release condition is shown.
    /// </summary>
    NotActive,
    OK,
    Error,
    Reset,
    Bypassed,
    Info
}
