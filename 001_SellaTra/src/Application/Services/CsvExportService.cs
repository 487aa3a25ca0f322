using System.Globalization;
using System.Text;
using LiveChartsCore;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Charts;
using SellaTra.Presentation.Models.Timeline;
using SellaTra.Presentation.ViewModels.Dashboard;

namespace SellaTra.Application.Services
{
    /// <summary>
    /// Writes chart series to semicolon-separated CSV files: one row per timestamp present in any
    /// series (the series merged by timestamp, in time order), one column per series, an empty cell
    /// where a series has no point at that time. Times are written as "yyyy-MM-dd HH:mm:ss" and
    /// numbers with the invariant culture (a dot as decimal separator), so the file reads the same
    /// everywhere.
    /// </summary>
    public class CsvExportService : ICsvExportService
    {
        private const char Separator = ';';
        private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        private readonly ILogger<CsvExportService> _logger;

        public CsvExportService(ILogger<CsvExportService> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Header: Datetime;{chart 1 series};{chart 2 series};{reference lines};Ring;Chainage;Segment.
        /// Only points with visibleMin &lt;= time ticks &lt;= visibleMax are written (a missing
        /// bound does not limit). Each enabled reference line is a column holding its value on
        /// every row; Ring, Chainage and Segment come from the analysis at the row's time (empty
        /// without an analysis or where it knows nothing).
        /// </summary>
        public async Task ExportProductionGraphsAsync(
            IEnumerable<ISeries> chart1Series,
            IEnumerable<ISeries> chart2Series,
            IEnumerable<ReferenceLineSettings> chart1ReferenceLines,
            IEnumerable<ReferenceLineSettings> chart2ReferenceLines,
            double? visibleMin,
            double? visibleMax,
            TimelineAnalysis analysis,
            string filePath)
        {
            var columns = chart1Series.Concat(chart2Series)
                .Select(series => ToColumn(series, visibleMin, visibleMax))
                .ToList();
            var referenceLines = (chart1ReferenceLines ?? Enumerable.Empty<ReferenceLineSettings>())
                .Concat(chart2ReferenceLines ?? Enumerable.Empty<ReferenceLineSettings>())
                .Where(line => line.IsEnabled)
                .ToList();

            var header = new List<string> { "Datetime" };
            header.AddRange(columns.Select(column => column.Name));
            header.AddRange(referenceLines.Select(line => string.IsNullOrWhiteSpace(line.Label) ? $"Reference {line.Axis}" : line.Label));
            header.AddRange(new[] { "Ring", "Chainage", "Segment" });

            var csv = new StringBuilder();
            AppendRow(csv, header);

            foreach (var time in MergedTimes(columns))
            {
                var row = new List<string> { time.ToString(DateTimeFormat, CultureInfo.InvariantCulture) };
                row.AddRange(columns.Select(column => FormatValue(column.Values.GetValueOrDefault(time))));
                row.AddRange(referenceLines.Select(line => FormatValue(line.Value)));

                var (ring, chainage) = analysis?.GetRingAndChainageAtTime(time) ?? (null, null);
                var segment = analysis?.Segments.FirstOrDefault(s => s.Start <= time && time < s.End);
                row.Add(ring?.ToString(CultureInfo.InvariantCulture) ?? string.Empty);
                row.Add(FormatValue(chainage));
                row.Add(segment?.Type.ToString() ?? string.Empty);

                AppendRow(csv, row);
            }

            await File.WriteAllTextAsync(filePath, csv.ToString(), Encoding.UTF8);
            _logger.LogInformation("Exported {SeriesCount} production series to {FilePath}", columns.Count, filePath);
        }

        /// <summary>
        /// Header: Datetime;{series of the first graph};{series of the next graph};...
        /// </summary>
        public async Task ExportCustomTabGraphsAsync(IEnumerable<GraphViewModel> selectedGraphs, string filePath)
        {
            var columns = selectedGraphs
                .SelectMany(graph => graph.Series)
                .Select(series => ToColumn(series, null, null))
                .ToList();

            var csv = new StringBuilder();
            AppendRow(csv, new[] { "Datetime" }.Concat(columns.Select(column => column.Name)));

            foreach (var time in MergedTimes(columns))
            {
                AppendRow(csv, new[] { time.ToString(DateTimeFormat, CultureInfo.InvariantCulture) }
                    .Concat(columns.Select(column => FormatValue(column.Values.GetValueOrDefault(time)))));
            }

            await File.WriteAllTextAsync(filePath, csv.ToString(), Encoding.UTF8);
            _logger.LogInformation("Exported {SeriesCount} custom tab series to {FilePath}", columns.Count, filePath);
        }

        /// <summary>
        /// A series as a column: its name and its values by time (of a time given twice, the last
        /// point counts).
        /// </summary>
        private static (string Name, Dictionary<DateTime, double?> Values) ToColumn(ISeries series, double? visibleMin, double? visibleMax)
        {
            var values = new Dictionary<DateTime, double?>();
            foreach (var point in series.Values?.OfType<CustomDataPoint>() ?? Enumerable.Empty<CustomDataPoint>())
            {
                var ticks = point.DateTime.Ticks;
                if (ticks < visibleMin || ticks > visibleMax) continue;
                values[point.DateTime] = point.Value;
            }

            return (series.Name ?? string.Empty, values);
        }

        private static IEnumerable<DateTime> MergedTimes(IEnumerable<(string Name, Dictionary<DateTime, double?> Values)> columns)
        {
            return columns.SelectMany(column => column.Values.Keys).Distinct().OrderBy(time => time);
        }

        private static string FormatValue(double? value)
        {
            return value?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        }

        /// <summary>
        /// A field holding the separator, a quote or a line break is quoted, its quotes doubled.
        /// </summary>
        private static void AppendRow(StringBuilder csv, IEnumerable<string> fields)
        {
            csv.AppendLine(string.Join(Separator, fields.Select(field =>
                field.IndexOfAny(new[] { Separator, '"', '\n', '\r' }) >= 0
                    ? $"\"{field.Replace("\"", "\"\"")}\""
                    : field)));
        }
    }
}
