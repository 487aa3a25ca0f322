/*
 * Per-tag error count and duration, rendered for logging as, e.g., "ID: 5, timesOverThreshold: 3,
 * duration: 120".
 */
namespace SellaTra.Presentation.Models;

public class ErrorDatabaseResult
{
    public int ID { get; set; }
    public int NrOfTimesError { get; set; }
    public int Duration { get; set; }
    public override string ToString()
    {
        return $"ID: {ID}, timesOverThreshold: {NrOfTimesError}, duration: {Duration}";
    }
}
