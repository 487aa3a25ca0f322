using SellaTra.Presentation.Models.Dashboard;

namespace SellaTra.Application.Services.Interfaces;

/// <summary>
/// Settings lookup keyed by string; the machine code has both a synchronous and an asynchronous
/// accessor.
/// </summary>
public interface ISettingsProvider
{
    string Get(string key);
    string GetCurrentMachineCode();

    /// <summary>
    /// Asynchronously gets the machine code of the current machine.
    /// </summary>
    Task<string> GetCurrentMachineCodeAsync();
}
