namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// Runs the tool named ToolName with the given arguments (parameter name to value).
/// </summary>
public record AdminApiToolExecutionRequest(string ToolName, IReadOnlyDictionary<string, string> Arguments);
