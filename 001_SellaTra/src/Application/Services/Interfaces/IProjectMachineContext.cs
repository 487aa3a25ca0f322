/*
 * Declares the shared selection of project and machine: the selected API ids and machine code, the
 * selected entities, the selected machine's tag configuration, and the lists of available projects
 * and machines. The selection is changed asynchronously by API id, and change events announce a
 * new project or machine.
 */
using SellaTra.Presentation.Models.Api;
using SellaTra.Presentation.Models.Configuration;

namespace SellaTra.Application.Services.Interfaces
{
    public interface IProjectMachineContext
    {
        // Selected project/machine IDs
        int? SelectedProjectApiId { get; }
        int? SelectedMachineApiId { get; }
        string SelectedMachineCode { get; }
        
        // Current selected entities
        BackendProjectDto SelectedProject { get; }
        MachineConfigDto SelectedMachine { get; }
        
        // Current tag configuration for selected machine
        TagConfiguration TagConfiguration { get; }
        
        // Available lists
        IReadOnlyList<BackendProjectDto> AvailableProjects { get; }
        IReadOnlyList<MachineConfigDto> AvailableMachines { get; }
        
        // Methods
        Task InitializeAfterLoginAsync();
        /// <summary>
        /// Takes the project's API id, not its code; the ids are the nullable values exposed above.
        /// </summary>
        Task SetSelectedProjectAsync(int projectApiId);
        Task SetSelectedMachineAsync(int machineApiId);
        
        // Helpers
        string GetCurrentProjectCode();
        string GetCurrentMachineCode();
        
        // Events
        event EventHandler<ProjectChangedEventArgs> ProjectChanged;
        event EventHandler<MachineChangedEventArgs> MachineChanged;
        /// <summary>
        /// Carries plain EventArgs, unlike MachineChanged, which carries MachineChangedEventArgs.
        /// </summary>
        event EventHandler SelectedMachineChanged;
    }
}
