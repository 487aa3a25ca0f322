using System.Collections.Generic;
using System.Threading.Tasks;
using SellaTra.Presentation.Models.Timeline;
using SellaTra.Presentation.ViewModels.Dashboard;
using LiveChartsCore;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Servicio para exportar datos de gráficos a archivos CSV
    /// </summary>
    public interface ICsvExportService
    {
        /// <summary>
        /// Exporta el tab de producción que incluye KPI badges + 2 chart panels con hasta 10 series
        /// + reference lines + timeline (distancia, varillaje, daily rings).
        /// Un único permiso de guardado para cubrir producciones en secciones separadas.
        /// </summary>
        Task ExportProductionGraphsAsync(
            IEnumerable<ISeries> chart1Series,
            IEnumerable<ISeries> chart2Series,
            IEnumerable<ReferenceLineSettings> chart1ReferenceLines,
            IEnumerable<ReferenceLineSettings> chart2ReferenceLines,
            double? visibleMin,
            double? visibleMax,
            TimelineAnalysis analysis,
            string filePath);

        /// <summary>
        /// Exporta los graphers seleccionados de un custom tab a CSV.
        /// Cabecera: Datetime;Metric1;Metric2;...
        /// </summary>
        Task ExportCustomTabGraphsAsync(
            IEnumerable<GraphViewModel> selectedGraphs,
            string filePath);
    }
}
