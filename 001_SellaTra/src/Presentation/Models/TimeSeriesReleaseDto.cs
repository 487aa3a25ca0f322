namespace SellaTra.Presentation.Models;

/// <summary>
/// Release command data of one tag (GET api/releases/{tagId}). Nothing reads a member of it yet.
/// </summary>
public class TimeSeriesReleaseDto
{
}
