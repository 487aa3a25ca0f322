namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// A project in the admin overview, with how many machines and assigned users it has.
/// </summary>
public record ProjectDetailDto(
    int Id,
    string ProjectCode,
    string Name,
    string? Description,
    bool IsActive,
    int MachineCount,
    int UserCount);
