using SellaTra.Presentation.Models.Configuration;

namespace SellaTra.Presentation.Models.Api;

/// <summary>
/// 机器配置Dto
/// </summary>
public record MachineConfigDto(
    int Id,
    string MachineCode,
    int Type,
    int ProjectId,
    string? Description,
    string? DisplayName,
    bool IsActive,
    int RingTotal,
    double RingLength,
    double TunnelLength,
    TagConfiguration TagConfiguration,
    string? MachineTypeName = null
);
