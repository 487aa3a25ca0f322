namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// Outcome of a tool run: Output on success, ErrorMessage on failure.
/// </summary>
public record AdminApiToolExecutionResult(bool Success, string? Output, string? ErrorMessage);
