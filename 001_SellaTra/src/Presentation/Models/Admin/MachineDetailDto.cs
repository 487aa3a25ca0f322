namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// A machine in the admin overview, with the name of its project.
/// </summary>
public record MachineDetailDto(
    int Id,
    string MachineCode,
    string? DisplayName,
    int ProjectId,
    string ProjectName,
    int Type,
    string? MachineTypeName,
    bool IsActive,
    int RingTotal,
    double RingLength,
    double TunnelLength);
