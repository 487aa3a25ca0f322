namespace SellaTra.Presentation.Models.Api;

/// <summary>
/// Whether the selected machine's PLC is connected to the backend.
/// </summary>
public record PlcConnectedStatusDto(bool IsConnected);
