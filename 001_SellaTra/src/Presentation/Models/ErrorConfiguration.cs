namespace SellaTra.Presentation.Models;

/// <summary>
/// Configuration of one error id.
/// </summary>
public class ErrorConfiguration
{
    public string Description { get; set; } = string.Empty;
}
