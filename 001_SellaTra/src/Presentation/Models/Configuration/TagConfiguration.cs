namespace SellaTra.Presentation.Models.Configuration;

/// <summary>
/// A machine's tag settings as the backend sends them (MachineConfigDto.tagConfiguration).
/// The client reads none of its fields yet, so unknown JSON members are ignored when read.
/// </summary>
public class TagConfiguration
{
}
