namespace SellaTra.Presentation.Models.Admin;

/// <summary>
/// Creates a machine in a project; a new machine is active.
/// </summary>
public record CreateMachineRequest(
    string MachineCode,
    int Type,
    int ProjectId,
    string? Description,
    string? DisplayName,
    int RingTotal,
    double RingLength,
    double TunnelLength);
