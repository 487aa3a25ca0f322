namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// Replaces the editable fields of a machine.
/// </summary>
public record UpdateMachineRequest(
    string MachineCode,
    int Type,
    int ProjectId,
    string? Description,
    string? DisplayName,
    bool IsActive,
    int RingTotal,
    double RingLength,
    double TunnelLength);
