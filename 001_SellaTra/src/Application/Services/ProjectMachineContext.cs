/*
 * Holds the signed-in user's project and machine lists and the current selection, and keeps that
 * selection in the user state. InitializeAfterLoginAsync loads the projects and stored
 * preferences, then hands the chosen project to SelectProjectAsync. That method loads the
 * project's machines, persists the pair, raises ProjectChanged and passes on to SetMachine.
 * SetMachine raises MachineChanged with a TBM built by ToTbm, then SelectedMachineChanged, so
 * handlers can already read SelectedMachine. Changing only the machine persists first and then
 * goes through SetMachine too.
 */
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models;
using SellaTra.Presentation.Models.Api;
using SellaTra.Presentation.Models.Configuration;

namespace SellaTra.Application.Services;

/// <summary>
/// The selected project and machine. After sign-in the lists come from
/// <see cref="IUserMachineApiService"/>; the last selection is kept in the user state
/// (UserPreferences.SelectedProjectApiId/SelectedMachineApiId) and chosen again at the next sign-in
/// when the lists still hold it, otherwise the first project and its first active machine.
/// </summary>
public class ProjectMachineContext : IProjectMachineContext
{
    private readonly IUserMachineApiService _userMachineApiService;
    private readonly UserStateStore _userStateStore;
    private readonly ILogger<ProjectMachineContext> _logger;

    public ProjectMachineContext(IUserMachineApiService userMachineApiService, UserStateStore userStateStore, ILogger<ProjectMachineContext> logger)
    {
        _userMachineApiService = userMachineApiService;
        _userStateStore = userStateStore;
        _logger = logger;
    }

    public int? SelectedProjectApiId => SelectedProject?.Id;
    public int? SelectedMachineApiId => SelectedMachine?.Id;
    /// <summary>
    /// This is empty rather than null while no machine is selected, so it can be tested with
    /// IsNullOrEmpty.
    /// </summary>
    public string SelectedMachineCode => SelectedMachine?.MachineCode ?? string.Empty;

    public BackendProjectDto SelectedProject { get; private set; }
    public MachineConfigDto SelectedMachine { get; private set; }
    public TagConfiguration TagConfiguration => SelectedMachine?.TagConfiguration;

    public IReadOnlyList<BackendProjectDto> AvailableProjects { get; private set; } = Array.Empty<BackendProjectDto>();
    public IReadOnlyList<MachineConfigDto> AvailableMachines { get; private set; } = Array.Empty<MachineConfigDto>();

    public event EventHandler<ProjectChangedEventArgs>? ProjectChanged;
    public event EventHandler<MachineChangedEventArgs>? MachineChanged;
    public event EventHandler? SelectedMachineChanged;

    public async Task InitializeAfterLoginAsync()
    {
        AvailableProjects = await _userMachineApiService.GetProjectsForCurrentUserAsync();
        var preferences = (await _userStateStore.GetAsync()).UserPreferences;
        // A stored project id that is null or missing from the list falls back to the first
        // project. The stored machine id is still tried, but only among that project's machines.
        var project = AvailableProjects.FirstOrDefault(p => p.Id == preferences.SelectedProjectApiId)
                      ?? AvailableProjects.FirstOrDefault();
        _logger.LogInformation("{Count} projects for the signed-in user", AvailableProjects.Count);

        // With no projects the selection is cleared and MachineChanged fires with null.
        // ProjectChanged is not raised and nothing is persisted.
        if (project == null)
        {
            SelectedProject = null;
            AvailableMachines = Array.Empty<MachineConfigDto>();
            SetMachine(null);
            return;
        }

        await SelectProjectAsync(project, preferences.SelectedMachineApiId);
    }

    public async Task SetSelectedProjectAsync(int projectApiId)
    {
        // Choosing the project already selected returns without reloading machines or raising
        // events.
        if (projectApiId == SelectedProjectApiId) return;

        var project = AvailableProjects.FirstOrDefault(p => p.Id == projectApiId)
                      ?? throw new ArgumentException($"Project {projectApiId} is not available", nameof(projectApiId));
        // With no preferred machine, the new project starts on its first active machine, or on its
        // first machine when none is active.
        await SelectProjectAsync(project, null);
    }

    public async Task SetSelectedMachineAsync(int machineApiId)
    {
        if (machineApiId == SelectedMachineApiId) return;

        var machine = AvailableMachines.FirstOrDefault(m => m.Id == machineApiId)
                      ?? throw new ArgumentException($"Machine {machineApiId} is not available", nameof(machineApiId));
        // The state is saved before SetMachine, so it already holds the new id when MachineChanged
        // handlers run. A failing save throws here and leaves the old machine selected.
        await PersistAsync(SelectedProjectApiId, machine.Id);
        SetMachine(machine);
    }

    /// <summary>
    /// Throws InvalidOperationException while no project is selected.
    /// </summary>
    public string GetCurrentProjectCode() =>
        SelectedProject?.ProjectCode ?? throw new InvalidOperationException("No project selected");

    /// <summary>
    /// Throws InvalidOperationException while no machine is selected.
    /// </summary>
    public string GetCurrentMachineCode() =>
        SelectedMachine?.MachineCode ?? throw new InvalidOperationException("No machine selected");

    /// <summary>
    /// The machine as the pages use it (same fields as the view models' own mapping).
    /// </summary>
    public static TBM ToTbm(MachineConfigDto dto) => new()
    {
        Id = dto.Id.ToString(),
        Name = dto.DisplayName ?? dto.MachineCode ?? string.Empty,
        Code = dto.MachineCode ?? string.Empty,
        Type = dto.Type,
        ProjectId = dto.ProjectId.ToString(),
        Description = dto.Description ?? string.Empty,
        DisplayName = dto.DisplayName ?? dto.MachineCode ?? string.Empty,
        IsActive = dto.IsActive,
        RingTotal = dto.RingTotal,
        RingLength = dto.RingLength,
        TunnelLength = dto.TunnelLength,
        TagConfiguration = dto.TagConfiguration ?? new TagConfiguration(),
        MachineTypeName = dto.MachineTypeName
    };

    private async Task SelectProjectAsync(BackendProjectDto project, int? preferredMachineId)
    {
        var machines = await _userMachineApiService.GetMachinesForProjectAsync(project.Id);
        // Example: for machines 4 (inactive), 7 and 9 (both active), a preferred id of 9 picks 9;
        // a preferred id of 5 or null picks 7. If all three are inactive, 4 is picked; an empty
        // list gives null.
        var machine = machines.FirstOrDefault(m => m.Id == preferredMachineId)
                      ?? machines.FirstOrDefault(m => m.IsActive)
                      ?? machines.FirstOrDefault();

        // The project and its machine list are set before the save and the events, so handlers see
        // the new project with its machines. SelectedMachine still holds the previous project's
        // machine until SetMachine runs below.
        SelectedProject = project;
        AvailableMachines = machines;
        await PersistAsync(project.Id, machine?.Id);
        _logger.LogInformation("Project {ProjectCode} selected ({Count} machines)", project.ProjectCode, machines.Count);

        ProjectChanged?.Invoke(this, new ProjectChangedEventArgs(project));
        SetMachine(machine);
    }

    private void SetMachine(MachineConfigDto? machine)
    {
        SelectedMachine = machine;
        _logger.LogInformation("Machine {MachineCode} selected", machine?.MachineCode ?? "(none)");
        // A null machine is passed on as a null NewMachine; otherwise handlers get a TBM built
        // from the DTO.
        MachineChanged?.Invoke(this, new MachineChangedEventArgs(machine == null ? null : ToTbm(machine)));
        SelectedMachineChanged?.Invoke(this, EventArgs.Empty);
    }

    private async Task PersistAsync(int? projectApiId, int? machineApiId)
    {
        // Reads the whole stored state and writes it back with both ids replaced. A null machine
        // id clears the stored machine.
        var state = await _userStateStore.GetAsync();
        state.UserPreferences.SelectedProjectApiId = projectApiId;
        state.UserPreferences.SelectedMachineApiId = machineApiId;
        await _userStateStore.SaveAsync(state);
    }
}
