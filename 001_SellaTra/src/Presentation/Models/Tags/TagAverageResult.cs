namespace SellaTra.Presentation.Models.Tags;

/// <summary>
/// Average value of one tag over a period.
/// </summary>
public record TagAverageResult
{
    public int TagId { get; init; }

    public double Average { get; init; }
}
