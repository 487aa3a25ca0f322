using SellaTra.Presentation.Models.Timeline;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Computes statistics for a timeline window. Passing null options leaves the choice of
    /// defaults to the implementation.
    /// </summary>
    public interface IAnalysisService
    {
        /// <summary>
        /// Analyzes a time window from the timeline data repository and returns statistical information
        /// </summary>
        /// <param name="startTime">Start time of the analysis window</param>
        /// <param name="endTime">End time of the analysis window</param>
        /// <returns>Timeline analysis results</returns>
        Task<TimelineAnalysis> AnalyzeTimelineAsync(DateTime startTime, DateTime endTime, Presentation.Models.Timeline.AnalysisOptions options = null, CancellationToken cancellationToken = default);
    }
}
