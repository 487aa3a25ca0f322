namespace SellaTra.Presentation.Models.IoTag;

/// <summary>
/// Live state of one digital I/O tag in a project tags snapshot.
/// </summary>
public class IoTagData
{
    /// <summary>
    /// Current raw value as an integer (0/1 for plain digital I/O, a state index for multi-state tags).
    /// </summary>
    public int TagValueAsInt { get; set; }

    /// <summary>
    /// Whether the I/O is currently active (signal set).
    /// </summary>
    public bool IsActive { get; set; }
}
