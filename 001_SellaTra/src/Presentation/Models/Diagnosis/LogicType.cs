using System;

namespace SellaTra.Presentation.Models.Diagnosis;

/// <summary>
/// Enum representing the logic type of a release condition
/// </summary>
public enum LogicType
{
    /// <summary>
    /// Concord upwards - Tag must be OK to activate
    /// </summary>
    Normal,

    /// <summary>
    /// Concord downwards - Tag must be ERROR to activate
    /// </summary>
    Negative
}
