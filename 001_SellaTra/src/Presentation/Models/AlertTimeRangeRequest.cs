/*
 * Request for a machine's tags over a period; start and end are passed as strings in whatever
 * format the caller chooses.
 */
namespace SellaTra.Presentation.Models
{
    public class AlertTimeRangeRequest
    {
        public string MachineCode { get; set; } = string.Empty;
        public IEnumerable<int> TagIds { get; set; }
        public string StartTime { get; set; } = string.Empty;
        public string EndTime { get; set; } = string.Empty;
    }
}
