/*
 * Plain carrier for per-sensor alert statistics; its string properties have no initialiser, so
 * they are null unless assigned.
 */
namespace SellaTra.Presentation.Models;

public class AlertDto
{
    public int SensorId { get; set; }
    public string Description { get; set; }
    public string ReferenceId { get; set; }
    public string Unit { get; set; }
    public int NrOfTimesAlert { get; set; }
    public int Duration { get; set; }
    public int SumTimeAppeared { get; set; }
    public int SumTime { get; set; }
    public bool IsWarning { get; set; }
    public bool IsGreaterThanThreshold { get; set; }
    public int ThresholdValue { get; set; }
}
