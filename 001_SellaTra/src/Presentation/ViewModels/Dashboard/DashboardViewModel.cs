/*
 * Drives the dashboard screen. It holds the date, time, ring, chainage and stroke filters, builds
 * the tab strip and the average-value sidebar items, and loads content for both built-in and
 * custom tabs. The constructor subscribes to language, project, machine, settings and
 * number-format events and builds static content. If authentication allows, it then starts
 * LoadDataCoreAsync, which fetches the per-machine dashboard config, fills the machine list,
 * starts loading custom tabs, loads filters and data, and then loads page content. One timeline
 * analysis is fetched per date window, cached under a tick-based key, and handed to the project,
 * production, downtime and custom tab view models, while errors load on their own path. Property
 * change hooks record which filter group changed last and re-validate the time window;
 * UpdateFilterRangesAsync then asks the filter synchronization service for matching ranges, with
 * flags and semaphores keeping the write-back from looping.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SellaTra.Application.Messages;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models;
using SellaTra.Presentation.Models.Api;
using SellaTra.Presentation.Models.Dashboard;
using SellaTra.Presentation.Models.Filter;
using SellaTra.Presentation.Models.Localization;
using SellaTra.Presentation.Models.Machines;
using SellaTra.Presentation.Models.Timeline;
using SellaTra.Presentation.ViewModels.Shared;
using SellaTra.Presentation.Views.Dashboard;
using SellaTra.Presentation.Views.Shared;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Material.Icons;
using System;

namespace SellaTra.Presentation.ViewModels.Dashboard;

public partial class DashboardViewModel : DataAwareViewModelBase, IDisposable
{
    /// <summary>
    /// Built-in tabs on which the average-values sidebar may appear; ShouldSideBarBeVisible checks
    /// SelectedTab against this list, so DOWNTIME and ERRORS hide it, while CUSTOM is decided
    /// separately.
    /// </summary>
    private static readonly TabType[] TabSideBarAllowed =
    {
        TabType.PROJECT,
        TabType.PRODUCTION
    };

    /// <summary>
    /// Tab set and order used before any backend config arrives; it seeds both
    /// _allowedDashboardTabs and _orderedDashboardTabs, and ApplyDashboardTabs falls back to it
    /// when a machine lists no tabs. Custom is included, so custom tabs are allowed by default.
    /// </summary>
    private static readonly DashboardTab[] DefaultDashboardTabs =
    {
        DashboardTab.Project,
        DashboardTab.Production,
        DashboardTab.Downtime,
        DashboardTab.Errors,
        DashboardTab.Custom
    };

    /// <summary>
    /// Maps each built-in DashboardTab to its TabType and header text for InitializeTabs. Custom
    /// has no entry here, so it never becomes a built-in tab item even when it is allowed.
    /// </summary>
    private static readonly (DashboardTab DashboardTab, TabType TabType, string DefaultHeader)[] BuiltInDashboardTabs =
    {
        (DashboardTab.Project, TabType.PROJECT, "PROJECT"),
        (DashboardTab.Production, TabType.PRODUCTION, "PRODUCTION"),
        (DashboardTab.Downtime, TabType.DOWNTIME, "DOWNTIME"),
        (DashboardTab.Errors, TabType.ERRORS, "ERRORS")
    };

    /// <summary>
    /// Header of the fallback tab that InitializeTabs adds when no allowed built-in tab remains.
    /// </summary>
    private const string DEFAULT_TAB = "PROJECT";
    /// <summary>
    /// Starting values of TotalHoursUnit, TotalRingsUnit and TotalMetersUnit.
    /// </summary>
    private const string DEFAULT_TOTAL_HOURS_UNIT = "hours";
    private const string DEFAULT_TOTAL_RINGS_UNIT = "rings";
    private const string DEFAULT_TOTAL_METERS_UNIT = "meters";

    /// <summary>
    /// Also used by the lazy Get...ViewModel helpers and to resolve the loggers handed to dialog
    /// view models.
    /// </summary>
    private readonly IServiceProvider _serviceProvider; // Dependency injectie container voor het ophalen van services en viewmodels
    private readonly IFilterSynchronizationService _filterSyncService;
    private readonly ILanguageService _languageService;
    private readonly IDialogService _dialogService;
    private readonly INumberFormatService _numberFormatService;
    private readonly ILogger<DashboardViewModel> _logger;
    private readonly IConfigurationService _configurationService;
    private readonly INavigationMessenger _navigationMessenger;
    private readonly IAnalysisService _analysisService;
    private readonly IServerStatusService _serverStatusService;
    private readonly ICustomTabService _customTabService;
    private readonly IRefreshIntervalProvider _refreshIntervalProvider;
    private readonly IDashboardService _dashboardService;
    /// <summary>
    /// UpdateLogoRotation polls it on every mode tick for the current logo angle.
    /// </summary>
    private readonly IUserMachineApiService _userMachineApiService; // Gebruik dit om logo animatie op zelfde snelheid te houden.
    private readonly IApplicationReloadState _applicationReloadState;

    /// <summary>
    /// Last filter ranges fetched, paired with _cachedFilterRangesKey; GetRangesFromCacheOrService
    /// returns them without a service call when the key matches.
    /// </summary>
    private FilterRanges _cachedFilterRanges;
    /// <summary>
    /// Last timeline analysis, paired with _cachedAnalysisKey; InvalidateAnalysisCache clears it
    /// whenever FromDate or ToDate changes.
    /// </summary>
    private TimelineAnalysis _cachedAnalysis;
    /// <summary>
    /// Analysis currently handed to the tab view models; it is null after a failed fetch, and then
    /// LoadAllPageContentAsync does nothing.
    /// </summary>
    private TimelineAnalysis _sharedAnalysis;
    /// <summary>
    /// Set once LoadSharedAnalysisAsync has stored a result, even a null one; later calls without
    /// forceReload return at once, so only a forced reload or ReloadAllDataAsync fetches again.
    /// </summary>
    private bool _analysisLoaded = false;

    // Update subscription
    private IDisposable? _modeUpdateSubscription;

    /// <summary>
    /// Tab identities used by SelectedTab and stored as strings in TabItemViewModel.TabType; those
    /// strings are parsed back with Enum.TryParse, so renaming a member changes which tab items
    /// match.
    /// </summary>
    public enum TabType
    {
        PROJECT,
        PRODUCTION,
        DOWNTIME,
        ERRORS,
        CUSTOM
    }

    /// <summary>
    /// Filter group the user changed last; UpdateFilterRangesAsync picks the matching
    /// synchronization call and cache key prefix from it.
    /// </summary>
    public enum FilterChangeType
    {
        Date,
        Ring,
        Chainage
    }

    /// <summary>
    /// Allows only one RefreshDataAsync at a time; WaitAsync(0) fails immediately when the
    /// semaphore is held, so a second refresh is dropped rather than queued.
    /// </summary>
    private readonly SemaphoreSlim _refreshSemaphore = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Serializes UpdateFilterRangesAsync; a caller waits at most 100 ms for it and otherwise gives
    /// up without synchronizing.
    /// </summary>
    private readonly SemaphoreSlim _filterUpdateSemaphore = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Membership set read by IsDashboardTabAllowed, while _orderedDashboardTabs holds display
    /// order without duplicates. Custom can be in this set without being in the ordered list,
    /// because ApplyDashboardConfigToTabs adds it from AllowCustomTabs.
    /// </summary>
    private readonly HashSet<DashboardTab> _allowedDashboardTabs = new HashSet<DashboardTab>(DefaultDashboardTabs);
    private readonly List<DashboardTab> _orderedDashboardTabs = new List<DashboardTab>(DefaultDashboardTabs);
    /// <summary>
    /// Empty means nothing is cached; every real key starts with date_, ring_ or chainage_, so an
    /// empty key never matches.
    /// </summary>
    private string _cachedFilterRangesKey = string.Empty;
    /// <summary>
    /// Empty means nothing is cached; real keys start with analysis_.
    /// </summary>
    private string _cachedAnalysisKey = string.Empty;

    /// <summary>
    /// Re-entry guard for UpdateTimesFromShift only.
    /// </summary>
    private bool _isUpdatingTimes = false;
    /// <summary>
    /// While set, UpdateAndValidateDateTimeFilters returns at once; it is raised around bulk writes
    /// to the date and time properties so that each single write neither clamps a half-updated
    /// window nor starts a range fetch.
    /// </summary>
    private bool _isUpdatingDateTime = false;
    /// <summary>
    /// Set while UpdateFilterProperties writes service ranges back. HandleFilterChange then leaves
    /// _lastChangedFilter alone, and validation does not start another range fetch.
    /// </summary>
    private bool _isUpdatingFilters = false;
    /// <summary>
    /// Set during InitializeAsync; it drops overlapping InitializeAsync calls and makes
    /// UpdateFilterRangesAsync return without doing anything.
    /// </summary>
    private bool _isInitializing = false;
    /// <summary>
    /// Starts at Date, so the first range synchronization is keyed on the date window.
    /// </summary>
    private FilterChangeType _lastChangedFilter = FilterChangeType.Date;
    /// <summary>
    /// Set once by Dispose and read through IsReloadingOrDisposed.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// The built-in tab view models are resolved lazily by the Get...ViewModel helpers and kept in
    /// these fields afterwards.
    /// </summary>
    private ProjectOverviewViewModel _projectOverviewViewModel;
    private ProductionViewModel _productionViewModel;
    private DowntimeViewModel _downtimeViewModel;
    private ErrorsViewModel _errorsViewModel;
    /// <summary>
    /// One CustomTabViewModel per custom tab id, plus a "default" entry used when no id is given or
    /// when loading a tab fails.
    /// </summary>
    private Dictionary<string, CustomTabViewModel> _customTabViewModels = new Dictionary<string, CustomTabViewModel>();
    private readonly IProjectMachineContext _projectMachineContext;
    /// <summary>
    /// Config last fetched for the selected machine; it is null after a failed fetch or a full
    /// reload, and OnLanguageChanged rebuilds the items from it when present.
    /// </summary>
    private DashboardConfigDto? _dashboardConfig;
    /// <summary>
    /// Average values keyed "tag:&lt;id&gt;" for tag metrics and "type:&lt;ItemType&gt;" for
    /// everything else, compared case-insensitively; for example, a tag metric with id 57 is stored
    /// under "tag:57". UpdateItemValues formats the sidebar text from this lookup.
    /// </summary>
    private Dictionary<string, double?> _averageValueLookup = new(StringComparer.OrdinalIgnoreCase);



    /// <summary>
    /// Updated from the server status service on each mode interval tick; this text shows until the
    /// first successful call.
    /// </summary>
    [ObservableProperty]
    private string _currentMode = "No mode active";
    
    public MainViewModel MainViewModel { get; set; }

    [ObservableProperty] private TabType _selectedTab = TabType.PROJECT;

    /// <summary>
    /// True when the selected machine code is "SMAT" at construction; LoadShiftsAsync then keeps
    /// only the "full" and "custom" shifts.
    /// </summary>
    [ObservableProperty] private bool _isSmatProject = false;

    /// <summary>
    /// Id of the custom tab shown while SelectedTab is CUSTOM, and null for built-in tabs; tab
    /// highlighting and sidebar content compare against it.
    /// </summary>
    [ObservableProperty] private string? _selectedCustomTabId = null;

    [ObservableProperty] private ObservableCollection<TBM> _machines = new();

    [ObservableProperty] private ObservableCollection<ShiftInfo> _shifts = new();

    [ObservableProperty] private ObservableCollection<DashboardItem> _items = new();

    /// <summary>
    /// InitializeTabs rebuilds the built-in tab items in Tabs; user tabs live in CustomTabs, so
    /// rebuilding the built-in tabs does not drop them.
    /// </summary>
    [ObservableProperty] private ObservableCollection<TabItemViewModel> _tabs = new();
    [ObservableProperty] private ObservableCollection<TabItemViewModel> _customTabs = new();

    [ObservableProperty] private string _totalHoursUnit = DEFAULT_TOTAL_HOURS_UNIT;

    [ObservableProperty] private string _totalShifts = string.Empty;
    
    [ObservableProperty] private string _totalRingsUnit = DEFAULT_TOTAL_RINGS_UNIT;

    [ObservableProperty] private string _totalMetersUnit = DEFAULT_TOTAL_METERS_UNIT;

    [ObservableProperty] private string _totalStrokes = string.Empty;
    
    [ObservableProperty] private bool _showSideBar = true;
    /// <summary>
    /// Default sidebar colour; UpdateSidebarContent switches it to "Transparent" for the custom
    /// graph settings panel and back again afterwards.
    /// </summary>
    [ObservableProperty] private string _sidebarBackgroundColor = "#D1DCBE";

    /// <summary>
    /// Set from the config's AllowCustomTabs, or in ApplyDashboardTabs from whether Custom is
    /// allowed; every custom tab command checks it before doing anything.
    /// </summary>
    [ObservableProperty] private bool _canUseCustomTabs = true;

    [ObservableProperty] private TBM _selectedMachine;
    
    [ObservableProperty] private ShiftInfo _selectedShift;

    /// <summary>
    /// Dates and times are stored separately and added together by CurrentStartDateTime and
    /// CurrentEndDateTime. Changing a date only records the filter group and drops the analysis
    /// cache, whereas changing a time runs validation.
    /// </summary>
    [ObservableProperty] private DateTime _fromDate;
    [ObservableProperty] private DateTime _toDate;
    [ObservableProperty] private TimeSpan _fromTime;
    [ObservableProperty] private TimeSpan _toTime;
    /// <summary>
    /// Ring, chainage and stroke bounds come from the filter synchronization service and are
    /// written back together by UpdateFilterProperties.
    /// </summary>
    [ObservableProperty] private int _fromRings;
    [ObservableProperty] private int _toRings;
    [ObservableProperty] private double _fromChainage;
    [ObservableProperty] private double _toChainage;
    [ObservableProperty] private int _fromStrokes;
    [ObservableProperty] private int _toStrokes;

    [ObservableProperty] private AverageValues _averageValues;

    /// <summary>
    /// Computed by UpdateTotalSummaries; UpdateItemValues divides them by days to get per-day
    /// fallback rates.
    /// </summary>
    [ObservableProperty] private double _totalHoursValue;
    [ObservableProperty] private int _totalRingsValue;
    [ObservableProperty] private double _totalMetersValue;

    [ObservableProperty] private FilterRanges _filterRanges;

    /// <summary>
    /// Refreshed on each mode tick from the user machine API; it becomes 0 when the service returns
    /// null.
    /// </summary>
    [ObservableProperty] private double _logoRotationAngle; // Vastgelegd d.m.v. het rotatie van de Norbetix logo op de dashboard page

    /// <summary>
    /// View model of the page shown for the selected tab, or null when the selected tab is not
    /// allowed.
    /// </summary>
    [ObservableProperty] private object? _currentPageContent;
    /// <summary>
    /// Holds a new CustomGraphSettingsPanel while a custom tab is selected, and null otherwise.
    /// </summary>
    [ObservableProperty] private object? _sidebarContent; // For custom content

    [ObservableProperty] private bool _isDataLoading;
    [ObservableProperty] private bool _isPageContentLoading;
    [ObservableProperty] private bool _isFilterLoading;
    [ObservableProperty] private bool _isSidebarVisible;
    /// <summary>
    /// Recalculated by UpdateLayoutProperties; the main content spans 2 columns when the sidebar is
    /// hidden and 1 when it is visible.
    /// </summary>
    [ObservableProperty] private int _mainContentColumnSpan;
    [ObservableProperty] private int _headerColumnSpan;
    [ObservableProperty] private bool _showCustomGraphSidebarContent;

    /// <summary>
    /// Per-section loading flags; the load methods clear them in finally blocks, so an exception
    /// still resets them.
    /// </summary>
    [ObservableProperty] private bool _isAnalysisLoading;
    [ObservableProperty] private bool _isProjectOverviewLoading;
    [ObservableProperty] private bool _isProductionLoading;
    [ObservableProperty] private bool _isDowntimeLoading;
    [ObservableProperty] private bool _isErrorsLoading;
    [ObservableProperty] private bool _isLoadingCustomTabs;
    
    
    /// <summary>
    /// Localized in InitializeDashboardItems.
    /// </summary>
    [ObservableProperty] private string _addCustomPageTooltipText;
    
    /// <summary>
    /// Items without separators. OnItemsChanged raises a change for this property when the Items
    /// collection is replaced, not when entries inside it change.
    /// </summary>
    public IEnumerable<DashboardItem> NonSeparatorItems =>
        Items.Where(item => !item.IsSeparator);

    public FilterChangeType LastChangedFilter => _lastChangedFilter;

    /// <summary>
    /// Shown under the logo, e.g. "v1.4.2".
    /// </summary>
    public string VersionText { get; } = $"v{typeof(DashboardViewModel).Assembly.GetName().Version?.ToString(3)}";

    /// <summary>
    /// The project the filter panel is titled with.
    /// </summary>
    public BackendProjectDto SelectedProject => _projectMachineContext.SelectedProject;

    /// <summary>
    /// Callers set NumberGroupSeparator on the returned object before formatting with it.
    /// </summary>
    public NumberFormatInfo NumberFormat => _numberFormatService.GetNumberFormatInfo();

    /// <summary>
    /// Checked by refresh, filter synchronization and event handlers so that work stops once
    /// disposed or while the application reloads.
    /// </summary>
    private bool IsReloadingOrDisposed => _disposed || _applicationReloadState.IsReloading;
    /// <summary>
    /// FromDate is kept at midnight by its setters, so adding FromTime gives the exact start; for
    /// example, midnight plus 06:30 gives 06:30 on that day.
    /// </summary>
    private DateTime CurrentStartDateTime => FromDate + FromTime;
    private DateTime CurrentEndDateTime => ToDate + ToTime;

    public DashboardViewModel(
        IServiceProvider serviceProvider,
        IFilterSynchronizationService filterSyncService,
        ILanguageService languageService,
        IDialogService dialogService,
        INumberFormatService numberFormatService,
        ILogger<DashboardViewModel> logger,
        IConfigurationService configurationService,
        INavigationMessenger navigationMessenger,
        IAnalysisService analysisService,
        ICustomTabService customTabService,
        IRefreshIntervalProvider refreshIntervalProvider,
        AuthenticationStateManager authStateManager,
        IServerStatusService serverStatusService,
        IProjectMachineContext projectMachineContext,
        IDashboardService dashboardService,
        IApplicationReloadState applicationReloadState,
        IUserMachineApiService userMachineApiService)
        : base(logger, authStateManager, navigationMessenger)
    {
        _serviceProvider = serviceProvider;
        _filterSyncService = filterSyncService;
        _languageService = languageService;
        _dialogService = dialogService;
        _numberFormatService = numberFormatService;
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _configurationService = configurationService;
        _navigationMessenger = navigationMessenger;
        _analysisService = analysisService;
        _serverStatusService = serverStatusService;
        _projectMachineContext = projectMachineContext;
        _dashboardService = dashboardService;
        _refreshIntervalProvider = refreshIntervalProvider;
        _applicationReloadState = applicationReloadState;
        _userMachineApiService = userMachineApiService;
        // Evaluated once here, so a later machine change does not update it.
        IsSmatProject = _projectMachineContext.SelectedMachineCode == "SMAT";
        _customTabService = customTabService ?? throw new ArgumentNullException(nameof(customTabService));

        // These subscriptions keep this instance reachable from the services until Dispose removes
        // them.
        _languageService.LanguageChanged += OnLanguageChanged;
        _configurationService.ProjectChanged += OnProjectChanged;
        _configurationService.MachineChanged += OnMachineChanged;
        _configurationService.SettingsChanged += OnSettingsChanged;
        _numberFormatService.NumberFormatChanged += OnNumberFormatChanged;

        // Builds items, tabs, default dates and layout synchronously, so the view has content
        // before any backend call returns.
        InitializeStaticContent();

        // Not awaited; the constructor returns while loading continues.
        if (authStateManager.CanLoadData) _ = LoadDataCoreAsync();

        // Observable.Interval ticks on a background scheduler, so each tick posts its work to the
        // UI thread, where bound properties are changed; Dispose ends the subscription.
        _modeUpdateSubscription = Observable.Interval(_refreshIntervalProvider.ModeInterval)
            .Subscribe(_ =>
            {
                Dispatcher.UIThread.Post(() =>
                {
                    // Not awaited; CurrentMode changes whenever the server answers.
                    UpdateModeAsync();

                    UpdateLogoRotation();
                });
            });
    }
    
    /// <summary>
    /// The order matters. The config decides the allowed tabs and CanUseCustomTabs, which every
    /// later step reads. InitializeMachines sets SelectedMachine, which goes into the filter data.
    /// Failures are logged and rethrown.
    /// </summary>
    protected override async Task LoadDataCoreAsync()
    {
        try
        {
            _logger.LogInformation("Loading Dashboard data after authentication");
            
            await LoadDashboardConfigAsync();
            await InitializeMachines();
            // Not awaited, so custom tabs fill in while filters and data load.
            _ = LoadCustomTabsAsync();
            await InitializeAsync();
            // Awaited so that the completion log follows page loading; LoadDataAsync has already
            // started the same load without waiting for it.
            await LoadAllPageContentAsync();
            
            _logger.LogInformation("Dashboard data loaded successfully");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading Dashboard data");
            // Rethrown so the caller still sees the failure after it is logged.
            throw;
        }
    }

    /// <summary>
    /// Items and tabs come first and dates next; layout comes last because it reads SelectedTab and
    /// ShowSideBar.
    /// </summary>
    private void InitializeStaticContent()
    {
        InitializeDashboardItems();
        InitializeTabs();
        InitializeDefaultValues();
        UpdateLayoutProperties();
    }

    /// <summary>
    /// Fixed sidebar layout used until a backend config replaces it: three computed metrics, a
    /// separator, three tag metrics, a separator and three more tag metrics. Each title uses the
    /// localized text when the language service returns one, otherwise the English fallback. For
    /// tag metrics, the second argument is the tag id that is later looked up as "tag:&lt;id&gt;".
    /// </summary>
    private static List<DashboardItem> BuildDefaultDashboardItems(ILanguageService languageService)
    {
        return new List<DashboardItem>
        {
            new(DashboardItemType.Progress, 0, languageService.GetCustomAppText(10001) ?? "Progress", "m/day",
                "/Presentation/Assets/progress.png"),
            new(DashboardItemType.RingsPerDay, 0, languageService.GetCustomAppText(10002) ?? "Rings", "rings/day",
                "/Presentation/Assets/daily_rings.png"),
            new(DashboardItemType.RingBuildingTime, 0, languageService.GetCustomAppText(10003) ?? "Ring building time",
                "min", "/Presentation/Assets/ring_building.png"),
            new(DashboardItemType.Separator, 0, "", "", ""),
            new(DashboardItemType.TagBasedMetric, 4638, languageService.GetCustomAppText(10004) ?? "Advance speed",
                "mm/min", "/Presentation/Assets/speed.png"),
            new(DashboardItemType.TagBasedMetric, 6352, languageService.GetCustomAppText(10005) ?? "Penetration",
                "mm/rev", "/Presentation/Assets/penetration.png"),
            new(DashboardItemType.TagBasedMetric, 7859, languageService.GetCustomAppText(10006) ?? "Thrust force", "kN",
                "/Presentation/Assets/thrust_force.png"),
            new(DashboardItemType.Separator, 0, "", "", ""),
            new(DashboardItemType.TagBasedMetric, 57, languageService.GetCustomAppText(10007) ?? "Main drive torque",
                "kNm", "/Presentation/Assets/torque.png"),
            new(DashboardItemType.TagBasedMetric, 56, languageService.GetCustomAppText(10008) ?? "CW rotation speed",
                "rpm", "/Presentation/Assets/rotation.png"),
            new(DashboardItemType.TagBasedMetric, 65, languageService.GetCustomAppText(10009) ?? "Face pressure on axis",
                "bar", "/Presentation/Assets/pressure.png")
        };
    }

    /// <summary>
    /// Replacing the collection fires OnItemsChanged, which in turn refreshes NonSeparatorItems.
    /// </summary>
    private void InitializeDashboardItems()
    {
        Items = new ObservableCollection<DashboardItem>(BuildDefaultDashboardItems(_languageService));
        
        AddCustomPageTooltipText = _languageService.GetAppText("AddCustomPage", "Add Custom Page");
    }

    /// <summary>
    /// Walks _orderedDashboardTabs and creates one item for each allowed built-in tab, in that
    /// order. For example, ordered [Errors, Project] with both allowed gives the tabs ERRORS and
    /// PROJECT.
    /// </summary>
    private void InitializeTabs()
    {
        var initialTabs = new List<TabItemViewModel>();

        foreach (var dashboardTab in _orderedDashboardTabs)
        {
            var definition = BuiltInDashboardTabs.FirstOrDefault(tab => tab.DashboardTab == dashboardTab);
            // FirstOrDefault on the tuple array returns a default tuple with a null header when
            // nothing matches, so this check also drops Custom, which has no definition.
            if (string.IsNullOrEmpty(definition.DefaultHeader) || !_allowedDashboardTabs.Contains(dashboardTab)) continue;

            initialTabs.Add(new TabItemViewModel(definition.DefaultHeader, definition.TabType.ToString())
            {
                SelectTabCommand = SelectTabCommand
            });
        }

        // Keeps the strip from being empty; if no built-in tab is allowed, PROJECT is shown and
        // added to the allowed set, so IsDashboardTabAllowed(PROJECT) then returns true.
        if (initialTabs.Count == 0)
        {
            initialTabs.Add(new TabItemViewModel(DEFAULT_TAB, TabType.PROJECT.ToString())
            {
                SelectTabCommand = SelectTabCommand
            });
            _allowedDashboardTabs.Add(DashboardTab.Project);
        }

        Tabs = new ObservableCollection<TabItemViewModel>(initialTabs);
        // Must follow the Tabs assignment, because the fallback selection reads
        // Tabs.FirstOrDefault.
        SelectFirstAvailableTabIfCurrentIsDisabled();
        UpdateTabSelection();
    }

    /// <summary>
    /// With no machine selected it returns early and leaves the previous config in place. On any
    /// exception the config is cleared, and the items and tabs stay as they were.
    /// </summary>
    private async Task LoadDashboardConfigAsync()
    {
        try
        {
            var machineCode = _projectMachineContext.SelectedMachineCode;
            if (string.IsNullOrEmpty(machineCode))
            {
                _logger.LogWarning("Cannot load dashboard config: no machine selected");
                return;
            }

            _dashboardConfig = await _dashboardService.GetDashboardConfigAsync(machineCode);
            _logger.LogInformation("Loaded dashboard config for machine {MachineCode}: {TabCount} tabs, {ItemCount} average items",
                machineCode, _dashboardConfig.Tabs.Count, _dashboardConfig.AverageValueItems.Count);

            // Items first, then tabs; the item replacement is posted to the UI thread, so it can
            // land after the tab changes.
            ApplyDashboardConfigToItems(_dashboardConfig);
            ApplyDashboardConfigToTabs(_dashboardConfig);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to load dashboard config from backend; falling back to defaults");
            _dashboardConfig = null;
        }
    }

    /// <summary>
    /// A missing or empty list keeps the current items. Unknown type strings become TagBasedMetric,
    /// and a missing TagId becomes 0.
    /// </summary>
    private void ApplyDashboardConfigToItems(DashboardConfigDto config)
    {
        if (config.AverageValueItems == null || config.AverageValueItems.Count <= 0) return;

        var items = new List<DashboardItem>();
        foreach (var item in config.AverageValueItems)
        {
            var itemType = MapToDashboardItemType(item.Type);
            items.Add(new DashboardItem(itemType, item.TagId ?? 0, item.Title, item.Unit, item.Icon));
        }

        // Posted to the UI thread, so Items is replaced after this method returns rather than
        // during it.
        Dispatcher.UIThread.Post(() =>
        {
            Items = new ObservableCollection<DashboardItem>(items);
        });
    }

    /// <summary>
    /// Replaces both tab sets with the config's tabs in config order, skipping unknown types and
    /// repeats. For example, ["Errors", "ProjectOverview", "Errors", "Foo"] gives the order Errors,
    /// Project.
    /// </summary>
    private void ApplyDashboardConfigToTabs(DashboardConfigDto config)
    {
        _allowedDashboardTabs.Clear();
        _orderedDashboardTabs.Clear();

        foreach (var tab in config.Tabs)
        {
            if (!TryMapTabType(tab.Type, out var dashboardTab, out _)) continue;
            if (!_allowedDashboardTabs.Add(dashboardTab)) continue;
            _orderedDashboardTabs.Add(dashboardTab);
        }

        // AllowCustomTabs decides custom tab use whether or not "Custom" appears in config.Tabs;
        // when it is true, Custom is also added to the allowed set.
        CanUseCustomTabs = config.AllowCustomTabs;
        if (CanUseCustomTabs)
        {
            _allowedDashboardTabs.Add(DashboardTab.Custom);
        }

        // Rebuilds the built-in tabs, which may also move SelectedTab off a tab that is no longer
        // allowed.
        InitializeTabs();
        if (!CanUseCustomTabs)
        {
            CustomTabs.Clear();
            SelectedCustomTabId = null;
        }
        
        // Raises CanExecuteChanged so bound controls re-query the delete command after
        // CanUseCustomTabs changes.
        DeleteCustomTabCommand.NotifyCanExecuteChanged();

        UpdateLayoutProperties();
        // Content is set last, once the tabs and layout reflect the new config.
        SetCurrentPageContentForSelectedTab();
    }

    /// <summary>
    /// A null or unknown type string reaches the discard arm and becomes TagBasedMetric.
    /// </summary>
    private static DashboardItemType MapToDashboardItemType(string type) => type switch
    {
        "Progress" => DashboardItemType.Progress,
        "RingsPerDay" => DashboardItemType.RingsPerDay,
        "RingBuildingTime" => DashboardItemType.RingBuildingTime,
        "Separator" => DashboardItemType.Separator,
        "TagBasedMetric" => DashboardItemType.TagBasedMetric,
        _ => DashboardItemType.TagBasedMetric
    };

    /// <summary>
    /// Translates backend tab type names; "CardsTab" maps to Downtime. On false, the out values
    /// hold PROJECT placeholders, and callers ignore them.
    /// </summary>
    private static bool TryMapTabType(string type, out DashboardTab dashboardTab, out TabType tabType)
    {
        switch (type)
        {
            case "ProjectOverview":
                dashboardTab = DashboardTab.Project;
                tabType = TabType.PROJECT;
                return true;
            case "ProductionCharts":
                dashboardTab = DashboardTab.Production;
                tabType = TabType.PRODUCTION;
                return true;
            case "CardsTab":
                dashboardTab = DashboardTab.Downtime;
                tabType = TabType.DOWNTIME;
                return true;
            case "Errors":
                dashboardTab = DashboardTab.Errors;
                tabType = TabType.ERRORS;
                return true;
            case "Custom":
                dashboardTab = DashboardTab.Custom;
                tabType = TabType.CUSTOM;
                return true;
            default:
                dashboardTab = DashboardTab.Project;
                tabType = TabType.PROJECT;
                return false;
        }
    }

    /// <summary>
    /// Rebuilds CustomTabs from the service. It clears the list first and stops with it empty when
    /// custom tabs are disabled. Only active tabs are kept, and when two configs share an id the
    /// first one wins. Errors are logged, which can leave the list partly filled.
    /// </summary>
    private async Task LoadCustomTabsAsync() // Nieuwe custom tabs     
    {
        try
        {
            IsLoadingCustomTabs = true;
            CustomTabs.Clear();

            if (!CanUseCustomTabs)
            {
                UpdateTabSelection();
                return;
            }

            var customTabs = await _customTabService.GetCustomTabsAsync();
            var activeTabs = customTabs.Where(t => t.IsActive).ToList();
            
            foreach (var tabConfig in activeTabs)
            {
                var tabItem = CreateCustomTabItem(tabConfig);
                
                if (CustomTabs.Any(t => t.CustomTabId == tabItem.CustomTabId)) continue;
                
                CustomTabs.Add(tabItem);
            }
            
            UpdateTabSelection();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading custom tabs");
        }
        finally
        {
            IsLoadingCustomTabs = false;
        }
    }

    /// <summary>
    /// Accepts a template for the selected machine, reloads the custom tabs and selects the new tab
    /// if it appears. The inner LoadCustomTabsAsync clears the loading flag itself, and the finally
    /// block clears it again.
    /// </summary>
    public async Task AcceptSharedTemplateAsync(int templateId)
    {
        try
        {
            var machineCode = _projectMachineContext.SelectedMachineCode;
            if (string.IsNullOrEmpty(machineCode))
            {
                _logger.LogWarning("Cannot accept shared template: no machine selected");
                return;
            }

            IsLoadingCustomTabs = true;
            // Invalidated before the accept so that the following LoadCustomTabsAsync reads fresh
            // configs rather than a cached list.
            _customTabService.InvalidateCache();

            var newTabConfig = await _dashboardService.AcceptSharedTemplateAsync(machineCode, templateId.ToString());
            if (newTabConfig != null)
            {
                await LoadCustomTabsAsync();

                var newTabItem = CustomTabs.FirstOrDefault(t => t.CustomTabId == newTabConfig.Id);
                if (newTabItem != null)
                {
                    // Passes the id string; SelectTabAsync looks string ids up in CustomTabs.
                    await SelectTabAsync(newTabItem.CustomTabId);
                }

                _logger.LogInformation("Accepted shared template {TemplateId}", templateId);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error accepting shared template {TemplateId}", templateId);
        }
        finally
        {
            IsLoadingCustomTabs = false;
        }
    }

    /// <summary>
    /// The same command instances serve every custom tab; they act on whichever TabItemViewModel is
    /// passed to them as the parameter.
    /// </summary>
    private TabItemViewModel CreateCustomTabItem(CustomTabConfiguration configuration)
    {
        var tabItem = new TabItemViewModel(configuration)
        {
            SelectTabCommand = SelectTabCommand,
            RenameCommand = RenameCustomTabCommand,
            DuplicateCommand = DuplicateCustomTabCommand,
            DeleteCommand = DeleteCustomTabCommand,
            ShareCommand = ShareCustomTabCommand
        };

        ApplyContextMenuTexts(tabItem);

        return tabItem;
    }

    /// <summary>
    /// Called at creation and on every language change, so the context menu labels follow the
    /// current language.
    /// </summary>
    private void ApplyContextMenuTexts(TabItemViewModel tabItem)
    {
        tabItem.RenameMenuText = _languageService.GetAppText("Rename", "Rename");
        tabItem.DuplicateMenuText = _languageService.GetAppText("Duplicate", "Duplicate");
        tabItem.ShareMenuText = _languageService.GetAppText("Share", "Share");
        tabItem.DeleteMenuText = _languageService.GetAppText("Delete Page", "Delete");
    }

    /// <summary>
    /// Default window runs from midnight seven days ago to two hours before now. For example, at
    /// 14:00 the end is today at 12:00, and at 01:00 it is yesterday at 23:00. The flag keeps the
    /// time writes from triggering validation.
    /// </summary>
    private void InitializeDefaultValues()
    {
        _isUpdatingDateTime = true;
        
        FromDate = DateTime.Today.AddDays(-7);
        var defaultToDate = DateTime.Now.AddHours(-2);
        ToDate = defaultToDate.Date;
        ToTime = defaultToDate.TimeOfDay;
        
        // FromDate comes from DateTime.Today, so this time of day is zero.
        FromTime = FromDate.TimeOfDay;
        ShowCustomGraphSidebarContent = false;
        
        _isUpdatingDateTime = false;
    }

    /// <summary>
    /// Rebuilds Machines from the context. SelectedMachine is a new TBM built from the context's
    /// selected machine rather than one of the list entries, so a reference comparison with the
    /// list does not match it.
    /// </summary>
    public async Task InitializeMachines()
    {
        var machineConfigs = _projectMachineContext.AvailableMachines;

        Machines.Clear();
        foreach (var config in machineConfigs)
        {
            Machines.Add(CreateTbmFromDto(config));
        }

        SelectedMachine = CreateTbmFromDto(_projectMachineContext.SelectedMachine);
        ApplyAverageValues(SelectedMachine);
    }

    /// <summary>
    /// Null names fall back from DisplayName to MachineCode to an empty string, and a missing
    /// TagConfiguration becomes an empty one.
    /// </summary>
    private static TBM CreateTbmFromDto(MachineConfigDto dto) => new TBM
    {
        Id              = dto.Id.ToString(),
        Name            = dto.DisplayName ?? dto.MachineCode ?? "",
        Code            = dto.MachineCode ?? "",
        Type            = dto.Type,
        ProjectId       = dto.ProjectId.ToString(),
        Description     = dto.Description ?? "",
        DisplayName     = dto.DisplayName ?? dto.MachineCode ?? "",
        IsActive        = dto.IsActive,
        RingTotal       = dto.RingTotal,
        RingLength      = dto.RingLength,
        TunnelLength    = dto.TunnelLength,
        TagConfiguration = dto.TagConfiguration ?? new SellaTra.Presentation.Models.Configuration.TagConfiguration(),
        MachineTypeName  = dto.MachineTypeName
    };

    /// <summary>
    /// Loads filters first, then data. An overlapping call is dropped instead of waited on, and
    /// while the flag is set UpdateFilterRangesAsync returns at once, so property writes during
    /// initialization start no range fetch.
    /// </summary>
    public async Task InitializeAsync()
    {
        if (_isInitializing)
            return;

        _isInitializing = true;
        try
        {
            await LoadFiltersAsync();
            await LoadDataAsync(false);
        }
        finally
        {
            _isInitializing = false;
        }
    }

    /// <summary>
    /// Shifts load first, because selecting a shift can write the times; the ranges for the
    /// resulting window and the totals follow. Errors are logged and swallowed, so data loading
    /// still runs afterwards.
    /// </summary>
    private async Task LoadFiltersAsync()
    {
        IsFilterLoading = true;
        try
        {
            await LoadShiftsAsync();
            await LoadInitialFilterRanges();
            UpdateTotalSummaries();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while loading filters.");
        }
        finally
        {
            IsFilterLoading = false;
        }
    }

    /// <summary>
    /// Marks the allowed built-in pages as loading, then starts the shared analysis, the errors
    /// load and the averages in parallel. When the analysis arrives, page loading starts without
    /// being awaited. After errors and averages finish, the analysis supplies the ring building
    /// time. forceReload bypasses the analysis cache.
    /// </summary>
    private async Task LoadDataAsync(bool forceReload)
    {
        IsDataLoading = true;
        try
        {
            // The filters are captured once; property changes during the awaits below do not
            // affect the averages query.
            var filters = CreateFilterData();
            // Reset project, production, downtime en errors weergave als ze data aan het inladen zijn
            if (IsDashboardTabAllowed(TabType.PROJECT)) GetProjectOverviewViewModel().IsPageLoading = true;
            if (IsDashboardTabAllowed(TabType.PRODUCTION)) GetProductionViewModel().IsPageLoading = true;
            if (IsDashboardTabAllowed(TabType.DOWNTIME)) GetDowntimeViewModel().IsPageLoading = true;
            if (IsDashboardTabAllowed(TabType.ERRORS)) GetErrorsViewModel().IsPageLoading = true;

            var analysisTask = LoadSharedAnalysisAsync(forceReload); //Gedeelde analyse van project, production, downtime en errors
            var errorsTask = IsDashboardTabAllowed(TabType.ERRORS) ? LoadErrorsDataAsync() : Task.CompletedTask; // Errors laden buiten analyse om
            var averageValuesTask = LoadAverageValuesAsync(filters);

            await analysisTask;

            // Not awaited, so pages fill in while errors and averages are still loading.
            if (_sharedAnalysis != null)
                _ = LoadAllPageContentAsync(forceReload);

            await Task.WhenAll(errorsTask, averageValuesTask).ConfigureAwait(true);

            if (_sharedAnalysis != null)
            {
                var ringBuildingTime = _sharedAnalysis.CalculateRingBuildingTime();
                // Overwrites any backend value under this key. If LoadAverageValuesAsync failed
                // and emptied the lookup, this single entry makes the lookup non-empty, so
                // UpdateItemValues runs and the tag metrics show "_".
                _averageValueLookup[$"type:{DashboardItemType.RingBuildingTime}"] = ringBuildingTime;
                await UpdateItemValues();
            }
        }
        finally
        {
            IsDataLoading = false;
            // Also clears the page loading flag that a tab selection may have set.
            IsPageContentLoading = false;
        }
    }

    /// <summary>
    /// Fetches the averages for the filter window and replaces the whole lookup. On failure the
    /// lookup is cleared, and UpdateItemValues does nothing until some key is added.
    /// </summary>
    private async Task LoadAverageValuesAsync(FilterData filters)
    {
        IsDataLoading = true;
        try
        {
            // DateRange already holds date plus time, so .Date drops the time before TimeRange is
            // added. For example, a start of 06:30 with TimeRange 06:30 gives 06:30, not 13:00.
            var startDateTime = filters.DateRange.From.Date.Add(filters.TimeRange.From);
            var endDateTime = filters.DateRange.To.Date.Add(filters.TimeRange.To);
            var averageValues = await _dashboardService.GetAverageValuesListAsync(startDateTime, endDateTime);
            _averageValueLookup = BuildAverageValueLookup(averageValues);
            await UpdateItemValues();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while loading average values data.");
            _averageValueLookup.Clear();
        }
        finally
        {
            IsDataLoading = false;
        }
    }

    /// <summary>
    /// A tag metric with a tag id is keyed "tag:&lt;id&gt;"; anything else, including a tag metric
    /// without an id, is keyed "type:&lt;name&gt;", for example "type:Progress". A later duplicate
    /// overwrites an earlier one, and a null list gives an empty lookup.
    /// </summary>
    private static Dictionary<string, double?> BuildAverageValueLookup(List<AverageValueDto>? averageValues)
    {
        var lookup = new Dictionary<string, double?>(StringComparer.OrdinalIgnoreCase);

        foreach (var value in averageValues ?? new List<AverageValueDto>())
        {
            var key = (DashboardItemType)value.ItemType == DashboardItemType.TagBasedMetric && value.TagId.HasValue
                ? $"tag:{value.TagId.Value}"
                : $"type:{(DashboardItemType)value.ItemType}";

            lookup[key] = value.Value;
        }

        return lookup;
    }

    /// <summary>
    /// For SMAT projects only the ids "full" and "custom" pass, in any letter case. With an empty
    /// list SelectedShift is not changed, and selecting a shift fires OnSelectedShiftChanged.
    /// </summary>
    private async Task LoadShiftsAsync()
    {
        var shifts = await _dashboardService.GetShiftsAsync();
        Shifts.Clear();
        foreach (var shift in shifts)
        {
            if (IsSmatProject)
            {
                if(shift.Id?.ToLower() != "full" && shift.Id?.ToLower() != "custom") continue;
                Shifts.Add(shift);
            }
            else Shifts.Add(shift);
        }
        
        if (Shifts.Any())
        {
            var customShift = Shifts.FirstOrDefault(s => s.Id?.ToLower() == "custom");
            // The custom shift keeps the current times, so preferring it leaves the default window
            // from InitializeDefaultValues intact.
            SelectedShift = customShift ?? Shifts.First();
        }
    }

    /// <summary>
    /// Keyed the same way as the Date case in UpdateFilterRangesAsync, so a later date sync for the
    /// same window reuses this result.
    /// </summary>
    private async Task LoadInitialFilterRanges()
    {
        var cacheKey = $"date_{CurrentStartDateTime.Ticks}_{CurrentEndDateTime.Ticks}";
        var ranges = await GetRangesFromCacheOrService(cacheKey,
            () => _filterSyncService.UpdateRangesFromDateAsync(_projectMachineContext.SelectedMachineCode,
                CurrentStartDateTime, CurrentEndDateTime));

        if (ranges != null)
            UpdateFilterProperties(ranges);
    }

    /// <summary>
    /// Fetches only once unless forced, then pushes the analysis into every existing custom tab
    /// view model, including the "default" one.
    /// </summary>
    private async Task LoadSharedAnalysisAsync(bool forceReload = false)
    {
        if (_analysisLoaded && !forceReload)
            return;

        IsAnalysisLoading = true;
        try
        {
            _sharedAnalysis = await GetCachedAnalysisAsync(forceReload);
            _analysisLoaded = true;

            foreach (var (_, custom) in _customTabViewModels)
            {
                custom.SetSharedAnalysis(_sharedAnalysis);
            }
        }
        finally
        {
            IsAnalysisLoading = false;
        }
    }

    /// <summary>
    /// Runs the errors filter command with the current filters inside Task.Run, then clears the
    /// errors page loading flag even if that throws.
    /// </summary>
    private async Task LoadErrorsDataAsync()
    {
        try
        {
            await Task.Run(() =>
            {
                GetErrorsViewModel().UpdateDataWithFilterCommand.Execute(CreateFilterData());
            });
        }
        finally
        {
            GetErrorsViewModel().IsPageLoading = false;
        }
    }

    /// <summary>
    /// Without the shared analysis nothing loads. Project, production and downtime load in
    /// parallel, errors are handled by LoadErrorsDataAsync, and the selected tab's content is set
    /// once all of them finish.
    /// </summary>
    private async Task LoadAllPageContentAsync(bool forceReload = false)
    {
        if (_sharedAnalysis == null) return;

        if (CanUseCustomTabs)
        {
            foreach (var (_, custom) in _customTabViewModels)
            {
                custom.SetSharedAnalysis(_sharedAnalysis);
            }
        }

        var loadingTasks = new List<Task>();

        if (IsDashboardTabAllowed(TabType.PROJECT))
            loadingTasks.Add(LoadProjectOverviewContentAsync(forceReload));

        if (IsDashboardTabAllowed(TabType.PRODUCTION))
            loadingTasks.Add(LoadProductionContent(forceReload));

        if (IsDashboardTabAllowed(TabType.DOWNTIME))
            loadingTasks.Add(LoadDowntimeContentAsync(forceReload));

        await Task.WhenAll(loadingTasks);
        SetCurrentPageContentForSelectedTab();
    }

    /// <summary>
    /// The window is set before loading so the view model works on the same range as the shared
    /// analysis.
    /// </summary>
    private async Task LoadProjectOverviewContentAsync(bool forceReload)
    {
        IsProjectOverviewLoading = true;
        try
        {
            GetProjectOverviewViewModel().StartDate = CurrentStartDateTime;
            GetProjectOverviewViewModel().EndDate = CurrentEndDateTime;
            await GetProjectOverviewViewModel().LoadDataWithAnalysisAsync(_sharedAnalysis, forceReload);
        }
        finally
        {
            IsProjectOverviewLoading = false;
            GetProjectOverviewViewModel().IsPageLoading = false;
        }
    }

    /// <summary>
    /// Chart loading and an analysis fetch run in parallel, and the analysis is applied only after
    /// the charts are in. A null analysis skips that step. The finally block makes the
    /// open-in-new-window command re-query its state.
    /// </summary>
    private async Task LoadProductionContent(bool forceReload)
    {
        IsProductionLoading = true;
        try
        {
            var productionVm = GetProductionViewModel();
            productionVm.SetDateRange(CurrentStartDateTime, CurrentEndDateTime);
            var chartsTask = productionVm.LoadChartDataAsync(CurrentStartDateTime, CurrentEndDateTime, forceReload);
            // Uses the same key as the shared analysis, so without forceReload an unchanged window
            // returns the cached object; with forceReload it fetches again.
            var analysisTask = GetCachedAnalysisAsync(forceReload);
            await chartsTask;
            var analysis = await analysisTask;
            if (analysis != null)
            {
                await productionVm.SetTimelineAnalysisAsync(analysis);
            }

            GetProductionViewModel().SyncGraphsWindowData();
        }
        finally
        {
            IsProductionLoading = false;
            GetProductionViewModel().IsPageLoading = false;
            GetProductionViewModel().OpenGraphsInNewWindowCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// Sets the downtime window before loading with the shared analysis, mirroring the project
    /// overview.
    /// </summary>
    private async Task LoadDowntimeContentAsync(bool forceReload)
    {
        IsDowntimeLoading = true;
        try
        {
            GetDowntimeViewModel().StartDate = CurrentStartDateTime;
            GetDowntimeViewModel().EndDate = CurrentEndDateTime;
            await GetDowntimeViewModel().LoadDataWithAnalysisAsync(_sharedAnalysis, forceReload);
        }
        finally
        {
            IsDowntimeLoading = false;
            GetDowntimeViewModel().IsPageLoading = false;
        }
    }

    /// <summary>
    /// The custom shift keeps the times the user entered. Both times are set before one validation
    /// pass, so the range fetch that pass starts sees the whole shift (a pass after the start time
    /// alone would fetch the old end time and write it back). The flag only blocks re-entry into
    /// this method.
    /// </summary>
    private void UpdateTimesFromShift()
    {
        if (SelectedShift == null || _isUpdatingTimes) return;
        // The custom shift returns here, before any write.
        if (string.Equals(SelectedShift.Id, "custom", StringComparison.OrdinalIgnoreCase)) return;

        _isUpdatingTimes = true;
        _isUpdatingDateTime = true;
        try
        {
            FromTime = SelectedShift.StartTime;
            ToTime = SelectedShift.EndTime;
        }
        finally
        {
            _isUpdatingDateTime = false;
            _isUpdatingTimes = false;
        }

        UpdateAndValidateDateTimeFilters();
    }

    // Wordt uitgevoerd als gebruiker op refresh drukt
    [RelayCommand]
    private async Task RefreshDataAsync()
    {
        // Skips rather than queues. The state is checked again after each await, because a reload
        // or disposal may start in between. Steps: synchronize ranges, update totals, push the
        // window to custom tabs, then run a forced data load.
        if (IsReloadingOrDisposed || !await _refreshSemaphore.WaitAsync(0)) return;
        try
        {
            if (IsReloadingOrDisposed) return;

            await UpdateFilterRangesAsync();
            if (IsReloadingOrDisposed) return;

            UpdateTotalSummaries();

            foreach (var (_, custom) in _customTabViewModels)
            {
                // Uses FromDate.Date, so a time part stored in FromDate is ignored; with dates
                // kept at midnight this equals CurrentStartDateTime.
                custom.ApplyDateRangeToCustomTab(FromDate.Date + FromTime, ToDate.Date + ToTime);
            }

            if (IsReloadingOrDisposed) return;
            // Forced, so the analysis and pages are fetched again even for an unchanged window.
            await LoadDataAsync(true);
        }
        finally
        {
            _refreshSemaphore.Release();
        }
    }
    
    /// <summary>
    /// Reloads each allowed page one after another using a single analysis fetch, which may be
    /// null. Errors receive a tuple of filters and forceReload, the same shape
    /// LoadErrorsContentAsync uses for a forced reload.
    /// </summary>
    [RelayCommand]
    private async Task RefreshAllViewModelsAsync(bool forceReload = false)
    {
        var filters = CreateFilterData();
        var analysis = await GetCachedAnalysisAsync(forceReload);
        
        if (IsDashboardTabAllowed(TabType.PROJECT))
        {
            var projectViewModel = GetProjectOverviewViewModel();
            projectViewModel.IsPageLoading = true;
            projectViewModel.StartDate = CurrentStartDateTime;
            projectViewModel.EndDate = CurrentEndDateTime;
            await projectViewModel.LoadDataWithAnalysisAsync(analysis, forceReload);
            projectViewModel.IsPageLoading = false;
        }
        
        if (IsDashboardTabAllowed(TabType.PRODUCTION))
        {
            var productionViewModel = GetProductionViewModel();
            productionViewModel.IsPageLoading = true;
            await productionViewModel.LoadDataAsync(CurrentStartDateTime, CurrentEndDateTime, analysis, forceReload);
            productionViewModel.IsPageLoading = false;
            productionViewModel.OpenGraphsInNewWindowCommand.NotifyCanExecuteChanged();
        }

        if (IsDashboardTabAllowed(TabType.DOWNTIME))
        {
            var downtimeViewModel = GetDowntimeViewModel();
            downtimeViewModel.IsPageLoading = true;
            await downtimeViewModel.LoadDataWithAnalysisAsync(analysis, forceReload);
            downtimeViewModel.IsPageLoading = false;
        }

        if (IsDashboardTabAllowed(TabType.ERRORS))
        {
            // Execute starts the command without this method waiting for it.
            GetErrorsViewModel().UpdateDataWithFilterCommand.Execute(new Tuple<FilterData, bool>(filters, forceReload));
        }
    }

    /// <summary>
    /// Accepts a TabItemViewModel, or a string that is either a custom tab id or a TabType name.
    /// Custom selection sets the type and id, refreshes layout so the sidebar becomes the settings
    /// panel, then loads the tab. Built-in selection refuses tabs that are not allowed and loads
    /// them under the page loading flag.
    /// </summary>
    [RelayCommand]
    private async Task SelectTabAsync(object parameter)
    {
        if (parameter is TabItemViewModel tabItem)
        {
            if (tabItem.IsCustomTab && !string.IsNullOrEmpty(tabItem.CustomTabId))
            {
                if (!CanUseCustomTabs) return;

                // SelectedTab is set first, and its change hook runs layout with the old
                // SelectedCustomTabId, so layout is refreshed again after the id is set.
                SelectedTab = TabType.CUSTOM;
                SelectedCustomTabId = tabItem.CustomTabId;
                UpdateLayoutProperties();
                UpdateTabSelection();
                CurrentPageContent = await LoadCustomGraphContentAsync(tabItem.CustomTabId, false);
            }
            else if (!tabItem.IsCustomTab && Enum.TryParse<TabType>(tabItem.TabType, out var tabType))
            {
                if (!IsDashboardTabAllowed(tabType)) return;

                // No explicit layout call is needed here: the change hook already ran it, and the
                // sidebar only needs SelectedTab to not be CUSTOM.
                SelectedTab = tabType;
                SelectedCustomTabId = null;
                UpdateTabSelection();
                IsPageContentLoading = true;
                try
                {
                    await LoadPageContentAsync();
                }
                finally
                {
                    IsPageContentLoading = false;
                }
            }
        }
        else if (parameter is string tabNameOrId)
        {
            // Only CustomTabs is searched, so built-in names fall through to enum parsing.
            // Enum.TryParse is case-sensitive here, so "project" fails, and numeric text such as
            // "1" parses to PRODUCTION.
            var customTabItem = CustomTabs.FirstOrDefault(t => t.IsCustomTab && t.CustomTabId == tabNameOrId);
            if (customTabItem != null)
            {
                if (!CanUseCustomTabs) return;

                SelectedTab = TabType.CUSTOM;
                SelectedCustomTabId = customTabItem.CustomTabId;
                UpdateLayoutProperties();
                UpdateTabSelection();
                CurrentPageContent = await LoadCustomGraphContentAsync(customTabItem.CustomTabId, false);
            }
            else if (Enum.TryParse<TabType>(tabNameOrId, out var tabType))
            {
                if (!IsDashboardTabAllowed(tabType)) return;

                SelectedTab = tabType;
                SelectedCustomTabId = null;
                UpdateTabSelection();
                IsPageContentLoading = true;
                try
                {
                    await LoadPageContentAsync();
                }
                finally
                {
                    IsPageContentLoading = false;
                }
            }
        }
    }

    /// <summary>
    /// Shifts both dates by the window's whole days and keeps the times. For example, a window of 7
    /// days 6 hours moves by 7 days. A window shorter than a day gives 0 and nothing happens, and
    /// unknown direction strings also do nothing.
    /// </summary>
    [RelayCommand]
    private async Task NavigateDateAsync(string direction)
    {
        var duration = CurrentEndDateTime - CurrentStartDateTime;
        int daysToAdd = direction switch
        {
            "previous" => -duration.Days,
            "next" => duration.Days,
            _ => 0
        };

        if (daysToAdd != 0)
        {
            // The date hooks record Date as the last filter and drop the analysis cache, so the
            // refresh synchronizes by date.
            FromDate = FromDate.AddDays(daysToAdd);
            ToDate = ToDate.AddDays(daysToAdd);
            await RefreshDataAsync();
        }
    }

    /// <summary>
    /// Creates a config with a new Guid, one line graph without tags and two default axes. It saves
    /// the config and continues with the returned object, because the service's result is what gets
    /// added and selected.
    /// </summary>
    [RelayCommand]
    private async Task AddCustomTabAsync(string title)
    {
        try
        {
            if (!CanUseCustomTabs) return;

            if (string.IsNullOrWhiteSpace(title))
            {
                _logger.LogWarning("Custom tab title cannot be empty");
                return;
            }

            // Create a new custom tab configuration
            var newTabConfig = new CustomTabConfiguration
            {
                Id = Guid.NewGuid().ToString(),
                Title = title,
                Graphs = new List<GraphConfiguration>
                {
                    new GraphConfiguration
                    {
                        Id = Guid.NewGuid().ToString(),
                        Title = "Graph 1",
                        GraphType = "Line",
                        TimeRange = "Last24Hours",
                        TagIds = new List<int>(),
                        AxisConfigurations = new List<AxisConfigurationDto>
                        {
                            new AxisConfigurationDto { Id = "left", DisplayName = "Y-Axis Left", Position = "Start", IsDefault = true },
                            new AxisConfigurationDto { Id = "right", DisplayName = "Y-Axis Right", Position = "End", IsDefault = true }
                        }
                    }
                }
            };

            // Save the new tab to the service
            newTabConfig = await _customTabService.AddCustomTabAsync(newTabConfig);

            // Create and add the tab item
            var tabItem = CreateCustomTabItem(newTabConfig);
            // Added before selecting, because SelectTabAsync with a string looks the id up in
            // CustomTabs.
            CustomTabs.Add(tabItem);

            // Uses the id from the saved config, not the one generated above.
            await SelectTabAsync(newTabConfig.Id);
            _logger.LogInformation("Added custom tab with title: {Title}", title);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error adding custom tab with title: {Title}", title);
        }
    }

    /// <summary>
    /// Asks for confirmation with localized texts, with "&lt;&lt;Name&gt;&gt;" replaced by the tab
    /// header, then removes the tab from the list and from the service. A new selection is made
    /// only when the deleted tab was the selected one.
    /// </summary>
    [RelayCommand]
    private async Task DeleteCustomTabAsync(TabItemViewModel tabItem)
    {
        if (!CanUseCustomTabs || tabItem == null || !tabItem.IsCustomTab || string.IsNullOrWhiteSpace(tabItem.CustomTabId))
            return;

        try
        {
            var customTabId = tabItem.CustomTabId;
            var confirmed = await _dialogService.ConfirmAsync(
                _languageService.GetAppText(79) ?? "Delete",
                (_languageService.GetAppText(93) ?? "Delete <<Name>>?").Replace("<<Name>>", tabItem.Header),
                _languageService.GetAppText(79) ?? "Delete",
                _languageService.GetAppText(76) ?? "Cancel",
                new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#EBEBEB")),
                null,
                Avalonia.Media.Brushes.Black);

            if (!confirmed) return;

            var index = CustomTabs.IndexOf(tabItem);
            bool wasSelected = SelectedCustomTabId == customTabId;
            
            CustomTabs.Remove(tabItem);
            await _customTabService.RemoveCustomTabAsync(customTabId);

            _logger.LogInformation("Deleted custom tab: {Id}", customTabId);

            if (!wasSelected) return;

            if (CustomTabs.Count > 0)
            {
                // Picks the tab that moved into the same position, or the previous one when the
                // last tab was deleted. For example, deleting C from A, B, C leaves count 2, index
                // 2 is not below 2, so B at index 1 is selected.
                var newIndex = index < CustomTabs.Count ? index : index - 1;
                await SelectTabAsync(CustomTabs[newIndex]);
            }
            else
            {
                // InitializeTabs always puts at least one item into Tabs.
                await SelectTabAsync(Tabs[0]);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting custom tab");
        }
    }

    /// <summary>
    /// Rejects a blank title, an unchanged title, or a title that clashes case-insensitively with
    /// another custom tab's header. The saved config keeps the title as typed, while the header is
    /// upper-cased.
    /// </summary>
    [RelayCommand]
    private async Task RenameCustomTabAsync(TabItemViewModel tab)
    {
        if (!CanUseCustomTabs ||
            tab == null ||
            !tab.IsCustomTab ||
            string.IsNullOrWhiteSpace(tab.CustomTabId))
        {
            return;
        }

        try
        {
            var newTitle = await ShowCustomTabTitleDialogAsync(CustomTabDialogMode.Rename, tab.Header);
            if (string.IsNullOrWhiteSpace(newTitle)) return;
            // The comparison is ordinal, so after a rename has upper-cased a header to "SALES",
            // typing "Sales" passes this check and saves the new casing.
            if (string.Equals(tab.Header, newTitle, StringComparison.Ordinal)) return;
            if (CustomTabs.Any(existingTab => !ReferenceEquals(existingTab, tab) &&
                string.Equals(existingTab.Header, newTitle, StringComparison.OrdinalIgnoreCase)))
            {
                _logger.LogWarning("A custom tab with title {Title} already exists", newTitle);
                return;
            }

            var tabConfiguration = await _customTabService.GetCustomTabAsync(tab.CustomTabId);
            if (tabConfiguration == null)
            {
                _logger.LogWarning("Custom tab configuration {TabId} was not found", tab.CustomTabId);
                return;
            }

            tabConfiguration.Title = newTitle;
            await _customTabService.UpdateCustomTabAsync(tabConfiguration);
            tab.Header = newTitle.ToUpperInvariant();
            _logger.LogInformation("Renamed custom tab {TabId} to {Title}", tab.CustomTabId, newTitle);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error renaming custom tab {TabId}", tab?.CustomTabId);
        }
    }

    [RelayCommand]
    private async Task DuplicateCustomTabAsync(TabItemViewModel sourceTab)
    {
        if (!CanUseCustomTabs ||
            sourceTab == null ||
            !sourceTab.IsCustomTab ||
            string.IsNullOrWhiteSpace(sourceTab.CustomTabId))
        {
            return;
        }

        try
        {
            var tabConfiguration = await _customTabService.GetCustomTabAsync(sourceTab.CustomTabId);
            if (tabConfiguration == null)
            {
                _logger.LogWarning(
                    "Cannot duplicate custom tab because configuration {TabId} was not found",
                    sourceTab.CustomTabId);
                return;
            }

            // The JSON round trip makes an independent copy, so changing the ids and title below
            // leaves the fetched config untouched.
            var duplicate = DeepClone(tabConfiguration);
            duplicate.Id = Guid.NewGuid().ToString();
            duplicate.Title = CreateDuplicateTabTitle(tabConfiguration.Title);

            // Each graph gets a new id, so the copy shares no graph ids with its source.
            foreach (var graph in duplicate.Graphs)
            {
                graph.Id = Guid.NewGuid().ToString();
            }

            duplicate = await _customTabService.AddCustomTabAsync(duplicate);
            var duplicateTabItem = CreateCustomTabItem(duplicate);
            CustomTabs.Add(duplicateTabItem);
            await SelectTabAsync(duplicateTabItem);
            _logger.LogInformation(
                "Duplicated custom tab {SourceTabId} as {DuplicateTabId}",
                sourceTab.CustomTabId,
                duplicate.Id);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error duplicating custom tab {TabId}", sourceTab?.CustomTabId);
        }
    }

    /// <summary>
    /// Builds the dialog view model by hand and loads templates before showing the dialog modally
    /// over the main window. The outcome is either a new tab with the entered title or the chosen
    /// template being accepted; without a main window nothing is shown.
    /// </summary>
    [RelayCommand]
    private async Task ShowAddCustomTabDialogAsync()
    {
        try
        {
            if (!CanUseCustomTabs) return;

            var logger = _serviceProvider.GetRequiredService<ILogger<AddCustomTabPageDialogViewModel>>();
            var dialogViewModel = new AddCustomTabPageDialogViewModel(
                _dashboardService,
                _projectMachineContext,
                _languageService,
                logger);
            var dialog = new AddCustomTabPageDialog
            {
                DataContext = dialogViewModel
            };
            dialogViewModel.CloseRequested += (_, _) => dialog.Close();

            var mainWindow = GetMainWindow();
            if (mainWindow != null)
            {
                await dialogViewModel.LoadTemplatesCommand.ExecuteAsync(null);
                await dialog.ShowDialog<AddCustomTabPageDialogResult?>(mainWindow);

                if (dialogViewModel.Result == AddCustomTabPageDialogResult.CreateNew)
                {
                    await AddCustomTabAsync(dialogViewModel.NewTabTitle);
                }
                else if (dialogViewModel.Result == AddCustomTabPageDialogResult.UseTemplate &&
                         dialogViewModel.SelectedTemplate != null)
                {
                    await AcceptSharedTemplateAsync(dialogViewModel.SelectedTemplate.Id);
                }

                ShowAddCustomTabDialogCommand.NotifyCanExecuteChanged();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error showing add custom tab dialog");
        }
    }

    /// <summary>
    /// Fetches the tab config to give the dialog its title and id, and loads users before showing
    /// the dialog; the result is only logged.
    /// </summary>
    [RelayCommand]
    private async Task ShareCustomTabAsync(TabItemViewModel tabItem)
    {
        if (!CanUseCustomTabs || tabItem == null || !tabItem.IsCustomTab || string.IsNullOrWhiteSpace(tabItem.CustomTabId))
        {
            _logger.LogWarning("Cannot share: no custom tab specified");
            return;
        }

        try
        {
            var tabConfiguration = await _customTabService.GetCustomTabAsync(tabItem.CustomTabId);
            if (tabConfiguration == null)
            {
                _logger.LogWarning("Cannot share: custom tab {TabId} not found", tabItem.CustomTabId);
                return;
            }

            // Open share dialog
            var logger = _serviceProvider.GetRequiredService<ILogger<ShareGraphDialogViewModel>>();
            var dialogViewModel = new ShareGraphDialogViewModel(
                _dashboardService,
                _projectMachineContext,
                _languageService,
                logger,
                tabConfiguration.Title,
                tabConfiguration.Id);
            var dialog = new ShareGraphDialog
            {
                DataContext = dialogViewModel
            };
            dialogViewModel.CloseRequested += (_, _) => dialog.Close();

            if (GetMainWindow() is { } mainWindow)
            {
                await dialogViewModel.LoadUsersCommand.ExecuteAsync(null);
                await dialog.ShowDialog<ShareGraphDialogResult?>(mainWindow);

                if (dialogViewModel.Result == ShareGraphDialogResult.Shared)
                {
                    _logger.LogInformation("Custom tab {TabId} shared successfully", tabItem.CustomTabId);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error sharing custom tab {TabId}", tabItem.CustomTabId);
        }
    }

    /// <summary>
    /// Prefers a Window registered in the service container, then the desktop lifetime's main
    /// window; it returns null otherwise, and callers then show no dialog.
    /// </summary>
    private Window? GetMainWindow()
    {
        if (_serviceProvider.GetService(typeof(Window)) is Window serviceWindow)
        {
            return serviceWindow;
        }

        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            return desktop.MainWindow;
        }

        return null;
    }

    /// <summary>
    /// Called from the timer post without being awaited; exceptions are caught and logged so they
    /// do not escape the async void method.
    /// </summary>
    private async void UpdateModeAsync()
    {
        try
        {
            var machineCode = _projectMachineContext.SelectedMachineCode;
            CurrentMode = await _serverStatusService.GetCurrentModeAsync(machineCode);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating current mode");
        }
    }

    /// <summary>
    /// Does nothing while the lookup is empty. Backend values win, and the per-day rates computed
    /// from the totals are only fallbacks. For example, 168 hours is 7 days, so 70 rings gives
    /// "10.00" rings per day and 84 meters gives "12.00" for Progress. Ring building time falls
    /// back to "_", and separators keep their text.
    /// </summary>
    private async Task UpdateItemValues()
    {
        if (_averageValueLookup.Count == 0) return;

        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
        {
            var totalDays = TotalHoursValue > 0 ? TotalHoursValue / 24 : 0;
            var ringsPerDay = totalDays > 0 ? TotalRingsValue / totalDays : 0;
            var metersPerDay = totalDays > 0 ? TotalMetersValue / totalDays : 0;

            var numberFormat = NumberFormat;
            numberFormat.NumberGroupSeparator = " ";

            foreach (var item in Items)
            {
                item.BotText = item.ItemType switch
                {
                    DashboardItemType.Progress => GetAverageMetricValue(DashboardItemType.Progress, metersPerDay.ToString("F2", numberFormat)),
                    DashboardItemType.RingsPerDay => GetAverageMetricValue(DashboardItemType.RingsPerDay, ringsPerDay.ToString("F2", numberFormat)),
                    DashboardItemType.RingBuildingTime => GetAverageMetricValue(DashboardItemType.RingBuildingTime, "_"),
                    DashboardItemType.TagBasedMetric => GetTagMetricValue(item.TagId),
                    DashboardItemType.Separator => item.BotText,
                    _ => "_"
                };
            }
        });
    }

    /// <summary>
    /// Returns "_" when the tag key is missing or its value is null.
    /// </summary>
    private string GetTagMetricValue(int tagId)
    {
        var key = $"tag:{tagId}";
        return _averageValueLookup.TryGetValue(key, out var value) && value.HasValue
            ? FormatMetricValue(value.Value, "F2")
            : "_";
    }

    /// <summary>
    /// Returns the caller's fallback when the type key is missing or null.
    /// </summary>
    private string GetAverageMetricValue(DashboardItemType itemType, string fallback)
    {
        var key = $"type:{itemType}";
        return _averageValueLookup.TryGetValue(key, out var value) && value.HasValue
            ? FormatMetricValue(value.Value, "F2")
            : fallback;
    }

    private string FormatMetricValue(double value, string formatString)
    {
        var numberFormat = NumberFormat;
        numberFormat.NumberGroupSeparator = " ";
        return value.ToString(formatString, numberFormat);
    }

    /// <summary>
    /// The DateRange carries full start and end date-times, while the TimeRange repeats only the
    /// times.
    /// </summary>
    private FilterData CreateFilterData()
    {
        return new FilterData(
            SelectedMachine,
            new DateRange(CurrentStartDateTime, CurrentEndDateTime),
            SelectedShift,
            new TimeRange(FromTime, ToTime),
            FromRings,
            ToRings,
            FromChainage,
            ToChainage,
            FromStrokes,
            ToStrokes
        );
    }

    /// <summary>
    /// Hours become 0 when the end lies before the start. Rings and meters use absolute
    /// differences, so reversed bounds still give a positive total; for example, from ring 120 to
    /// ring 100 gives 20.
    /// </summary>
    private void UpdateTotalSummaries()
    {
        TotalHoursValue = CurrentEndDateTime >= CurrentStartDateTime
            ? (CurrentEndDateTime - CurrentStartDateTime).TotalHours
            : 0;
        TotalRingsValue = Math.Abs(ToRings - FromRings);
        TotalMetersValue = Math.Abs(ToChainage - FromChainage);

        TotalShifts = $"{CalculateShiftCount()} shifts";
        TotalStrokes = $"{Math.Abs(ToStrokes - FromStrokes)} strokes";

        _logger.LogDebug(
            "Totals summary: CurrentStart={Start:o}, CurrentEnd={End:o}, TotalHoursValue={Hours}",
            CurrentStartDateTime,
            CurrentEndDateTime,
            TotalHoursValue);
    }

    private int CalculateShiftCount()
    {
        return 50;
    }

    /// <summary>
    /// Multiplies by a fixed 1.8 m per ring; for example, 10 rings gives 18 m.
    /// </summary>
    private double CalculateProgressPerDay(double averageValuesRings)
    {
        const double metersPerRing = 1.8;
        return averageValuesRings * metersPerRing;
    }

    // To also verify if Average Values are shown on this project that we are connecting to
    private void ApplyAverageValues(TBM machine)
    {
        // Only an explicit false hides the sidebar; null or true leave ShowSideBar unchanged, and
        // nothing here sets it back to true.
        if (machine != null)
        {
            if (machine.ShowAverageValues != null && !(bool)machine.ShowAverageValues)
            {
                ShowSideBar = false;
                UpdateLayoutProperties();
            }
        }
    }

    /// <summary>
    /// Takes the tabs from the machine's own list, falling back to the defaults when that list is
    /// null or empty, and drops repeats while keeping the first. Unlike ApplyDashboardConfigToTabs,
    /// CanUseCustomTabs here follows whether Custom is in the list.
    /// </summary>
    private void ApplyDashboardTabs(TBM machine)
    {
        _allowedDashboardTabs.Clear();
        _orderedDashboardTabs.Clear();

        var configuredTabs = machine?.DashboardTabs;
        IEnumerable<DashboardTab> tabsToApply = configuredTabs?.Count > 0
            ? configuredTabs
            : DefaultDashboardTabs;

        foreach (var dashboardTab in tabsToApply)
        {
            if (_allowedDashboardTabs.Add(dashboardTab))
            {
                _orderedDashboardTabs.Add(dashboardTab);
            }
        }

        CanUseCustomTabs = _allowedDashboardTabs.Contains(DashboardTab.Custom);
        InitializeTabs();

        if (!CanUseCustomTabs)
        {
            CustomTabs.Clear();
            SelectedCustomTabId = null;
        }

        UpdateLayoutProperties();
        SetCurrentPageContentForSelectedTab();
    }

    /// <summary>
    /// CUSTOM counts as allowed only when Custom is in the set.
    /// </summary>
    private bool IsDashboardTabAllowed(TabType tabType)
    {
        return TryMapDashboardTab(tabType, out var dashboardTab) &&
            _allowedDashboardTabs.Contains(dashboardTab);
    }

    /// <summary>
    /// The default branch is reached only by values outside the enum, such as cast integers.
    /// </summary>
    private static bool TryMapDashboardTab(TabType tabType, out DashboardTab dashboardTab)
    {
        switch (tabType)
        {
            case TabType.PROJECT:
                dashboardTab = DashboardTab.Project;
                return true;
            case TabType.PRODUCTION:
                dashboardTab = DashboardTab.Production;
                return true;
            case TabType.DOWNTIME:
                dashboardTab = DashboardTab.Downtime;
                return true;
            case TabType.ERRORS:
                dashboardTab = DashboardTab.Errors;
                return true;
            case TabType.CUSTOM:
                dashboardTab = DashboardTab.Custom;
                return true;
            default:
                dashboardTab = DashboardTab.Project;
                return false;
        }
    }

    /// <summary>
    /// Keeps CUSTOM while custom tabs are allowed, even with a null SelectedCustomTabId; otherwise
    /// it moves to the first built-in tab, and nothing changes if Tabs is empty.
    /// </summary>
    private void SelectFirstAvailableTabIfCurrentIsDisabled()
    {
        if (SelectedTab == TabType.CUSTOM && CanUseCustomTabs) return;
        if (IsDashboardTabAllowed(SelectedTab)) return;

        var firstTab = Tabs.FirstOrDefault();
        if (firstTab != null &&
            Enum.TryParse<TabType>(firstTab.TabType, out var parsedTab))
        {
            SelectedTab = parsedTab;
            SelectedCustomTabId = null;
        }
    }

    /// <summary>
    /// A tab that is not allowed, or CUSTOM without an id, gives null; for a custom tab this only
    /// returns the cached view model and does not load its configuration.
    /// </summary>
    private void SetCurrentPageContentForSelectedTab()
    {
        CurrentPageContent = SelectedTab switch
        {
            TabType.PROJECT when IsDashboardTabAllowed(TabType.PROJECT) => GetProjectOverviewViewModel(),
            TabType.PRODUCTION when IsDashboardTabAllowed(TabType.PRODUCTION) => GetProductionViewModel(),
            TabType.DOWNTIME when IsDashboardTabAllowed(TabType.DOWNTIME) => GetDowntimeViewModel(),
            TabType.ERRORS when IsDashboardTabAllowed(TabType.ERRORS) => GetErrorsViewModel(),
            TabType.CUSTOM when CanUseCustomTabs &&
                !string.IsNullOrEmpty(SelectedCustomTabId)
                => GetCustomTabViewModel(SelectedCustomTabId),
            _ => null
        };
    }

    private void UpdateLayoutProperties()
    {
        IsSidebarVisible = ShouldSideBarBeVisible();
        MainContentColumnSpan = IsSidebarVisible ? 1 : 2;
        HeaderColumnSpan = IsSidebarVisible ? 1 : 1;
        UpdateSidebarContent();
    }

    /// <summary>
    /// For custom tabs, a new settings panel is created on every call, bound to the same view model
    /// instance from the dictionary that the page uses.
    /// </summary>
    private void UpdateSidebarContent()
    {
        _logger.LogInformation($"UpdateSidebarContent called - SelectedTab: {SelectedTab}, SelectedCustomTabId: {SelectedCustomTabId}");
        
        if (SelectedTab == TabType.CUSTOM && !string.IsNullOrEmpty(SelectedCustomTabId))
        {
            // Show custom graph content
            _logger.LogInformation("Creating CustomGraphSettingsPanel for tab: " + SelectedCustomTabId);
            var customTabViewModel = GetCustomTabViewModel(SelectedCustomTabId);
            _logger.LogInformation($"CustomTabViewModel is null: {customTabViewModel == null}");

            var settingsPanel = new CustomGraphSettingsPanel
            {
                DataContext = customTabViewModel
            };

            SidebarContent = settingsPanel;
            ShowCustomGraphSidebarContent = true;
            SidebarBackgroundColor = "Transparent";
            _logger.LogInformation("ShowCustomGraphSidebarContent set to true");
        }
        else
        {
            // Show default content or nothing
            _logger.LogInformation("Showing average values sidebar");
            SidebarContent = null;
            ShowCustomGraphSidebarContent = false;
            SidebarBackgroundColor = "#D1DCBE";
        }
    }

    /// <summary>
    /// Custom tabs show the sidebar (their settings panel) even when ShowSideBar is false.
    /// </summary>
    private bool ShouldSideBarBeVisible()
    {
        return (ShowSideBar && TabSideBarAllowed.Contains(SelectedTab))
            || (CanUseCustomTabs && SelectedTab == TabType.CUSTOM);
    }

    /// <summary>
    /// Both collections use the same rule, since either may hold custom items; a tab whose type
    /// string does not parse keeps its IsSelected value.
    /// </summary>
    private void UpdateTabSelection()
    {
        // First update regular tabs
        foreach (var tab in Tabs)
        {
            if (tab.IsCustomTab)
            {
                tab.IsSelected = SelectedTab == TabType.CUSTOM && tab.CustomTabId == SelectedCustomTabId;
            }
            else if (Enum.TryParse<TabType>(tab.TabType, out var parsedTabType))
            {
                tab.IsSelected = parsedTabType == SelectedTab;
            }
        }

        // Then update custom tabs
        foreach (var tab in CustomTabs)
        {
            if (tab.IsCustomTab)
            {
                tab.IsSelected = SelectedTab == TabType.CUSTOM && tab.CustomTabId == SelectedCustomTabId;
            }
            else if (Enum.TryParse<TabType>(tab.TabType, out var parsedTabType))
            {
                tab.IsSelected = parsedTabType == SelectedTab;
            }
        }
    }

    /// <summary>
    /// Makes sure the selected tab is allowed first; for CUSTOM, a null customTabId gives the
    /// shared "default" view model.
    /// </summary>
    private async Task LoadPageContentAsync(bool forceReload = false, string? customTabId = null)
    {
        SelectFirstAvailableTabIfCurrentIsDisabled();

        var filters = CreateFilterData();
        switch (SelectedTab)
        {
            case TabType.PROJECT:
                CurrentPageContent = await LoadProjectContentAsync(filters, forceReload);
                break;

            case TabType.PRODUCTION:
                CurrentPageContent = await LoadProductionContentAsync(filters, forceReload);
                break;

            case TabType.DOWNTIME:
                CurrentPageContent = await LoadDowntimeContentAsync(filters, forceReload);
                break;

            case TabType.ERRORS:
                CurrentPageContent = await LoadErrorsContentAsync(filters, forceReload);
                break;

            case TabType.CUSTOM:
                CurrentPageContent = await LoadCustomGraphContentAsync(customTabId, forceReload);
                break;

            default:
                CurrentPageContent = GetProjectOverviewViewModel();
                break;
        }
    }

    /// <summary>
    /// Aligns the window and returns the existing view model; its data was loaded by
    /// LoadAllPageContentAsync, so switching tabs fetches nothing.
    /// </summary>
    private Task<object> LoadProjectContentAsync(FilterData filters, bool forceReload)
    {
        var projectVm = GetProjectOverviewViewModel();
        _logger.LogDebug(
            "PROJECT tab: composing ProjectOverview range. Start={Start:o}, End={End:o}",
            CurrentStartDateTime,
            CurrentEndDateTime);
        projectVm.StartDate = CurrentStartDateTime;
        projectVm.EndDate = CurrentEndDateTime;
        return Task.FromResult<object>(projectVm);
    }

    private Task<object> LoadProductionContentAsync(FilterData filters, bool forceReload)
    {
        var productionVm = GetProductionViewModel();
        return Task.FromResult<object>(productionVm);
    }

    private Task<object> LoadDowntimeContentAsync(FilterData filters, bool forceReload)
    {
        var downtimeVm = GetDowntimeViewModel();
        downtimeVm.StartDate = CurrentStartDateTime;
        downtimeVm.EndDate = CurrentEndDateTime;
        return Task.FromResult<object>(downtimeVm);
    }

    /// <summary>
    /// Unlike the other built-in tabs, the errors tab fetches on every selection: first its initial
    /// data, then the filter command with the plain filters, or a (filters, true) tuple when
    /// forced.
    /// </summary>
    private async Task<object> LoadErrorsContentAsync(FilterData filters, bool forceReload)
    {
        var errorsViewModel = GetErrorsViewModel();
        await errorsViewModel.LoadInitialDataAsync();

        if (forceReload)
        {
            errorsViewModel.UpdateDataWithFilterCommand.Execute(new Tuple<FilterData, bool>(filters, true));
        }
        else
        {
            errorsViewModel.UpdateDataWithFilterCommand.Execute(filters);
        }

        return errorsViewModel;
    }

    /// <summary>
    /// Returns the project overview view model when custom tabs are disabled. When the config is
    /// missing, the view model comes back uninitialized, and any error returns the "default" view
    /// model.
    /// </summary>
    private async Task<object> LoadCustomGraphContentAsync(string? customTabId, bool forceReload)
    {
        if (!CanUseCustomTabs)
            return GetProjectOverviewViewModel();

        if (string.IsNullOrEmpty(customTabId))
            return GetCustomTabViewModel("default");

        try
        {
            var customTabViewModel = GetCustomTabViewModel(customTabId);

            var tabConfiguration = await _customTabService.GetCustomTabAsync(customTabId);
            if (tabConfiguration != null)
            {
                if (_sharedAnalysis != null)
                {
                    customTabViewModel.SharedAnalysis = _sharedAnalysis;
                }

                // The window is applied before InitializeAsync so the tab initializes against the
                // current filter range.
                customTabViewModel.ApplyDateRangeToCustomTab(FromDate.Date + FromTime, ToDate.Date + ToTime);
                await customTabViewModel.InitializeAsync(tabConfiguration, forceReload);
            }

            return customTabViewModel;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading custom graph content for tab ID: {TabId}", customTabId);
            return GetCustomTabViewModel("default");
        }
    }

    /// <summary>
    /// Returns the trimmed title only when the dialog was confirmed and the title is not blank; it
    /// returns null when there is no window, on cancel, or for a blank title.
    /// </summary>
    private async Task<string?> ShowCustomTabTitleDialogAsync(
        CustomTabDialogMode mode,
        string initialTitle = "")
    {
        var mainWindow = GetMainWindow();
        if (mainWindow == null)
        {
            _logger.LogWarning("Cannot show custom tab title dialog because no main window was found");
            return null;
        }

        var dialogViewModel = new CustomTabTitleDialogViewModel(mode, _languageService, initialTitle);
        var dialog = new CustomTabTitleDialog
        {
            DataContext = dialogViewModel
        };
        dialogViewModel.CloseRequested += (_, _) => dialog.Close();

        await dialog.ShowDialog<CustomTabDialogResult?>(mainWindow);

        if (dialogViewModel.Result != CustomTabDialogResult.Confirmed)
        {
            return null;
        }

        var title = dialogViewModel.Title?.Trim();
        return string.IsNullOrWhiteSpace(title) ? null : title;
    }

    /// <summary>
    /// Round-trips through System.Text.Json, so only what that serializer writes, by default the
    /// public properties, survives; a null result throws.
    /// </summary>
    private static T DeepClone<T>(T source)
    {
        var json = System.Text.Json.JsonSerializer.Serialize(source);
        return System.Text.Json.JsonSerializer.Deserialize<T>(json)
            ?? throw new InvalidOperationException($"Could not clone object of type {typeof(T).Name}.");
    }

    /// <summary>
    /// "Sales" becomes "Sales Copy"; if that header exists, "Sales Copy 2", then "Sales Copy 3",
    /// and so on. The comparison ignores case, so an upper-cased header "SALES COPY" also counts as
    /// taken.
    /// </summary>
    private string CreateDuplicateTabTitle(string originalTitle)
    {
        var baseTitle = originalTitle + " Copy";
        var candidate = baseTitle;
        var counter = 2;

        while (CustomTabs.Any(tab => string.Equals(tab.Header, candidate, StringComparison.OrdinalIgnoreCase)))
        {
            candidate = $"{baseTitle} {counter}";
            counter++;
        }

        return candidate;
    }

    /// <summary>
    /// Resolved on first use and kept afterwards, so this class reuses the first instance the
    /// container returns.
    /// </summary>
    private ProjectOverviewViewModel GetProjectOverviewViewModel()
    {
        return _projectOverviewViewModel ??= _serviceProvider.GetRequiredService<ProjectOverviewViewModel>();
    }

    private ProductionViewModel GetProductionViewModel()
    {
        return _productionViewModel ??= _serviceProvider.GetRequiredService<ProductionViewModel>();
    }

    private DowntimeViewModel GetDowntimeViewModel()
    {
        return _downtimeViewModel ??= _serviceProvider.GetRequiredService<DowntimeViewModel>();
    }

    private ErrorsViewModel GetErrorsViewModel()
    {
        return _errorsViewModel ??= _serviceProvider.GetRequiredService<ErrorsViewModel>();
    }

    /// <summary>
    /// Creates and stores a view model the first time an id is requested.
    /// </summary>
    private CustomTabViewModel GetCustomTabViewModel(string customTabId)
    {
        if (!_customTabViewModels.TryGetValue(customTabId, out var viewModel))
        {
            viewModel = _serviceProvider.GetRequiredService<CustomTabViewModel>();
            _customTabViewModels[customTabId] = viewModel;
        }

        return viewModel;
    }

    /// <summary>
    /// Only "SharedTemplateAccepted" is handled. The cache is always invalidated, and the tabs
    /// reload when the message names no machine or names the selected one, ignoring case.
    /// </summary>
    protected override async Task OnRefreshDataMessageCoreAsync(RefreshDataMessage message)
    {
        if (IsReloadingOrDisposed) return;

        if (string.Equals(message.RefreshType, "SharedTemplateAccepted", StringComparison.Ordinal))
        {
            _customTabService.InvalidateCache();
            var messageMachineCode = message.Data as string;
            var selectedMachineCode = _projectMachineContext.SelectedMachineCode;

            if (string.IsNullOrEmpty(messageMachineCode) ||
                string.Equals(messageMachineCode, selectedMachineCode, StringComparison.OrdinalIgnoreCase))
            {
                await LoadCustomTabsAsync();
            }
        }
    }

    /// <summary>
    /// Raises SelectedProject so the filter panel title updates, then reloads everything.
    /// </summary>
    private async void OnProjectChanged(object? sender, ProjectChangedEventArgs e)
    {
        if (IsReloadingOrDisposed) return;
        _logger.LogInformation("Project changed to {NewProject}", e.NewProject.Name);
        OnPropertyChanged(nameof(SelectedProject));
        await ReloadAllDataAsync();
    }

    /// <summary>
    /// Switches to the list entry with the same code when its id differs; the reload runs even if
    /// no entry matches or NewMachine is null.
    /// </summary>
    private async void OnMachineChanged(object? sender, MachineChangedEventArgs e)
    {
        if (IsReloadingOrDisposed) return;
        _logger.LogInformation("Machine changed to {NewMachine}", e.NewMachine?.Code ?? "None");
        if (e.NewMachine != null)
        {
            var newMachine = Machines.FirstOrDefault(m => m.Code == e.NewMachine.Code);
            if (newMachine != null && SelectedMachine?.Id != newMachine.Id)
            {
                SelectedMachine = newMachine;
            }
        }

        await ReloadAllDataAsync();
    }

    /// <summary>
    /// Only the "RefreshAll" setting triggers a full reload.
    /// </summary>
    private async void OnSettingsChanged(object? sender, SettingsChangedEventArgs e)
    {
        _logger.LogInformation("Settings changed: {SettingName}", e.SettingName);
        if (e.SettingName == "RefreshAll")
        {
            await ReloadAllDataAsync();
        }
    }
    
    /// <summary>
    /// The chainage properties are re-raised so bound text re-formats with the new number format;
    /// UpdateItemValues is not awaited.
    /// </summary>
    private void OnNumberFormatChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(NumberFormat));
        OnPropertyChanged(nameof(FromChainage));
        OnPropertyChanged(nameof(ToChainage));
        UpdateItemValues();
    }

    /// <summary>
    /// Clears every cache and the analysis flag so that the following steps fetch again. It then
    /// reloads the config, starts loading custom tabs, runs InitializeAsync and reloads all pages;
    /// the last step's analysis request hits the cache InitializeAsync filled, unless the window
    /// changed in between.
    /// </summary>
    private async Task ReloadAllDataAsync()
    {
        _cachedFilterRanges = null;
        _cachedFilterRangesKey = string.Empty;
        _cachedAnalysis = null;
        _cachedAnalysisKey = string.Empty;
        _sharedAnalysis = null;
        _analysisLoaded = false;
        _dashboardConfig = null;
        _customTabService.InvalidateCache();
        await LoadDashboardConfigAsync();
        _ = LoadCustomTabsAsync();
        await InitializeAsync();
        await RefreshAllViewModelsAsync();
    }

    private async void UpdateLogoRotation()
    {
        // A null angle becomes 0.
        LogoRotationAngle = await _userMachineApiService.GetCurrentRotationAnimationAngleAsync() ?? 0; 
    }

    /// <summary>
    /// Clamps the window so the end is no later than now and the start no later than the end, then
    /// writes it back under the flag so the writes do not recurse. For example, at 10:00 an end of
    /// 12:00 becomes 10:00, and a start of 11:00 then also becomes 10:00. Unless a range write-back
    /// is in progress, a range sync is started without being awaited.
    /// </summary>
    private void UpdateAndValidateDateTimeFilters()
    {
        if (_isUpdatingDateTime) return;
        _isUpdatingDateTime = true;
        try
        {
            var newStart = CurrentStartDateTime;
            var newEnd = CurrentEndDateTime;
            var now = DateTime.Now;

            if (newEnd > now)
            {
                newEnd = now;
            }

            if (newStart > newEnd)
            {
                newStart = newEnd;
            }

            FromDate = newStart.Date;
            FromTime = newStart.TimeOfDay;
            ToDate = newEnd.Date;
            ToTime = newEnd.TimeOfDay;
        }
        finally
        {
            _isUpdatingDateTime = false;
        }

        UpdateTotalSummaries();

        if (!_isUpdatingFilters)
        {
            _ = UpdateFilterRangesAsync();
            UpdateTotalSummaries();
        }
    }

    /// <summary>
    /// Skips during initialization, disposal or reload, or when another sync holds the semaphore
    /// for more than 100 ms. The cache key and service call are chosen from _lastChangedFilter; a
    /// null result leaves the filters as they are, and errors are logged.
    /// </summary>
    private async Task UpdateFilterRangesAsync()
    {
        if (IsReloadingOrDisposed || _isInitializing || !await _filterUpdateSemaphore.WaitAsync(100)) return;

        IsFilterLoading = true;
        try
        {
            // A return inside the try still reaches the finally block, which releases the
            // semaphore taken above.
            if (IsReloadingOrDisposed) return;

            _logger.LogDebug($"UpdateFilterRangesAsync: Starting filter synchronization for {_lastChangedFilter}");

            FilterRanges newRanges;
            switch (_lastChangedFilter)
            {
                case FilterChangeType.Date:
                    var dateKey = $"date_{CurrentStartDateTime.Ticks}_{CurrentEndDateTime.Ticks}";
                    newRanges = await GetRangesFromCacheOrService(
                        dateKey,
                        () => _filterSyncService.UpdateRangesFromDateAsync(_projectMachineContext.SelectedMachineCode, CurrentStartDateTime, CurrentEndDateTime)
                    );
                    break;
                case FilterChangeType.Ring:
                    var ringKey = $"ring_{FromRings}_{ToRings}";
                    newRanges = await GetRangesFromCacheOrService(
                        ringKey,
                        () => _filterSyncService.UpdateRangesFromRingAsync(_projectMachineContext.SelectedMachineCode, FromRings, ToRings)
                    );
                    break;
                case FilterChangeType.Chainage:
                    var chainageKey = $"chainage_{FromChainage}_{ToChainage}";
                    newRanges = await GetRangesFromCacheOrService(
                        chainageKey,
                        () => _filterSyncService.UpdateRangesFromChainageAsync(_projectMachineContext.SelectedMachineCode, FromChainage, ToChainage)
                    );
                    break;
                default:
                    newRanges = null;
                    break;
            }

            if (newRanges != null)
            {
                UpdateFilterProperties(newRanges);
            }
        }
        catch (Exception ex)
        {
           _logger.LogError(ex, "Error during filter synchronization.");
        }
        finally
        {
            IsFilterLoading = false;
            _filterUpdateSemaphore.Release();
        }
    }

    /// <summary>
    /// Both flags are held for every write, so the date writes do not change _lastChangedFilter and
    /// the time writes do not trigger validation; the date hooks still drop the analysis cache.
    /// </summary>
    private void UpdateFilterProperties(FilterRanges newRanges)
    {
        _isUpdatingFilters = true;
        _isUpdatingDateTime = true;
        try
        {
            FilterRanges = newRanges;

            FromDate = newRanges.FromDate.Date;
            FromTime = newRanges.FromDate.TimeOfDay;
            ToDate = newRanges.ToDate.Date;
            ToTime = newRanges.ToDate.TimeOfDay;
            FromRings = newRanges.FromRing;
            ToRings = newRanges.ToRing;
            FromChainage = newRanges.FromChainage;
            ToChainage = newRanges.ToChainage;
            FromStrokes = newRanges.FromStroke;
            ToStrokes = newRanges.ToStroke;
        }
        finally
        {
            _isUpdatingFilters = false;
            _isUpdatingDateTime = false;
        }
    }

    /// <summary>
    /// Ignored during write-back, so ring values supplied by the service do not turn the next sync
    /// into a Ring sync.
    /// </summary>
    private void HandleFilterChange(FilterChangeType type)
    {
        if (!_isUpdatingFilters)
            _lastChangedFilter = type;
    }

    private void InvalidateAnalysisCache()
    {
        _cachedAnalysis = null;
        _cachedAnalysisKey = string.Empty;
    }

    /// <summary>
    /// A single-entry cache: only the last key is kept, so a date sync, then a ring sync, then the
    /// same date sync fetches three times. A null result is stored but treated as a miss.
    /// </summary>
    private async Task<FilterRanges> GetRangesFromCacheOrService(string cacheKey, Func<Task<FilterRanges>> fetcher)
    {
        if (_cachedFilterRangesKey == cacheKey && _cachedFilterRanges != null)
        {
            return _cachedFilterRanges;
        }

        var ranges = await fetcher();
        _cachedFilterRanges = ranges;
        _cachedFilterRangesKey = cacheKey;
        return ranges;
    }

    /// <summary>
    /// forceReload skips the lookup but still stores the new result. A failure returns null without
    /// caching, so the next call retries.
    /// </summary>
    private async Task<TimelineAnalysis> GetCachedAnalysisAsync(bool forceReload = false)
    {
        var cacheKey = $"analysis_{CurrentStartDateTime.Ticks}_{CurrentEndDateTime.Ticks}";

        if (!forceReload && _cachedAnalysisKey == cacheKey && _cachedAnalysis != null)
        {
            return _cachedAnalysis;
        }

        try
        {
            _logger.LogDebug(
                "Fetching timeline analysis for range: Start={Start:o}, End={End:o}",
                CurrentStartDateTime,
                CurrentEndDateTime);
            var analysis = await _analysisService.AnalyzeTimelineAsync(CurrentStartDateTime, CurrentEndDateTime);
            _cachedAnalysis = analysis;
            _cachedAnalysisKey = cacheKey;
            return analysis;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching timeline analysis");
            return null;
        }
    }

    public override void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void OnLanguageChanged(object? sender, SupportedLanguage e)
    {
        if (_dashboardConfig != null)
        {
            ApplyDashboardConfigToItems(_dashboardConfig);
        }
        else
        {
            InitializeDashboardItems();
        }

        foreach (var tab in CustomTabs.Where(t => t.IsCustomTab))
        {
            ApplyContextMenuTexts(tab);
        }
    }

    /// <summary>
    /// Runs once and only when disposing: it removes every handler the constructor attached, stops
    /// the mode timer and then disposes the base.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposing) return;

        if (_disposed) return;

        _disposed = true;

        _languageService.LanguageChanged -= OnLanguageChanged;
        _configurationService.ProjectChanged -= OnProjectChanged;
        _configurationService.MachineChanged -= OnMachineChanged;
        _configurationService.SettingsChanged -= OnSettingsChanged;
        _numberFormatService.NumberFormatChanged -= OnNumberFormatChanged;

        _modeUpdateSubscription?.Dispose();

        base.Dispose();
    }

    partial void OnSelectedTabChanged(TabType value)
    {
        UpdateLayoutProperties();
        UpdateTabSelection();
    }

    partial void OnItemsChanged(ObservableCollection<DashboardItem> value)
    {
        OnPropertyChanged(nameof(NonSeparatorItems));
    }

    /// <summary>
    /// Selecting a shift other than "custom" writes its start and end times into the window.
    /// </summary>
    partial void OnSelectedShiftChanged(ShiftInfo value)
    {
        UpdateTimesFromShift();
    }

    /// <summary>
    /// Date changes only record the filter group and drop the analysis cache; unlike time changes,
    /// they start no validation.
    /// </summary>
    partial void OnFromDateChanged(DateTime value)
    {
        HandleFilterChange(FilterChangeType.Date);
        InvalidateAnalysisCache();
    }

    partial void OnToDateChanged(DateTime value)
    {
        HandleFilterChange(FilterChangeType.Date);
        InvalidateAnalysisCache();
    }

    /// <summary>
    /// Time changes run validation, which clamps the window and may start a range sync.
    /// </summary>
    partial void OnFromTimeChanged(TimeSpan value)
    {
        UpdateAndValidateDateTimeFilters();
    }

    partial void OnToTimeChanged(TimeSpan value)
    {
        UpdateAndValidateDateTimeFilters();
    }

    /// <summary>
    /// Ring and chainage changes only record the filter group; the next sync, from a refresh or a
    /// time change, uses it.
    /// </summary>
    partial void OnFromRingsChanged(int value)
    {
        HandleFilterChange(FilterChangeType.Ring);
    }

    partial void OnToRingsChanged(int value)
    {
        HandleFilterChange(FilterChangeType.Ring);
    }

    partial void OnFromChainageChanged(double value)
    {
        HandleFilterChange(FilterChangeType.Chainage);
    }

    partial void OnToChainageChanged(double value)
    {
        HandleFilterChange(FilterChangeType.Chainage);
    }
}
