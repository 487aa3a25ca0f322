/*
 * Immutable record pairing a project's numeric id with its code and name.
 */
namespace SellaTra.Presentation.Models.Api;

public record BackendProjectDto(int Id, string ProjectCode, string Name);
