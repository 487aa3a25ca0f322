namespace SellaTra.Presentation.Models.Diagnosis;

/// <summary>
/// Defines the type of condition - serial or parallel
/// </summary>
public enum ConditionType
{
    /// <summary>
    /// Serial condition - Sequential checking until all pass
    /// </summary>
    Serial,
    
    /// <summary>
    /// Parallel condition - Tags shown in different rows
    /// </summary>
    Parallel
}
