/*
 * Runs the admin pages as a set of selections and lists that feed one another. Setting a Selected*
 * property runs its generated On…Changed hook, which starts a load through LoadSelection; that
 * load fills the form and then the lists that depend on that selection. A command sends its
 * request, then calls ReloadAsync, which reads the lists again and reselects the same ids, so the
 * same hooks refresh every form. Loads that can outlive their selection compare it before writing.
 * Every step runs through RunAsync, so no failure escapes a command or a setter.
 */
using System.Collections.ObjectModel;
using System.Net;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Admin;
using SellaTra.Presentation.Models.Api;

namespace SellaTra.Presentation.ViewModels.Admin;

/// <summary>
/// The admin dashboard: the navigation target that MainViewModel lets through without sign-in.
/// It works through <see cref="IAdminApiService"/>: projects with their users and active
/// features, the machines (of the selected project, or all) with their cockpit configuration,
/// users with their project assignments and, for the selected project, their feature denials,
/// an overview, and the API tools. Selecting a row loads it into the form beside the list; Save
/// creates it when nothing is selected ("New" clears the selection) and updates it otherwise.
/// A refusal of the backend is shown in <see cref="AuthorizationError"/> and empties the page, other
/// failures are shown in <see cref="StatusMessage"/>. A sign-in loads the page again.
/// </summary>
public partial class AdminDashboardViewModel : DataAwareViewModelBase
{
    private readonly IAdminApiService _adminApiService;
    private readonly ILogger<AdminDashboardViewModel> _logger;
    /// <summary>
    /// Only used to make the logger for each MachineConfigViewModel created by
    /// ConfigureMachineAsync.
    /// </summary>
    private readonly ILoggerFactory _loggerFactory;

    [ObservableProperty]
    private string? _statusMessage;

    [ObservableProperty]
    private string? _authorizationError;

    // Projects
    [ObservableProperty]
    private BackendProjectDto? _selectedProject;

    [ObservableProperty]
    private string _projectCode = string.Empty;

    [ObservableProperty]
    private string _projectName = string.Empty;

    [ObservableProperty]
    private string? _projectDescription;

    [ObservableProperty]
    private bool _projectIsActive = true;

    [ObservableProperty]
    private string? _selectedProjectFeature;

    [ObservableProperty]
    private FeatureDefinition? _featureToActivate;

    // Machines
    [ObservableProperty]
    private MachineConfigDto? _selectedMachine;

    [ObservableProperty]
    private string _machineCode = string.Empty;

    [ObservableProperty]
    private int _machineType = 1;

    [ObservableProperty]
    private BackendProjectDto? _machineProject;

    [ObservableProperty]
    private string? _machineDescription;

    [ObservableProperty]
    private string? _machineDisplayName;

    [ObservableProperty]
    private bool _machineIsActive = true;

    [ObservableProperty]
    private int _machineRingTotal;

    [ObservableProperty]
    private double _machineRingLength;

    [ObservableProperty]
    private double _machineTunnelLength;

    /// <summary>The cockpit configuration opened for the selected machine, or null.</summary>
    [ObservableProperty]
    private MachineConfigViewModel? _machineConfig;

    // Users
    [ObservableProperty]
    private UserDto? _selectedUser;

    [ObservableProperty]
    private string _userEmail = string.Empty;

    [ObservableProperty]
    private string _userDisplayName = string.Empty;

    [ObservableProperty]
    private string? _userCompanyName;

    [ObservableProperty]
    private bool _userIsActive = true;

    // Assignments of the selected user
    [ObservableProperty]
    private AssignmentDto? _selectedAssignment;

    [ObservableProperty]
    private BackendProjectDto? _assignmentProject;

    [ObservableProperty]
    private string _assignmentRole = "User";

    // Feature denials of the selected user in the selected project
    [ObservableProperty]
    private string? _selectedDeniedFeature;

    [ObservableProperty]
    private FeatureDefinition? _featureToDeny;

    // Overview
    [ObservableProperty]
    private ProjectDetailDto? _selectedOverviewProject;

    // API tools
    [ObservableProperty]
    private AdminApiToolDefinition? _selectedTool;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ToolOutput))]
    private AdminApiToolExecutionResult? _toolResult;

    public AdminDashboardViewModel(IAdminApiService adminApiService, ILogger<AdminDashboardViewModel> logger, ILoggerFactory loggerFactory,
        AuthenticationStateManager authStateManager, INavigationMessenger navigationMessenger)
        : base(logger, authStateManager, navigationMessenger)
    {
        _adminApiService = adminApiService;
        _logger = logger;
        _loggerFactory = loggerFactory;
        // Dispose removes this handler again. Without that, the service's event would keep a
        // reference to this instance.
        _adminApiService.AuthorizationFailed += OnAuthorizationFailed;
    }

    public ObservableCollection<BackendProjectDto> Projects { get; } = new();
    public ObservableCollection<UserDto> ProjectUsers { get; } = new();
    public ObservableCollection<string> ProjectFeatures { get; } = new();
    public ObservableCollection<FeatureDefinition> FeatureCatalog { get; } = new();
    public ObservableCollection<MachineConfigDto> Machines { get; } = new();
    public ObservableCollection<UserDto> Users { get; } = new();
    public ObservableCollection<AssignmentDto> Assignments { get; } = new();
    public ObservableCollection<string> DeniedFeatures { get; } = new();
    public ObservableCollection<ProjectDetailDto> OverviewProjects { get; } = new();
    public ObservableCollection<MachineDetailDto> OverviewMachines { get; } = new();
    public ObservableCollection<ProjectFeatureDto> OverviewProjectFeatures { get; } = new();
    public ObservableCollection<AdminApiToolDefinition> Tools { get; } = new();
    public ObservableCollection<AdminApiToolArgument> ToolArguments { get; } = new();

    /// <summary>
    /// Completes when the loads started by selecting rows have finished (their forms and the lists
    /// that depend on them are filled).
    /// </summary>
    public Task SelectionLoad { get; private set; } = Task.CompletedTask;

    /// <summary>The last tool run's output, or its error.</summary>
    public string? ToolOutput => ToolResult is null ? null
        : ToolResult.Success ? ToolResult.Output
        : $"Failed: {ToolResult.ErrorMessage}";

    /// <summary>
    /// Loads every list; runs each time the page is shown.
    /// </summary>
    public Task LoadAsync() => RunAsync(async () =>
    {
        // The old refusal text is cleared first, so a load that now succeeds no longer shows it. A
        // new refusal sets it again through OnAuthorizationFailed.
        AuthorizationError = null;
        await ReloadAsync();
        Replace(FeatureCatalog, await _adminApiService.GetFeatureCatalogAsync());
        // The tool name is kept before Tools is refilled, so the same tool can be selected again
        // by name. Otherwise the first tool is selected, or null when the list is empty.
        var toolName = SelectedTool?.Name;
        Replace(Tools, await _adminApiService.GetApiToolsAsync());
        // When this changes SelectedTool, OnSelectedToolChanged rebuilds ToolArguments and clears
        // ToolResult.
        SelectedTool = Tools.FirstOrDefault(t => t.Name == toolName) ?? Tools.FirstOrDefault();
    });

    /// <summary>
    /// The base class's data-load hook runs the same full load as showing the page.
    /// </summary>
    protected override Task LoadDataCoreAsync() => LoadAsync();

    private void OnAuthorizationFailed(string message) => AuthorizationError = message;

    // ---- Projects ----

    partial void OnSelectedProjectChanged(BackendProjectDto? value) => LoadSelection(async () =>
    {
        // No project selected means a blank form for a new project, with IsActive back to its
        // default true.
        if (value == null)
        {
            (ProjectCode, ProjectName, ProjectDescription, ProjectIsActive) = (string.Empty, string.Empty, null, true);
            ProjectUsers.Clear();
            ProjectFeatures.Clear();
        }
        else
        {
            var project = await _adminApiService.GetProjectAsync(value.Id);
            (ProjectCode, ProjectName, ProjectDescription, ProjectIsActive) = (project.ProjectCode, project.Name, project.Description, project.IsActive);
            Replace(ProjectUsers, await _adminApiService.GetUsersByProjectAsync(value.Id));
            Replace(ProjectFeatures, await _adminApiService.GetProjectFeaturesAsync(value.Id));
        }

        // The machine list follows the project: it shows all machines when none is selected.
        // Denials need both a user and a project.
        await ReloadMachinesAsync();
        await ReloadDenialsAsync();
    });

    /// <summary>
    /// Clearing the selection empties the form through OnSelectedProjectChanged, so the next Save
    /// creates. If nothing is selected already, the hook does not run and the form is left as it
    /// is.
    /// </summary>
    [RelayCommand]
    private void NewProject() => SelectedProject = null;

    [RelayCommand]
    private Task SaveProjectAsync() => RunAsync(async () =>
    {
        // The create request carries no active flag, so ProjectIsActive is only sent on update.
        var saved = SelectedProject is { } selected
            ? await _adminApiService.UpdateProjectAsync(selected.Id, new UpdateProjectRequest(ProjectCode, ProjectName, ProjectDescription, ProjectIsActive))
            : await _adminApiService.CreateProjectAsync(new CreateProjectRequest(ProjectCode, ProjectName, ProjectDescription));
        await ReloadAsync();
        // ReloadAsync reselects the old id, which stays null after a create. Selecting the saved
        // id here shows the new project and loads its form from the backend.
        SelectedProject = Projects.FirstOrDefault(p => p.Id == saved.Id);
        StatusMessage = $"Project {saved.ProjectCode} saved";
    });

    [RelayCommand]
    private Task DeleteProjectAsync() => RunAsync(async () =>
    {
        if (SelectedProject is not { } selected) return;
        var deleted = await _adminApiService.DeleteProjectAsync(selected.Id);
        // The selection is cleared before ReloadAsync so that the deleted id is not looked for
        // again. The message uses the captured row because SelectedProject is now null. This also
        // happens when the backend reports that nothing was deleted.
        SelectedProject = null;
        await ReloadAsync();
        StatusMessage = deleted ? $"Project {selected.ProjectCode} deleted" : $"Project {selected.ProjectCode} could not be deleted";
    });

    [RelayCommand]
    private Task ActivateFeatureAsync() => ChangeProjectFeatureAsync(FeatureToActivate?.Code, activate: true);

    [RelayCommand]
    private Task DeactivateFeatureAsync() => ChangeProjectFeatureAsync(SelectedProjectFeature, activate: false);

    private Task ChangeProjectFeatureAsync(string? code, bool activate) => RunAsync(async () =>
    {
        // Without a project, or with no feature chosen, the command does nothing and leaves
        // StatusMessage as it is.
        if (SelectedProject is not { } project || code == null) return;
        var done = activate
            ? await _adminApiService.ActivateFeatureAsync(project.Id, code)
            : await _adminApiService.DeactivateFeatureAsync(project.Id, code);
        Replace(ProjectFeatures, await _adminApiService.GetProjectFeaturesAsync(project.Id));
        // The overview lists project features as well, so it is read again after a change.
        await ReloadOverviewAsync();
        StatusMessage = done
            ? $"{code} {(activate ? "activated" : "deactivated")} for {project.ProjectCode}"
            : $"{code} could not be {(activate ? "activated" : "deactivated")} for {project.ProjectCode}";
    });

    // ---- Machines ----

    partial void OnSelectedMachineChanged(MachineConfigDto? value) => LoadSelection(async () =>
    {
        // The cockpit panel is closed on every machine change, so it never shows another machine's
        // configuration.
        MachineConfig = null;
        if (value == null)
        {
            (MachineCode, MachineType, MachineDescription, MachineDisplayName, MachineIsActive) = (string.Empty, 1, null, null, true);
            (MachineRingTotal, MachineRingLength, MachineTunnelLength) = (0, 0, 0);
            // A new machine starts in the selected project. With no project selected, Save asks
            // for one.
            MachineProject = SelectedProject;
            return;
        }

        var machine = await _adminApiService.GetMachineAsync(value.Id);
        (MachineCode, MachineType, MachineDescription, MachineDisplayName, MachineIsActive) =
            (machine.MachineCode, machine.Type, machine.Description, machine.DisplayName, machine.IsActive);
        (MachineRingTotal, MachineRingLength, MachineTunnelLength) = (machine.RingTotal, machine.RingLength, machine.TunnelLength);
        // Null when the machine's project is not in Projects. Save then refuses until a project is
        // chosen.
        MachineProject = Projects.FirstOrDefault(p => p.Id == machine.ProjectId);
    });

    [RelayCommand]
    private void NewMachine()
    {
        SelectedMachine = null;
        // This is set here as well because the hook only runs when SelectedMachine actually
        // changes. If it was null already, MachineProject would otherwise keep its old value.
        MachineProject = SelectedProject;
    }

    [RelayCommand]
    private Task SaveMachineAsync() => RunAsync(async () =>
    {
        if (MachineProject is not { } project)
        {
            StatusMessage = "Choose the machine's project";
            return;
        }

        // As with projects, the active flag is only sent on update.
        var saved = SelectedMachine is { } selected
            ? await _adminApiService.UpdateMachineAsync(selected.Id, new UpdateMachineRequest(MachineCode, MachineType, project.Id,
                MachineDescription, MachineDisplayName, MachineIsActive, MachineRingTotal, MachineRingLength, MachineTunnelLength))
            : await _adminApiService.CreateMachineAsync(new CreateMachineRequest(MachineCode, MachineType, project.Id,
                MachineDescription, MachineDisplayName, MachineRingTotal, MachineRingLength, MachineTunnelLength));
        await ReloadAsync();
        // Selecting the saved id loads the stored values into the form, for example a machine that
        // was just created.
        SelectedMachine = Machines.FirstOrDefault(m => m.Id == saved.Id);
        StatusMessage = $"Machine {saved.MachineCode} saved";
    });

    [RelayCommand]
    private Task DeleteMachineAsync() => RunAsync(async () =>
    {
        if (SelectedMachine is not { } selected) return;
        var deleted = await _adminApiService.DeleteMachineAsync(selected.Id);
        // Cleared before the reload for the same reason as in DeleteProjectAsync.
        SelectedMachine = null;
        await ReloadAsync();
        StatusMessage = deleted ? $"Machine {selected.MachineCode} deleted" : $"Machine {selected.MachineCode} could not be deleted";
    });

    /// <summary>Opens the cockpit tabs and info pages of the selected machine.</summary>
    [RelayCommand]
    private async Task ConfigureMachineAsync()
    {
        if (SelectedMachine is not { } machine) return;
        // Built from the list row's own project id, not from SelectedProject, so it matches the
        // machine when all machines are shown.
        MachineConfig = new MachineConfigViewModel(_adminApiService, _loggerFactory.CreateLogger<MachineConfigViewModel>(),
            machine.ProjectId, machine.Id, machine.MachineCode);
        // No RunAsync is needed here: the child's LoadAsync catches its own failures and shows
        // them in its StatusMessage.
        await MachineConfig.LoadAsync();
    }

    // ---- Users and their assignments and denials ----

    partial void OnSelectedUserChanged(UserDto? value) => LoadSelection(async () =>
    {
        // No user selected means a blank form for a new user and no assignments.
        if (value == null)
        {
            (UserEmail, UserDisplayName, UserCompanyName, UserIsActive) = (string.Empty, string.Empty, null, true);
            Assignments.Clear();
        }
        else
        {
            var user = await _adminApiService.GetUserAsync(value.Id);
            (UserEmail, UserDisplayName, UserCompanyName, UserIsActive) = (user.Email, user.DisplayName, user.CompanyName, user.IsActive);
            Replace(Assignments, await _adminApiService.GetAssignmentsByUserAsync(value.Id));
        }

        // Denials depend on the user as well as the project, so they are read again on either
        // change.
        await ReloadDenialsAsync();
    });

    [RelayCommand]
    private void NewUser() => SelectedUser = null;

    [RelayCommand]
    private Task SaveUserAsync() => RunAsync(async () =>
    {
        var saved = SelectedUser is { } selected
            ? await _adminApiService.UpdateUserAsync(selected.Id, new UpdateUserRequest(UserEmail, UserDisplayName, UserCompanyName, UserIsActive))
            : await _adminApiService.CreateUserAsync(new CreateUserRequest(UserEmail, UserDisplayName, UserCompanyName));
        await ReloadAsync();
        SelectedUser = Users.FirstOrDefault(u => u.Id == saved.Id);
        StatusMessage = $"User {saved.Email} saved";
    });

    [RelayCommand]
    private Task DeleteUserAsync() => RunAsync(async () =>
    {
        if (SelectedUser is not { } selected) return;
        var deleted = await _adminApiService.DeleteUserAsync(selected.Id);
        SelectedUser = null;
        await ReloadAsync();
        StatusMessage = deleted ? $"User {selected.Email} deleted" : $"User {selected.Email} could not be deleted";
    });

    partial void OnSelectedAssignmentChanged(AssignmentDto? value)
    {
        // A cleared selection keeps the project and role in the form, so they can be reused for a
        // new assignment.
        if (value == null) return;
        AssignmentProject = Projects.FirstOrDefault(p => p.Id == value.ProjectId);
        AssignmentRole = value.Role;
    }

    [RelayCommand]
    private Task CreateAssignmentAsync() => RunAsync(async () =>
    {
        // Both a user and a project from the assignment form are required; otherwise nothing
        // happens.
        if (SelectedUser is not { } user || AssignmentProject is not { } project) return;
        await _adminApiService.CreateAssignmentAsync(new CreateAssignmentRequest(user.Id, project.Id, AssignmentRole));
        await ReloadAssignmentsAsync(user, project.Id);
        StatusMessage = $"{user.Email} assigned to {project.ProjectCode}";
    });

    [RelayCommand]
    private Task UpdateAssignmentAsync() => RunAsync(async () =>
    {
        if (SelectedUser is not { } user || SelectedAssignment is not { } assignment) return;
        // Only the role changes: the request repeats the assignment's own user and project.
        await _adminApiService.UpdateAssignmentAsync(user.Id, assignment.ProjectId, new CreateAssignmentRequest(user.Id, assignment.ProjectId, AssignmentRole));
        await ReloadAssignmentsAsync(user, assignment.ProjectId);
        StatusMessage = $"Role of {user.Email} set to {AssignmentRole}";
    });

    [RelayCommand]
    private Task DeleteAssignmentAsync() => RunAsync(async () =>
    {
        if (SelectedUser is not { } user || SelectedAssignment is not { } assignment) return;
        var deleted = await _adminApiService.DeleteAssignmentAsync(user.Id, assignment.ProjectId);
        // The deleted assignment is gone, so nothing is reselected. A null projectId never equals
        // an int ProjectId.
        await ReloadAssignmentsAsync(user, null);
        StatusMessage = deleted ? $"Assignment of {user.Email} removed" : $"Assignment of {user.Email} could not be removed";
    });

    [RelayCommand]
    private Task DenyFeatureAsync() => RunAsync(async () =>
    {
        // The denial uses SelectedProject from the projects list, not the project in the
        // assignment form.
        if (SelectedUser is not { } user || SelectedProject is not { } project || FeatureToDeny is not { } feature) return;
        var denied = await _adminApiService.DenyFeatureAsync(new DenyFeatureRequest(user.Id, project.Id, feature.Code));
        await ReloadDenialsAsync();
        StatusMessage = denied ? $"{feature.Code} denied to {user.Email}" : $"{feature.Code} could not be denied to {user.Email}";
    });

    [RelayCommand]
    private Task RemoveDenialAsync() => RunAsync(async () =>
    {
        if (SelectedUser is not { } user || SelectedProject is not { } project || SelectedDeniedFeature is not { } code) return;
        var removed = await _adminApiService.RemoveFeatureDenialAsync(user.Id, project.Id, code);
        await ReloadDenialsAsync();
        StatusMessage = removed ? $"{code} given back to {user.Email}" : $"The denial of {code} could not be removed";
    });

    // ---- Overview ----

    partial void OnSelectedOverviewProjectChanged(ProjectDetailDto? value) => LoadSelection(ReloadOverviewDetailsAsync);

    // ---- API tools ----

    partial void OnSelectedToolChanged(AdminApiToolDefinition? value)
    {
        ToolArguments.Clear();
        // A null tool gives no arguments.
        foreach (var parameter in value?.Parameters ?? [])
            ToolArguments.Add(new AdminApiToolArgument(parameter));
        // An old result would belong to another tool, so it is cleared.
        ToolResult = null;
    }

    /// <summary>Runs the selected tool; a tool may change what the lists show, so they are read again.</summary>
    [RelayCommand]
    private Task ExecuteToolAsync() => RunAsync(async () =>
    {
        if (SelectedTool is not { } tool) return;
        // ToDictionary throws when two arguments share a name. RunAsync then shows that error
        // instead of running the tool.
        ToolResult = await _adminApiService.ExecuteToolAsync(new AdminApiToolExecutionRequest(
            tool.Name, ToolArguments.ToDictionary(a => a.Name, a => a.Value)));
        await ReloadAsync();
        // ReloadAsync only reloads denials when reselecting changes a selection, so they are read
        // here directly.
        await ReloadDenialsAsync();
    });

    // ---- Loading ----

    /// <summary>
    /// Reads projects, users, machines and the overview again and selects the same rows by id,
    /// which reloads their forms.
    /// </summary>
    private async Task ReloadAsync()
    {
        // The ids are captured before Replace empties the lists that the selected rows came from.
        var (projectId, userId) = (SelectedProject?.Id, SelectedUser?.Id);
        Replace(Projects, await _adminApiService.GetProjectsAsync());
        Replace(Users, await _adminApiService.GetUsersAsync());
        // Reselecting runs the project and user hooks, which reload their forms and dependent
        // lists. An id that is no longer listed gives null and a blank form.
        SelectedProject = Projects.FirstOrDefault(p => p.Id == projectId);
        SelectedUser = Users.FirstOrDefault(u => u.Id == userId);
        // The machines are read here even when the project selection did not change and so started
        // no load of its own.
        await ReloadMachinesAsync();
        await ReloadOverviewAsync();
    }

    /// <summary>
    /// The machines of the selected project, or all machines without one. A load whose project
    /// is no longer selected when it returns is dropped (the newer selection loads its own); the
    /// other loads below do the same.
    /// </summary>
    private async Task ReloadMachinesAsync()
    {
        var (project, machineId) = (SelectedProject, SelectedMachine?.Id);
        var machines = project is null
            ? await _adminApiService.GetMachinesAsync()
            : await _adminApiService.GetMachinesByProjectAsync(project.Id);
        // For example, project A is selected and its machines are still loading when B is
        // selected. A's result is dropped here, and B's load fills the list.
        if (!Equals(project, SelectedProject)) return;
        Replace(Machines, machines);
        // A machine that is no longer listed gives null, which resets the machine form to a new
        // machine in the selected project.
        SelectedMachine = Machines.FirstOrDefault(m => m.Id == machineId);
    }

    private async Task ReloadAssignmentsAsync(UserDto user, int? projectId)
    {
        Replace(Assignments, await _adminApiService.GetAssignmentsByUserAsync(user.Id));
        // Selects the assignment for projectId. With null, none is selected.
        SelectedAssignment = Assignments.FirstOrDefault(a => a.ProjectId == projectId);
        await ReloadOverviewAsync();
    }

    private async Task ReloadDenialsAsync()
    {
        var (user, project) = (SelectedUser, SelectedProject);
        // Without both a user and a project there are no denials to show.
        if (user == null || project == null)
        {
            DeniedFeatures.Clear();
            return;
        }

        var denied = await _adminApiService.GetUserDeniedFeaturesAsync(user.Id, project.Id);
        // Written only if neither selection changed during the request.
        if (Equals(user, SelectedUser) && Equals(project, SelectedProject)) Replace(DeniedFeatures, denied);
    }

    private async Task ReloadOverviewAsync()
    {
        var projectId = SelectedOverviewProject?.Id;
        Replace(OverviewProjects, await _adminApiService.GetDashboardProjectsAsync());
        // Reselects by id. If this changes the selection, its hook also reads the details; the
        // direct call below reads them in every case.
        SelectedOverviewProject = OverviewProjects.FirstOrDefault(p => p.Id == projectId);
        await ReloadOverviewDetailsAsync();
    }

    /// <summary>The machines and features of the selected overview project, or all machines without one.</summary>
    private async Task ReloadOverviewDetailsAsync()
    {
        var project = SelectedOverviewProject;
        var machines = project is null
            ? await _adminApiService.GetDashboardMachinesAsync()
            : await _adminApiService.GetDashboardMachinesForProjectAsync(project.Id);
        // An empty list without a project: features belong to one project.
        var features = project is null ? [] : await _adminApiService.GetDashboardProjectFeaturesAsync(project.Id);
        if (!Equals(project, SelectedOverviewProject)) return;
        Replace(OverviewMachines, machines);
        Replace(OverviewProjectFeatures, features);
    }

    /// <summary>Starts a load for a new selection; the property setter that calls it cannot wait.</summary>
    private void LoadSelection(Func<Task> load)
    {
        var task = RunAsync(load);
        // Chains loads that overlap. For example, a project load is running when a user is
        // selected: SelectionLoad then completes only when both have finished. A completed
        // SelectionLoad is simply replaced.
        SelectionLoad = SelectionLoad.IsCompleted ? task : Task.WhenAll(SelectionLoad, task);
    }

    private static void Replace<T>(ObservableCollection<T> target, IEnumerable<T> items)
    {
        // Clear and Add raise the collection's change events, so bound views refresh.
        target.Clear();
        foreach (var item in items) target.Add(item);
    }

    /// <summary>
    /// Runs one step of the page; a failure is shown in StatusMessage, except a refusal (401/403),
    /// which AuthorizationFailed has shown already: it clears the selections (and so their forms) and the lists.
    /// </summary>
    private async Task RunAsync(Func<Task> action)
    {
        try
        {
            await action();
        }
        catch (HttpRequestException ex) when (ex.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
        {
            // A refusal is logged as a warning, not an error, and StatusMessage is left unchanged.
            _logger.LogWarning("Admin dashboard refused: {Message}", ex.Message);
            (SelectedProject, SelectedMachine, SelectedUser, SelectedOverviewProject, SelectedTool) = (null, null, null, null, null);
            // The selections were cleared first, and their hooks emptied the dependent lists
            // (project users and features, assignments, denials, tool arguments) wherever a
            // selection changed. These lists are the remaining ones.
            foreach (var list in new System.Collections.IList[] { Projects, FeatureCatalog, Machines, Users, OverviewProjects, OverviewMachines, OverviewProjectFeatures, Tools })
                list.Clear();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Admin dashboard action failed");
            // The exception's own message is shown as the status.
            StatusMessage = ex.Message;
        }
    }

    public override void Dispose()
    {
        _adminApiService.AuthorizationFailed -= OnAuthorizationFailed;
        base.Dispose();
    }
}
