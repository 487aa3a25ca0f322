/*
 * Request for a machine's tag errors between two string-formatted times.
 */
namespace SellaTra.Presentation.Models;

public class ErrorTimeRangeRequest
{
    public string MachineCode { get; set; } = string.Empty;
    public IEnumerable<int> TagIds { get; set; }
    public string StartTime { get; set; } = string.Empty;
    public string EndTime { get; set; } = string.Empty;
}
