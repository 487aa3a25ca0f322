/*
 * Runs the application shell. It holds the page currently shown, the sidebar menu and the pane and
 * popup flags the view binds to. Navigation arrives two ways: from sidebar selection changes, and
 * from NavigationMessage requests on the messenger. Both pass feature availability, the
 * authentication and connection gate and the current page's INavigationGuard before
 * CurrentViewModel changes. Only message-driven navigation records history for NavigateBack. After
 * each change UpdateSelectedListItem re-syncs the highlight under a flag, so its own writes don't
 * start navigation again. The constructor starts initialization and auto-login without awaiting
 * them and subscribes to events that Dispose detaches.
 */
using System.Collections.ObjectModel;
using Avalonia;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Messages;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models;
using SellaTra.Presentation.Models.Maintenance;
using SellaTra.Presentation.ViewModels.Admin;
using SellaTra.Presentation.ViewModels.Dashboard;
using SellaTra.Presentation.ViewModels.Maintenance;
using SellaTra.Presentation.ViewModels.Cockpit;
using SellaTra.Presentation.ViewModels.Diagnosis;
using SellaTra.Presentation.ViewModels.Shared;
using SellaTra.Presentation.ViewModels.Support;
using Material.Icons;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using SellaTra.Presentation.Models.Localization;

namespace SellaTra.Presentation.ViewModels;

public partial class MainViewModel : ViewModelBase, IDisposable
{
    private readonly ILogger<MainViewModel> _logger;
    private readonly IServiceProvider _serviceProvider;
    private readonly ILanguageService _languageService;
    private readonly ITagService _tagService;
    /// <summary>
    /// History of pages left through message-driven navigation. Only ReceiveNavigationRequestAsync
    /// pushes, NavigateBack pops, and a logout navigation or Dispose clears it. Sidebar navigation
    /// never touches it.
    /// </summary>
    private readonly Stack<ViewModelBase> _navigationStack = new();
    private readonly INavigationMessenger _navigationMessenger;
    private readonly IAuthService _authService;
    private readonly IConfigurationService _configurationService;
    private readonly IFeatureAvailabilityService _featureAvailabilityService;
    /// <summary>
    /// Last availability result per feature, filled by UpdateFeatureAvailabilityAsync. A feature
    /// with no entry counts as enabled in CanNavigateToViewModel, CanNavigateToListItem and
    /// UpdateNavigationItemsState.
    /// </summary>
    private readonly Dictionary<ApplicationFeature, FeatureAvailability> _featureAvailability = new();
    private readonly IInfoCenterService _infoCenterService;
    private readonly AuthenticationStateManager _authStateManager;
    /// <summary>
    /// Keeps a reference to the InitializeAsync run started in the constructor.
    /// </summary>
    private readonly Task _initializationTask;

    public StatusBarViewModel StatusBarViewModel { get; }
    public StartPageViewModel StartPageViewModel { get; }
    public SettingsPageViewModel SettingsViewModel { get; }
    public IApplicationReloadState ReloadState { get; }

    // Dynamic margin for the Status Bar based on its calculated height
    public Thickness SidebarMargin => new Thickness(5, 10, 5, StatusBarHeight);

    [ObservableProperty]
    private bool _isLoggedIn;

    /// <summary>
    /// Written from outside this class. The attribute also raises SidebarMargin, whose bottom inset
    /// equals this height, so a height of 10 gives (5, 10, 5, 10).
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SidebarMargin))] // Updates margin when height changes
    private double _statusBarHeight = 10;
    public InfoCenterViewModel InfoCenterViewModel { get; }
    /// <summary>
    /// Setting this runs OnCurrentViewModelChanged, which decides whether the navigation pane is
    /// shown.
    /// </summary>
    [ObservableProperty]
    private ViewModelBase _currentViewModel;
    /// <summary>
    /// Raises IsNavigationTextVisible and ChildNavigationMargin as well, so labels and child
    /// indentation follow the open state.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNavigationTextVisible))]
    [NotifyPropertyChangedFor(nameof(ChildNavigationMargin))]
    private bool _isPaneOpen;
    [ObservableProperty]
    private bool _isSettingsOpen;
    [ObservableProperty]
    private bool _isInfoPopupVisible;
    /// <summary>
    /// Starts true, but the constructor's assignment of StartPageViewModel flips it to false.
    /// OnIsNavigationPaneVisibleChanged then sets both pane lengths to 0 until a different page is
    /// shown.
    /// </summary>
    [ObservableProperty]
    private bool _isNavigationPaneVisible = true;
    [ObservableProperty]
    private double _compactPaneLength;
    [ObservableProperty]
    private double _openPaneLength;

    /// <summary>
    /// Two-way bound to the root rows. A user change starts navigation through
    /// OnSelectedListItemChanged. Writes made while _isUpdatingNavigationSelection is set are
    /// ignored.
    /// </summary>
    [ObservableProperty]
    private ListItemTemplate? _selectedListItem;

    /// <summary>
    /// Same contract as SelectedListItem, but for rows under an expanded parent.
    /// </summary>
    [ObservableProperty]
    private ListItemTemplate? _selectedChildListItem;

    /// <summary>
    /// Mirrors whether _navigationStack has entries. Kept in sync only by UpdateCanGoBack, which
    /// every push, pop and clear is followed by.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoBackProp))]
    private bool _canGoBack;

    public bool IsNavigationTextVisible => IsPaneOpen;

    /// <summary>
    /// Child rows are indented 38 when the pane is open and 10 when it is collapsed.
    /// </summary>
    public Thickness ChildNavigationMargin => IsPaneOpen
        ? new Thickness(38, 4, 0, 0)
        : new Thickness(10, 4, 0, 0);

    public ObservableCollection<ListItemTemplate> Items { get; }

    /// <summary>
    /// Reads the stack directly. It is re-raised whenever CanGoBack changes.
    /// </summary>
    public bool CanGoBackProp => _navigationStack.Count > 0;

    /// <summary>
    /// Root menu rows built by InitializeTexts and copied into Items. The collapse helpers iterate
    /// this list, which holds the same objects as Items after each copy.
    /// </summary>
    private List<ListItemTemplate> _templates = new();

    /// <summary>
    /// Pane widths applied only while the pane is visible. Otherwise both lengths are 0.
    /// </summary>
    private readonly double _compactWidth = 64;
    private readonly double _openPaneWidth = 300;
    /// <summary>
    /// Set only inside UpdateSelectedListItem, so its own selection writes don't trigger
    /// navigation.
    /// </summary>
    private bool _isUpdatingNavigationSelection;

    [RelayCommand]
    private void NavigateToSettings()
    {
    }

    [RelayCommand]
    private void TriggerPane()
    {
        IsPaneOpen = !IsPaneOpen;
    }

    public void ToggleSettingsPane()
    {
        IsSettingsOpen = !IsSettingsOpen;
        _logger.LogDebug("Settings pane toggled. IsOpen: {IsOpen}", IsSettingsOpen);
    }

    public void OpenSettingsPane()
    {
        IsSettingsOpen = true;
        _logger.LogDebug("Settings pane opened. IsOpen: {IsOpen}", IsSettingsOpen);
    }

    [RelayCommand]
    public void CloseSettingsPane()
    {
        IsSettingsOpen = false;
        _logger.LogDebug("Settings pane closed. IsOpen: {IsOpen}", IsSettingsOpen);
    }

    [RelayCommand]
    private void CloseInfoPopup()
    {
        IsInfoPopupVisible = false;
    }

    /// <summary>
    /// Call after any change to _navigationStack. The debug log is written only when the value
    /// actually flips.
    /// </summary>
    private void UpdateCanGoBack()
    {
        var oldValue = CanGoBack;
        CanGoBack = _navigationStack.Count > 0;
        if (oldValue != CanGoBack)
        {
            OnPropertyChanged(nameof(CanGoBack));
            _logger.LogDebug("CanGoBack updated to: {CanGoBack}", CanGoBack);
        }
    }
    
    partial void OnIsLoggedInChanged(bool value)
    {
    }
    
    /// <summary>
    /// Compares exact types, so only a StartPageViewModel hides the pane. A null page compares
    /// unequal and keeps the pane visible.
    /// </summary>
    partial void OnCurrentViewModelChanged(ViewModelBase? oldValue, ViewModelBase newValue)
    {
        // Hide navigation pane when on StartPage
        IsNavigationPaneVisible = newValue?.GetType() != typeof(Shared.StartPageViewModel);
    }
    
    /// <summary>
    /// Visible gives 64 compact and 300 open. Hidden gives 0 for both, which removes the pane
    /// entirely.
    /// </summary>
    partial void OnIsNavigationPaneVisibleChanged(bool value)
    {
        CompactPaneLength = value ? _compactWidth : 0;
        OpenPaneLength = value ? _openPaneWidth : 0;
    }
    
    /// <summary>
    /// Null is ignored so that clearing the selection never navigates. The async handler is not
    /// awaited and catches its own exceptions.
    /// </summary>
    partial void OnSelectedListItemChanged(ListItemTemplate? value)
    {
        if (_isUpdatingNavigationSelection || value is null)
        {
            return;
        }

        _ = HandleSelectedListItemChangedAsync(value);
    }

    /// <summary>
    /// Same guard as the root handler. Programmatic and null selections are skipped.
    /// </summary>
    partial void OnSelectedChildListItemChanged(ListItemTemplate? value)
    {
        if (_isUpdatingNavigationSelection || value is null)
        {
            return;
        }

        _ = HandleSelectedChildListItemChangedAsync(value);
    }
    
    // Method to update selected navigation (main list and child list)
    private void UpdateSelectedListItem()
    {
        // Every selection write below happens with the flag set, so the change callbacks return at
        // once. The finally block clears it even on the early returns.
        _isUpdatingNavigationSelection = true;

        try
        {
            // With no page there is nothing to highlight, so both selections are cleared.
            if (CurrentViewModel is null)
            {
                SelectedListItem = null;
                SelectedChildListItem = null;
                return;
            }

            // Children are searched first because a root with children never matches below.
            // Example: for MaintenanceChecklistViewModel the Checklist child matches, so
            // Maintenance is selected and expanded and its child is highlighted.
            var currentType = CurrentViewModel.GetType();

            // First try to find a child item (like Maintenance > Checklist)
            var childItem = Items
                .SelectMany(root => root.Children)
                .FirstOrDefault(child => child.ModelType == currentType);

            // The parent is assigned before the child, so the child row exists under a selected
            // parent.
            if (childItem is not null)
            {
                // Found a child item - select both parent and child
                SelectedListItem = childItem.Parent;
                SelectedChildListItem = childItem!;
                
                // Expand the parent menu
                if (childItem.Parent is not null)
                {
                    childItem.Parent.IsExpanded = true;
                    CollapseOtherRootItems(childItem.Parent);
                }
                return;
            }

            // If no child found, look for a root-level item without children
            var rootItem = Items.FirstOrDefault(item => 
                !item.HasChildren && item.ModelType == currentType);
                
            // Roots with children are excluded, so a group row is never highlighted alone. A page
            // with no menu entry, such as AdminDashboardViewModel, leaves both selections null.
            SelectedListItem = rootItem;
            SelectedChildListItem = null;
        }
        finally
        {
            _isUpdatingNavigationSelection = false;
        }
    }

    /// <summary>
    /// Order matters. The feature check comes first, then group rows only toggle expansion, then
    /// the current page's guard, then navigation. Each refusal calls UpdateSelectedListItem, which
    /// moves the highlight back to the page still shown.
    /// </summary>
    private async Task HandleSelectedListItemChangedAsync(ListItemTemplate value)
    {
        try
        {
            if (!CanNavigateToListItem(value, out var disabledReason))
            {
                _logger.LogInformation("Navigation blocked because feature is disabled: {Reason}", disabledReason);
                UpdateSelectedListItem();
                return;
            }

            // Group rows never navigate. Selecting a collapsed group expands it and collapses
            // every other group. Selecting an expanded one collapses it.
            if (value.HasChildren)
            {
                value.IsExpanded = !value.IsExpanded;

                if (value.IsExpanded)
                {
                    CollapseOtherRootItems(value);
                }

                return;
            }

            // Skipped without asking when the target type equals the current page's type.
            if (!await CanLeaveCurrentViewAsync(value.ModelType))
            {
                UpdateSelectedListItem();
                return;
            }

            // A plain root page closes all groups. Clearing the child selection is ignored by its
            // handler because the value is null.
            CollapseAllRootItems();
            SelectedChildListItem = null;
            // Navigation from the sidebar is not pushed onto the back stack.
            NavigateToListItem(value);
        }
        catch (Exception ex)
        {
            // Covers a failing guard or a failing resolution in NavigateToListItem. The highlight
            // is restored to the current page.
            _logger.LogError(ex, "Error while navigating to {ViewModelType}", value.ModelType.Name);
            UpdateSelectedListItem();
        }
    }

    /// <summary>
    /// Children have no expansion toggle. After the feature check and guard pass, the parent is
    /// forced open and every other group is closed.
    /// </summary>
    private async Task HandleSelectedChildListItemChangedAsync(ListItemTemplate value)
    {
        try
        {
            if (!CanNavigateToListItem(value, out var disabledReason))
            {
                _logger.LogInformation("Navigation blocked because feature is disabled: {Reason}", disabledReason);
                UpdateSelectedListItem();
                return;
            }

            if (!await CanLeaveCurrentViewAsync(value.ModelType))
            {
                UpdateSelectedListItem();
                return;
            }

            if (value.Parent is not null)
            {
                CollapseOtherRootItems(value.Parent);
                value.Parent.IsExpanded = true;
            }

            NavigateToListItem(value);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while navigating to child {ViewModelType}", value.ModelType.Name);
            UpdateSelectedListItem();
        }
    }

    /// <summary>
    /// Iterates _templates, so it reaches the same row objects that Items shows.
    /// </summary>
    private void CollapseAllRootItems()
    {
        foreach (var template in _templates)
        {
            template.IsExpanded = false;
        }
    }

    /// <summary>
    /// Uses reference identity because rows are compared as objects, not by content.
    /// </summary>
    private void CollapseOtherRootItems(ListItemTemplate keepExpandedItem)
    {
        foreach (var template in _templates)
        {
            if (!ReferenceEquals(template, keepExpandedItem))
            {
                template.IsExpanded = false;
            }
        }
    }

    /// <summary>
    /// The authentication and connection gate exempts only the start page and the admin dashboard.
    /// When CanLoadData is false, every other target is refused and the highlight is restored.
    /// </summary>
    private void NavigateToListItem(ListItemTemplate value)
    {
        if (!_authStateManager.CanLoadData &&
            value.ModelType != typeof(StartPageViewModel) &&
            value.ModelType != typeof(AdminDashboardViewModel))
        {
            _logger.LogInformation("Navigation blocked because authentication or connection not available.");
            UpdateSelectedListItem();
            return;
        }

        // Resolved on each navigation. GetRequiredService throws for an unregistered type, which
        // the calling handler's catch logs.
        var instance = _serviceProvider.GetRequiredService(value.ModelType) as ViewModelBase;
        if (instance is null)
        {
            return;
        }

        // Dashboard and Cockpit pages receive a reference back to this instance before they are
        // shown.
        switch (instance)
        {
            case DashboardViewModel dashboardVm:
                dashboardVm.MainViewModel = this;
                break;
            case CockpitViewModel cockpitVm:
                cockpitVm.MainViewModel = this;
                break;
        }

        CurrentViewModel = instance;
    }

    /// <summary>
    /// Returns true for the same page type or for a page without INavigationGuard. Otherwise the
    /// guard decides, using the given behavior: Prompt by default, PersistedStateReset for logout.
    /// </summary>
    private async Task<bool> CanLeaveCurrentViewAsync(
        Type? targetViewModelType = null,
        NavigationLeaveBehavior behavior = NavigationLeaveBehavior.Prompt)
    {
        if (targetViewModelType is not null && CurrentViewModel?.GetType() == targetViewModelType)
        {
            return true;
        }

        if (CurrentViewModel is not INavigationGuard guard)
        {
            return true;
        }

        return await guard.CanNavigateAwayAsync(behavior);
    }
    
    private void OnAuthenticationStateChanged(bool isLoggedIn)
    {
        // Can also be set by AttemptAutoLoginAsync. Whichever of the two writes last determines
        // the value.
        IsLoggedIn = isLoggedIn;
    }
    
    /// <summary>
    /// Handles the close button click in the info popup
    /// </summary>
    private void OnInfoCenterCloseRequested(object? sender, EventArgs e)
    {
        IsInfoPopupVisible = false;
    }

    public MainViewModel(
        ILogger<MainViewModel> logger,
        IServiceProvider serviceProvider,
        StatusBarViewModel statusBarViewModel,
        StartPageViewModel startPageViewModel,
        SettingsPageViewModel settingsViewModel,
        INavigationMessenger navigationMessenger,
        IAuthService authService,
        ILanguageService languageService,
        ITagService tagService,
        IConfigurationService configurationService,
        InfoCenterViewModel infoCenterViewModel,
        IInfoCenterService infoCenterService,
        AuthenticationStateManager authStateManager,
        IApplicationReloadState reloadState,
        IFeatureAvailabilityService featureAvailabilityService)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _languageService = languageService;
        _tagService = tagService;
        StatusBarViewModel = statusBarViewModel;
        SettingsViewModel = settingsViewModel;
        StartPageViewModel = startPageViewModel;
        // Assigning here runs OnCurrentViewModelChanged and hides the navigation pane from the
        // start.
        CurrentViewModel = StartPageViewModel;
        _navigationMessenger = navigationMessenger;
        _authService = authService;
        _configurationService = configurationService;
        _featureAvailabilityService = featureAvailabilityService;
        _infoCenterService = infoCenterService;
        InfoCenterViewModel = infoCenterViewModel;
        _authStateManager = authStateManager;
        ReloadState = reloadState;
        
        // Subscribe to language changes
        _languageService.LanguageChanged += OnLanguageChanged;
        
        // Has to be called in the constructor because the value is set before the handler is registered
        StatusBarViewModel.InitializeMainViewModel(this);

        // Other components request navigation through this registration. Dispose unregisters it.
        _navigationMessenger.Register<NavigationMessage>(this, ReceiveNavigationRequest);

        // Items must exist before InitializeAsync starts, because the language handler and
        // UpdateSelectedListItem both read it.
        Items = new ObservableCollection<ListItemTemplate>();
        // Runs synchronously up to its first await. While it is still awaiting, Items is empty,
        // and the call below finds nothing to highlight.
        _initializationTask = InitializeAsync();

        UpdateSelectedListItem();
        UpdateCanGoBack();

        // Subscribe to authentication state changes for navigation updates
        _authStateManager.StateChanged += UpdateNavigationItemsState;
        
        // Subscribe to machine changes to update navigation states
        _configurationService.MachineChanged += OnMachineChanged;

        authService.AuthenticationStateChanged += OnAuthenticationStateChanged;

        // Subscribe to InfoCenterViewModel close request to hide popup
        InfoCenterViewModel.CloseRequested += OnInfoCenterCloseRequested;
        
        // Attempt auto-login if KeepLoggedIn is enabled and we have a valid stored token
        _ = AttemptAutoLoginAsync();
    }

    /// <summary>
    /// Language and tags are initialized before the menu texts are built, because InitializeTexts
    /// reads text through the language service.
    /// </summary>
    private async Task InitializeAsync()
    {
        await _languageService.InitializeAsync();
        await _tagService.InitializeAsync();
        
        InitializeTexts();

        // A language change during the awaits above has filled the menu already.
        Items.Clear();
        foreach (var item in _templates)
        {
            Items.Add(item);
        }
        
        // Load feature availability
        await UpdateFeatureAvailabilityAsync();
    }

    /// <summary>
    /// Builds new row objects on each call. Expansion, enabled state and tooltips of earlier rows
    /// are not carried over. Where the text lookup returns null, the literal after ?? is shown
    /// instead. Home has no feature, so feature checks always pass for it.
    /// </summary>
    private void InitializeTexts()
    {
        var templates = new List<ListItemTemplate>
        {
            new ListItemTemplate(typeof(StartPageViewModel), "Home", "Home", IconType.MaterialIcon),
            new ListItemTemplate(typeof(DashboardViewModel), ApplicationFeature.Dashboard, "NaviDashboard", _languageService.GetAppText(83) ?? "Dashboard", IconType.Image),
            new ListItemTemplate(typeof(CockpitViewModel), ApplicationFeature.Cockpit, "NaviCockpit", _languageService.GetAppText(80) ?? "CockPit", IconType.Image),
            new ListItemTemplate(typeof(DiagnosisViewModel), ApplicationFeature.Diagnosis, "NaviDiagnosis", _languageService.GetAppText(81) ?? "Diagnosis", IconType.Image),
            BuildMaintenanceTemplate(),
            new ListItemTemplate(typeof(SupportPageViewModel), ApplicationFeature.RemoteService, "NaviService", _languageService.GetAppText(82) ?? "Support", IconType.Image)
        };
        _templates = templates;
    }

    /// <summary>
    /// The group and its single Checklist child both target MaintenanceChecklistViewModel under the
    /// Maintenance feature. Because the root has a child, selecting it only toggles expansion, and
    /// the child performs the navigation.
    /// </summary>
    private ListItemTemplate BuildMaintenanceTemplate()
    {
        var maintenance = new ListItemTemplate(
            typeof(MaintenanceChecklistViewModel),
            ApplicationFeature.Maintenance,
            "NaviMaintenance",
            _languageService.GetAppText(MaintenanceTextIds.Maintenance),
            IconType.Image);

        maintenance.AddChild(new ListItemTemplate(
            typeof(MaintenanceChecklistViewModel),
            ApplicationFeature.Maintenance,
            "Checklist",
            _languageService.GetAppText(MaintenanceTextIds.Checklists),
            IconType.MaterialIcon));
        
        return maintenance;
    }

    /// <summary>
    /// The rebuilt rows have default state, so availability and the highlight are reapplied after
    /// the copy.
    /// </summary>
    private void OnLanguageChanged(object? sender, SupportedLanguage e)
    {
        // Reinitialize texts when language changes
        InitializeTexts();
        
        // Clear and repopulate items with new texts
        Items.Clear();
        foreach (var item in _templates)
        {
            Items.Add(item);
        }
        
        // Trigger re-binding of navigation items
        UpdateNavigationItemsState();
        
        UpdateSelectedListItem();
    }

    /// <summary>
    /// Bridges the messenger callback to the async method. Exceptions are logged here because an
    /// async void method cannot pass them to the caller.
    /// </summary>
    private async void ReceiveNavigationRequest(NavigationMessage message)
    {
        try
        {
            await ReceiveNavigationRequestAsync(message);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while processing navigation request");
        }
    }

    /// <summary>
    /// Processes a navigation request from external components (like other ViewModels).
    /// Utilizes the <see cref="_navigationStack"/> to track navigation history.
    /// </summary>
    /// <param name="message">The navigation message containing the target type and reason.</param>
    private async Task ReceiveNavigationRequestAsync(NavigationMessage message)
    {
        // Same page: ignored, except that logout still clears history. Then come the auth gate,
        // the feature check, resolution and the guard. Example: from Dashboard, a Cockpit request
        // pushes Dashboard, leaving a stack count of 1 and CanGoBack true.
        ArgumentNullException.ThrowIfNull(message);

        var isLogoutNavigation = message.Reason == NavigationReason.Logout;

        _logger.LogInformation("Received navigation request for: {ViewModelType}. Reason: {Reason}", message.ViewModelType, message.Reason);

        if (CurrentViewModel?.GetType() == message.ViewModelType)
        {
            if (!isLogoutNavigation)
            {
                return;
            }

            _navigationStack.Clear();
            UpdateCanGoBack();
            return;
        }

        // Unlike the feature check below, this refusal leaves the sidebar selection as it is.
        if (!_authStateManager.CanLoadData &&
            message.ViewModelType != typeof(StartPageViewModel) &&
            message.ViewModelType != typeof(AdminDashboardViewModel))
        {
            _logger.LogInformation("Navigation blocked because authentication or connection not available.");
            return;
        }

        if (!CanNavigateToViewModel(message.ViewModelType, out var disabledReason))
        {
            _logger.LogInformation("Navigation blocked because feature is disabled: {Reason}", disabledReason);
            UpdateSelectedListItem();
            return;
        }

        var service = _serviceProvider.GetRequiredService(message.ViewModelType);
        if (service is not ViewModelBase targetViewModel)
        {
            _logger.LogError("Could not resolve ViewModel of type {ViewModelType}", message.ViewModelType);
            return;
        }

        // Logout asks the guard to reset persisted state rather than prompt.
        var behavior = isLogoutNavigation
            ? NavigationLeaveBehavior.PersistedStateReset
            : NavigationLeaveBehavior.Prompt;

        if (!await CanLeaveCurrentViewAsync(message.ViewModelType, behavior))
        {
            UpdateSelectedListItem();
            return;
        }

        // The back-reference is set only after the guard has allowed leaving.
        if (targetViewModel is DashboardViewModel dashboardVm)
            dashboardVm.MainViewModel = this;
        else if (targetViewModel is CockpitViewModel cockpitVm)
            cockpitVm.MainViewModel = this;

        // Handle navigation stack for back-support
        if (isLogoutNavigation)
        {
            _navigationStack.Clear();
        }
        else if (CurrentViewModel is not null)
        {
            _navigationStack.Push(CurrentViewModel);
        }

        // The highlight is synced after the switch, and CanGoBack after the stack change.
        CurrentViewModel = targetViewModel;
        UpdateSelectedListItem();
        UpdateCanGoBack();
    }

    /// <summary>
    /// Navigates back to the previous view if available in the <see cref="_navigationStack"/>.
    /// Highlights the appropriate item in the sidebar.
    /// </summary>
    public async Task NavigateBack()
    {
        // CanGoBack stands in for the stack count here, since UpdateCanGoBack keeps the two in
        // step.
        if (!CanGoBack)
        {
            _logger.LogWarning("Cannot navigate back, navigation stack is empty");
            return;
        }

        // Peek at the previous view to check if we can leave it
        var previousView = _navigationStack.Peek();
        
        // If the previous page has the same type as the current one, the guard is skipped.
        if (!await CanLeaveCurrentViewAsync(previousView.GetType()))
        {
            return;
        }

        // Pop now that we know we can leave
        previousView = _navigationStack.Pop();
        _logger.LogDebug("Popped {ViewModelType} from navigation stack. Stack size: {StackSize}", previousView.GetType().Name, _navigationStack.Count);

        CurrentViewModel = previousView;
        
        // Update selection (highlighting) in the sidebar
        UpdateSelectedListItem();
        UpdateCanGoBack();
    }

    /// <summary>
    /// Disposes of the MainViewModel and cleans up event subscriptions.
    /// </summary>
    public override void Dispose()
    {
        // Unsubscribe from events to prevent memory leaks
        _languageService.LanguageChanged -= OnLanguageChanged;
        
        // Unsubscribe from messenger
        _navigationMessenger.Unregister<NavigationMessage>(this);
        
        // Clear navigation stack
        _navigationStack.Clear();
        
        _authStateManager.StateChanged -= UpdateNavigationItemsState;
        _configurationService.MachineChanged -= OnMachineChanged;
        _authService.AuthenticationStateChanged -= OnAuthenticationStateChanged;
        InfoCenterViewModel.CloseRequested -= OnInfoCenterCloseRequested;
        
        GC.SuppressFinalize(this);
    }
    
    /// <summary>
    /// async void because it is an event handler, so a failed query is logged here. Availability
    /// is re-queried for every feature whenever the machine changes.
    /// </summary>
    private async void OnMachineChanged(object? sender, MachineChangedEventArgs e)
    {
        try
        {
            // Each query result replaces the cached entry, and the navigation state is then
            // reapplied to the rows.
            await UpdateFeatureAvailabilityAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while updating the feature availability");
        }
    }
    
    /// <summary>
    /// Attempts automatic login with stored token if KeepLoggedIn is enabled
    /// </summary>
    private async Task AttemptAutoLoginAsync()
    {
        try
        {
            _logger.LogInformation("[MainViewModel] Checking auto-login conditions...");
            
            // Check if KeepLoggedIn is enabled in settings
            var userState = await _configurationService.GetUserStateAsync();
            // A null link anywhere in this chain throws, which the catch turns into IsLoggedIn
            // false.
            var keepLoggedIn = userState.UserPreferences.Settings.KeepLoggedIn;
            
            // Check if we have a stored token
            var hasStoredToken = _authService.HasStoredToken;
            
            _logger.LogInformation($"[MainViewModel] KeepLoggedIn: {keepLoggedIn}, HasStoredToken: {hasStoredToken}");
            
            if (keepLoggedIn && hasStoredToken)
            {
                _logger.LogInformation("[MainViewModel] Attempting auto-login with stored token...");
                
                // Attempt auto-login via the auth service
                var autoLoginSuccess = await _authService.TryAutoLoginAsync();
                
                if (autoLoginSuccess)
                {
                    _logger.LogInformation("[MainViewModel] Auto-login successful");
                    IsLoggedIn = true;
                }
                else
                {
                    _logger.LogInformation("[MainViewModel] Auto-login failed - stored token invalid or expired");
                    IsLoggedIn = false;
                }
            }
            else
            {
                _logger.LogInformation("[MainViewModel] Auto-login disabled in settings or no stored token available");
                IsLoggedIn = false;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[MainViewModel] Error during auto-login attempt");
            IsLoggedIn = false;
        }
    }
    
    /// <summary>
    /// Updates navigation items enabled state based on authentication and connection status
    /// </summary>
    private void UpdateNavigationItemsState()
    {
        foreach (var item in Items)
        {
            // StartPage always accessible
            if (item.ModelType == typeof(StartPageViewModel))
            {
                item.IsEnabled = true;
                item.Opacity = 1.0;
                item.Tooltip = null;
                continue;
            }

            // If data operations not allowed, disable data-dependent items
            if (!_authStateManager.CanLoadData)
            {
                item.IsEnabled = false;
                item.Opacity = 0.5;
                
                // Provide helpful tooltip
                if (!_authStateManager.IsAuthenticated && !_authStateManager.IsConnected)
                {
                    item.Tooltip = "Please authenticate and connect to access this feature";
                }
                else if (!_authStateManager.IsAuthenticated)
                {
                    item.Tooltip = "Please authenticate to access this feature";
                }
                else if (!_authStateManager.IsConnected)
                {
                    item.Tooltip = "Please connect to access this feature";
                }
            }
            else
            {
                // A row without a feature, or a feature with no cached entry, is treated as
                // enabled with no tooltip.
                var availability = item.Feature.HasValue && _featureAvailability.TryGetValue(item.Feature.Value, out var cachedAvailability)
                    ? cachedAvailability
                    : FeatureAvailability.Enabled;
                item.IsEnabled = availability.IsEnabled;
                item.Opacity = availability.IsEnabled ? 1.0 : 0.5;
                item.Tooltip = availability.DisabledReason;
            }
        }
    }

    /// <summary>
    /// Features are queried one after another. If one query throws, later entries keep their old
    /// values and the rows are not updated. The exception goes to the caller: InitializeAsync's
    /// task, or the catch in OnMachineChanged.
    /// </summary>
    private async Task UpdateFeatureAvailabilityAsync()
    {
        foreach (var feature in Enum.GetValues<ApplicationFeature>())
        {
            _featureAvailability[feature] = await _featureAvailabilityService.GetAvailabilityAsync(feature);
        }

        UpdateNavigationItemsState();
    }

    /// <summary>
    /// Maps the page type to a feature for message-driven navigation. Unmapped types are always
    /// allowed. A mapped feature is refused only if a cached entry exists and reports it disabled.
    /// </summary>
    private bool CanNavigateToViewModel(Type viewModelType, out string? disabledReason)
    {
        disabledReason = null;

        if (!TryGetFeature(viewModelType, out var feature))
        {
            return true;
        }

        if (_featureAvailability.TryGetValue(feature, out var availability) && !availability.IsEnabled)
        {
            disabledReason = availability.DisabledReason;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Same rule as CanNavigateToViewModel, but it reads the feature from the row itself instead of
    /// mapping the type.
    /// </summary>
    private bool CanNavigateToListItem(ListItemTemplate item, out string? disabledReason)
    {
        disabledReason = null;

        if (item.Feature is null)
        {
            return true;
        }

        if (_featureAvailability.TryGetValue(item.Feature.Value, out var availability) && !availability.IsEnabled)
        {
            disabledReason = availability.DisabledReason;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only these five view types are mapped. Any other type yields false, which
    /// CanNavigateToViewModel treats as always allowed.
    /// </summary>
    private static bool TryGetFeature(Type viewModelType, out ApplicationFeature feature)
    {
        if (viewModelType == typeof(DashboardViewModel))
        {
            feature = ApplicationFeature.Dashboard;
            return true;
        }

        if (viewModelType == typeof(CockpitViewModel))
        {
            feature = ApplicationFeature.Cockpit;
            return true;
        }

        if (viewModelType == typeof(DiagnosisViewModel))
        {
            feature = ApplicationFeature.Diagnosis;
            return true;
        }

        if (viewModelType == typeof(SupportPageViewModel))
        {
            feature = ApplicationFeature.RemoteService;
            return true;
        }

        if (viewModelType == typeof(MaintenanceChecklistViewModel))
        {
            feature = ApplicationFeature.Maintenance;
            return true;
        }

        // Assigned only because an out parameter must be set. Callers read it only when the method
        // returns true.
        feature = ApplicationFeature.Dashboard;
        return false;
    }
}
