namespace SellaTra.Presentation.Models.Timeline
{
    /// <summary>
    /// Options for IAnalysisService.AnalyzeTimelineAsync; null options mean these defaults.
    /// </summary>
    public class AnalysisOptions
    {
        /// <summary>
        /// How overlapping downtime parts are resolved; the analysis keeps it for
        /// TimelineAnalysis.GetResolvedDowntimeParts.
        /// </summary>
        public OverlapStrategy OverlapStrategy { get; set; } = OverlapStrategy.Priority;
    }
}
