/*
 * Backs the start page. The base class's load hook and its refresh-message hook both run
 * RefreshAsync. It mirrors the user and the context's machines, re-evaluates the five feature
 * gates and, when data may be loaded and a machine is selected, reads the chainage, ring and
 * status figures from IStartPageService. A machine picked in the list reaches
 * IProjectMachineContext through MachineSelectionChanged, and the context's SelectedMachineChanged
 * event runs RefreshAsync; _isSyncingMachine keeps that mirroring from being sent back as a new
 * choice. Signing out clears the machine data and closes every tile, and a language change
 * re-reads the captions.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Messages;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models;
using SellaTra.Presentation.Models.Auth;
using SellaTra.Presentation.Models.Localization;
using SellaTra.Presentation.Models.Maintenance;
using SellaTra.Presentation.ViewModels.Cockpit;
using SellaTra.Presentation.ViewModels.Dashboard;
using SellaTra.Presentation.ViewModels.Diagnosis;
using SellaTra.Presentation.ViewModels.Maintenance;
using SellaTra.Presentation.ViewModels.Support;

namespace SellaTra.Presentation.ViewModels.Shared;

/// <summary>
/// The start page: five tiles that open the main pages (each gated by sign-in and its feature),
/// the signed-in user, the machine choice (written to <see cref="IProjectMachineContext"/>), the
/// project, the machine's status and the tunnel progress. It is ready once sign-in and connection
/// allow loading data.
/// </summary>
public partial class StartPageViewModel : DataAwareViewModelBase
{
    private readonly ILogger<StartPageViewModel> _logger;
    private readonly AuthenticationStateManager _authStateManager;
    private readonly INavigationMessenger _navigationMessenger;
    private readonly ILanguageService _languageService;
    private readonly IProjectMachineContext _projectMachineContext;
    private readonly ICurrentUserService _currentUserService;
    private readonly IStartPageService _startPageService;
    private readonly IFeatureAvailabilityService _featureAvailabilityService;
    /// <summary>
    /// True while SyncMachines or ClearMachineData rewrites the list and selection, so
    /// MachineSelectionChanged ignores those changes.
    /// </summary>
    private bool _isSyncingMachine;

    public StartPageViewModel(
        ILogger<StartPageViewModel> logger,
        AuthenticationStateManager authStateManager,
        INavigationMessenger navigationMessenger,
        ILanguageService languageService,
        IProjectMachineContext projectMachineContext,
        ICurrentUserService currentUserService,
        IStartPageService startPageService,
        IFeatureAvailabilityService featureAvailabilityService)
        : base(logger, authStateManager, navigationMessenger)
    {
        _logger = logger;
        _authStateManager = authStateManager;
        _navigationMessenger = navigationMessenger;
        _languageService = languageService;
        _projectMachineContext = projectMachineContext;
        _currentUserService = currentUserService;
        _startPageService = startPageService;
        _featureAvailabilityService = featureAvailabilityService;

        // All three subscriptions are removed in Dispose.
        _authStateManager.StateChanged += OnAuthStateChanged;
        _projectMachineContext.SelectedMachineChanged += OnSelectedMachineChanged;
        _languageService.LanguageChanged += OnLanguageChanged;

        // Captions are read now and again in LoadTextsAsync.
        UpdateTexts();
        // Readiness is taken from the sign-in state now; the figures wait for RefreshAsync.
        IsReady = _authStateManager.CanLoadData;
        // Not awaited; LoadTextsAsync logs its own errors.
        _ = LoadTextsAsync();
    }

    /// <summary>
    /// The texts are read again once the language data is loaded (they are empty before).
    /// </summary>
    private async Task LoadTextsAsync()
    {
        try
        {
            await _languageService.InitializeAsync();
            UpdateTexts();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Loading the start page texts failed");
        }
    }

    /// <summary>
    /// Rebuilt by SyncMachines only when its content differs from the context's machines.
    /// </summary>
    public ObservableCollection<TBM> Machines { get; } = [];

    [ObservableProperty] private bool _isReady;
    [ObservableProperty] private CurrentBackendUser? _currentUser;
    [ObservableProperty] private TBM? _selectedMachine;
    [ObservableProperty] private string? _machineImage;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsProjectSelected))]
    private string? _projectName;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasStatusMessage))]
    private string? _statusMessage;

    [ObservableProperty] private string? _statusText;
    [ObservableProperty] private double _progress;
    /// <summary>
    /// Starts at 1 so the bar never has a zero maximum before figures arrive.
    /// </summary>
    [ObservableProperty] private double _maxProgress = 1;
    [ObservableProperty] private string? _ringValue;
    [ObservableProperty] private string? _chainageValue;

    [ObservableProperty] private bool _isDashboardEnabled;
    [ObservableProperty] private bool _isCockpitEnabled;
    [ObservableProperty] private bool _isFailureEnabled;
    [ObservableProperty] private bool _isMaintenanceEnabled;
    [ObservableProperty] private bool _isAssistanceEnabled;

    [ObservableProperty] private string? _dashboardText;
    [ObservableProperty] private string? _cockpitText;
    [ObservableProperty] private string? _failureText;
    [ObservableProperty] private string? _maintenanceText;
    [ObservableProperty] private string? _assistanceText;
    [ObservableProperty] private string? _welcomeTitle;
    [ObservableProperty] private string? _machineTitle;
    [ObservableProperty] private string? _projectTitle;
    [ObservableProperty] private string? _statusTitle;
    [ObservableProperty] private string? _ringLabel;
    [ObservableProperty] private string? _chainageLabel;

    public bool IsProjectSelected => !string.IsNullOrEmpty(ProjectName);
    public bool HasStatusMessage => !string.IsNullOrEmpty(StatusMessage);

    [RelayCommand]
    private void OpenDashboard() => Navigate(typeof(DashboardViewModel));

    [RelayCommand]
    private void OpenCockpit() => Navigate(typeof(CockpitViewModel));

    [RelayCommand]
    private void OpenFailure() => Navigate(typeof(DiagnosisViewModel));

    [RelayCommand]
    private void OpenMaintenance() => Navigate(typeof(MaintenanceChecklistViewModel));

    [RelayCommand]
    private void OpenAssistance() => Navigate(typeof(SupportPageViewModel));

    /// <summary>
    /// Every tile opens its page by sending a navigation message with that page's view-model type.
    /// </summary>
    private void Navigate(Type viewModelType) => _navigationMessenger.Send(new NavigationMessage(viewModelType));

    /// <summary>
    /// Runs on every selection change of the machine list; only a choice that differs from the
    /// context's machine is passed on.
    /// </summary>
    [RelayCommand]
    private async Task MachineSelectionChanged()
    {
        // Example: the list's machine has Id "12" and the context already holds 12, so nothing is
        // sent. An Id that is not an integer is ignored too, as are changes made while syncing.
        if (_isSyncingMachine || SelectedMachine is null || !int.TryParse(SelectedMachine.Id, out var machineApiId) ||
            machineApiId == _projectMachineContext.SelectedMachineApiId)
            return;

        try
        {
            // Any SelectedMachineChanged the context raises runs RefreshAsync, which mirrors the
            // new selection.
            await _projectMachineContext.SetSelectedMachineAsync(machineApiId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Selecting machine {MachineId} failed", machineApiId);
        }
    }

    protected override Task LoadDataCoreAsync() => RefreshAsync();

    protected override Task OnRefreshDataMessageCoreAsync(RefreshDataMessage message) => RefreshAsync();

    /// <summary>
    /// Reads user, machines, feature gates and the machine's figures again.
    /// </summary>
    public async Task RefreshAsync()
    {
        // Readiness and user are read again on each refresh, since the sign-in state may have
        // changed.
        IsReady = _authStateManager.CanLoadData;
        CurrentUser = _currentUserService.CurrentUser;
        // The list is synced and the gates are set even when no figures are loaded below.
        SyncMachines();
        await UpdateFeatureGatesAsync();
        // When not ready or no machine is selected, the figures keep whatever they showed before.
        if (!IsReady || _projectMachineContext.SelectedMachine is null)
            return;

        try
        {
            var data = await _startPageService.GetStartPageDataAsync();
            Progress = data.ActualChainage;
            // A total of zero or less would give the bar no range, so 1 is used instead. Example:
            // 250 of a total of 1000 fills a quarter of the bar; a total of 0 gives a maximum of
            // 1.
            MaxProgress = data.TotalChainage > 0 ? data.TotalChainage : 1;
            RingValue = $"{data.ActualRing} / {data.TotalRings}";
            // The total is formatted with the 0 format, so it shows whole metres, for example "250
            // m / 1000 m".
            ChainageValue = $"{data.ActualChainage} m / {data.TotalChainage:0} m";
            StatusText = await _startPageService.GetCurrentModeAsync();
            StatusMessage = await _startPageService.GetConnectionStatusTextAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Loading the start page data failed");
            // The error's message replaces the status message, so the failure is visible on the
            // page.
            StatusMessage = ex.Message;
        }
    }

    private void SyncMachines()
    {
        _isSyncingMachine = true;
        try
        {
            // A list that already holds the context's machines stays: clearing it while the drop-down
            // commits the user's choice (the machine change can arrive inside that commit) breaks the drop-down.
            var machines = _projectMachineContext.AvailableMachines.Select(ProjectMachineContext.ToTbm).ToList();
            // The lists are compared item by item on id, name and description, in order; any
            // difference rebuilds the list.
            if (!Machines.Select(m => (m.Id, m.Name, m.Description)).SequenceEqual(machines.Select(m => (m.Id, m.Name, m.Description))))
            {
                Machines.Clear();
                foreach (var machine in machines)
                    Machines.Add(machine);
            }

            // TBM ids are strings, so the context's numeric id is compared as text.
            var selectedId = _projectMachineContext.SelectedMachineApiId?.ToString();
            // Null when the context's machine is not in the list.
            SelectedMachine = Machines.FirstOrDefault(m => m.Id == selectedId);
            // The image is shown only while a machine is selected.
            MachineImage = SelectedMachine is null ? null : "/Presentation/Assets/tbm.png";
            ProjectName = _projectMachineContext.SelectedProject?.Name;
        }
        finally
        {
            _isSyncingMachine = false;
        }
    }

    /// <summary>
    /// Signed out: the machine list and the figures of the last session are no longer shown.
    /// </summary>
    private void ClearMachineData()
    {
        // Clearing the list and setting SelectedMachine to null must not count as the user picking
        // a machine.
        _isSyncingMachine = true;
        try
        {
            Machines.Clear();
            SelectedMachine = null;
            MachineImage = null;
            ProjectName = null;
            StatusText = null;
            StatusMessage = null;
        }
        finally
        {
            _isSyncingMachine = false;
        }
    }

    private async Task UpdateFeatureGatesAsync()
    {
        // The gates are read one after another. Each is false when data cannot be loaded or when
        // its lookup fails.
        IsDashboardEnabled = await IsAllowedAsync(ApplicationFeature.Dashboard);
        IsCockpitEnabled = await IsAllowedAsync(ApplicationFeature.Cockpit);
        IsFailureEnabled = await IsAllowedAsync(ApplicationFeature.Diagnosis);
        IsMaintenanceEnabled = await IsAllowedAsync(ApplicationFeature.Maintenance);
        IsAssistanceEnabled = await IsAllowedAsync(ApplicationFeature.RemoteService);
    }

    private async Task<bool> IsAllowedAsync(ApplicationFeature feature)
    {
        // When loading is not possible, no lookup is made and the tile stays closed.
        if (!_authStateManager.CanLoadData)
            return false;

        try
        {
            return (await _featureAvailabilityService.GetAvailabilityAsync(feature)).IsEnabled;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Reading the availability of {Feature} failed", feature);
            // A failing lookup closes the tile instead of ending the refresh.
            return false;
        }
    }

    private void UpdateTexts()
    {
        // Tile captions and the ring and chainage labels are read by numeric text id, the titles
        // by key with an English text.
        DashboardText = _languageService.GetAppText(83);
        CockpitText = _languageService.GetAppText(80);
        FailureText = _languageService.GetAppText(81);
        MaintenanceText = _languageService.GetAppText(MaintenanceTextIds.Maintenance);
        AssistanceText = _languageService.GetAppText(82);
        WelcomeTitle = _languageService.GetAppText("StartWelcome", "Welcome");
        MachineTitle = _languageService.GetAppText("StartMachine", "Machine");
        ProjectTitle = _languageService.GetAppText("StartProject", "Project");
        StatusTitle = _languageService.GetAppText("StartStatus", "Status");
        RingLabel = _languageService.GetAppText(34);
        ChainageLabel = _languageService.GetAppText(37);
    }

    /// <summary>
    /// An event handler, hence async void; the try/catch keeps a failing gate update from escaping
    /// it.
    /// </summary>
    private async void OnAuthStateChanged()
    {
        IsReady = _authStateManager.CanLoadData;
        if (IsReady)
            return; // the base class loads when loading becomes possible

        CurrentUser = null;
        ClearMachineData();
        try
        {
            // With loading no longer possible, IsAllowedAsync returns false for all five features
            // without any lookup, which closes every tile.
            await UpdateFeatureGatesAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Updating the start tiles failed");
        }
    }

    private async void OnSelectedMachineChanged(object? sender, EventArgs e)
    {
        try
        {
            // Re-reads everything for the new machine. Because this handler is async void, its
            // errors must be caught here.
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Refreshing the start page after a machine change failed");
        }
    }

    /// <summary>
    /// Captions follow each language change.
    /// </summary>
    private void OnLanguageChanged(object? sender, SupportedLanguage e) => UpdateTexts();

    public override void Dispose()
    {
        // Unsubscribed so the services no longer call into a disposed page.
        _authStateManager.StateChanged -= OnAuthStateChanged;
        _projectMachineContext.SelectedMachineChanged -= OnSelectedMachineChanged;
        _languageService.LanguageChanged -= OnLanguageChanged;
        base.Dispose();
    }
}
