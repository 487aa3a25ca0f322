/*
 * Holds the display labels for an excavation analysis cockpit view as one bundle. Each property is
 * a string that can only be set during object initialization and starts as an empty string, so a
 * label left out of the initializer shows as blank instead of null.
 */
namespace SellaTra.Presentation.Models.Cockpit;

/// <summary>
/// Because every setter is init-only, showing different texts means building a new instance rather
/// than changing this one.
/// </summary>
public sealed class ExcavationAnalysisLocalizedTexts
{
    /// <summary>
    /// The empty-string default lets callers read any label without a null check, unless an
    /// initializer explicitly assigns null.
    /// </summary>
    public string CurrentAdvance { get; init; } = string.Empty;
   public string Advance { get; init; } = string.Empty;
   public string Alarm { get; init; } = string.Empty;
   public string TheoreticalVolume { get; init; } = string.Empty;
   public string BeltScale1 { get; init; } = string.Empty;
   public string BeltScale2 { get; init; } = string.Empty;
   public string Warning { get; init; } = string.Empty;
   public string MaterialDensity { get; init; } = string.Empty;
   public string InjectedLiquid { get; init; } = string.Empty;
   public string ExcavationVolume { get; init; } = string.Empty;
   public string LoadingExcavationHistory { get; init; } = string.Empty;
   public string UpdatingExcavationHistory { get; init; } = string.Empty;
   public string Average { get; init; } = string.Empty;
   public string LastAdvances { get; init; } = string.Empty;
   public string AdvanceFromTo { get; init; } = string.Empty;
   public string CurrentRing { get; init; } = string.Empty;
   public string GroutVolume { get; init; } = string.Empty;
   public string Ring { get; init; } = string.Empty;
   public string ActualVolume { get; init; } = string.Empty;
   public string Stroke { get; init; } = string.Empty;
   public string Excavation { get; init; } = string.Empty;
   public string Theoretical { get; init; } = string.Empty;
   public string TheoreticalAverage { get; init; } = string.Empty;
   public string ActualAverage { get; init; } = string.Empty;
   public string Quantity { get; init; } = string.Empty;
   public string NoExcavationBasedGroutValue { get; init; } = string.Empty;
   public string ExcavationBasedGroutVolume { get; init; } = string.Empty;
   public string Formula { get; init; } = string.Empty;
   public string Result { get; init; } = string.Empty;
   public string Unknown { get; init; } = string.Empty;
   public string NoData { get; init; } = string.Empty;
   public string Reasons { get; init; } = string.Empty;
   public string ExpectedStroke { get; init; } = string.Empty;
   public string Grout { get; init; } = string.Empty;
   public string ActualExcavationVolume { get; init; } = string.Empty;
   /// <summary>
   /// A new label added with the same empty default keeps existing initializers that omit it
   /// compiling.
   /// </summary>
   public string StrokeLength { get; init; } = string.Empty;
}
