namespace SellaTra.Presentation.Models.Timeline
{
    /// <summary>
    /// Options for IAnalysisService.AnalyzeTimelineAsync. No caller sets an option yet, so it has
    /// none; null options mean the service defaults.
    /// </summary>
    public class AnalysisOptions
    {
    }
}
