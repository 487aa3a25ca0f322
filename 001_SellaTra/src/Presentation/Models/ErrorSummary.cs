/*
 * Summary of one sensor's errors, with count, duration, reference id and unit.
 */
namespace SellaTra.Presentation.Models;

public class ErrorSummary
{
    public int SensorId { get; set; }
    public string Description { get; set; } = string.Empty;
    public int NrOfTimesError { get; set; }
    public int Duration { get; set; }
    public string referenceId { get; set; }
    public string Unit { get; set; }
}
