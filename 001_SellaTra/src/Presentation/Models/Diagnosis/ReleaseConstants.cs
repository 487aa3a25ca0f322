/*
 * String constants for release condition kinds, operator symbols and logic type names.
 */
namespace SellaTra.Presentation.Models.Diagnosis;

/// <summary>
/// Constants for release condition configurations and operations
/// </summary>
public static class ReleaseConstants
{
    public const string PARALLEL = "parallel";
    public const string NEGATIVE = "negative";
    public const string RELEASE = "release";
    public const string WARNING = "warning";
    public const string ALARM = "alarm";
    
    // Operators
    public const string AND_OPERATOR = "&";
    /// <summary>
    /// Together with AND_OPERATOR, gives one symbol for each of the four ConditionOperator members.
    /// </summary>
    public const string OR_OPERATOR = "|";
    public const string XOR_OPERATOR = "x";
    public const string NOT_OPERATOR = "!";
    
    // Logic types
    public const string POSITIVE_LOGIC = "positive";
    /// <summary>
    /// Same text as NEGATIVE, so any string equal to one equals the other.
    /// </summary>
    public const string NEGATIVE_LOGIC = "negative";
}
