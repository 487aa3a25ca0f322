using System;

namespace SellaTra.Presentation.Models.Diagnosis;

/// <summary>
/// Enum representing the types of logical operators in I/O conditions
/// </summary>
public enum ConditionOperator
{
    /// <summary>
    /// Not is applied to one condition, not placed between two.
    /// </summary>
    And,
    Or,
    Xor,
    Not
}
