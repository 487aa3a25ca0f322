namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// A machine as managed in the admin dashboard (the fields of MachineConfigDto without its tag
/// configuration).
/// </summary>
public record MachineDto(
    int Id,
    string MachineCode,
    int Type,
    int ProjectId,
    string? Description,
    string? DisplayName,
    bool IsActive,
    int RingTotal,
    double RingLength,
    double TunnelLength);
