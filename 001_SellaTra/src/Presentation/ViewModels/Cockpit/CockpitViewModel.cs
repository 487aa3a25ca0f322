/*
 * Decides which cockpit page is shown and keeps it updating. LoadAsync clears and refills the
 * three lists from the cockpit service. Setting SelectedTab runs OnSelectedTabChanged, which first
 * closes the shown page with ClosePage and then fetches a custom page from the provider or creates
 * the home or excavation page. The info tab instead selects an info page, whose change starts
 * ShowInfoPageAsync and its timer. Custom pages are watched for deletion and renames. Async steps
 * check by reference that their page is still CurrentPage, so results that arrive after another
 * selection are dropped.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Admin;
using SellaTra.Presentation.Models.Cockpit;
using SellaTra.Presentation.Models.Localization;

namespace SellaTra.Presentation.ViewModels.Cockpit;

/// <summary>
/// The Cockpit page: the selected machine's cockpit tabs (home, info pages, excavation analysis)
/// and the user's custom pages, with the page of the selected one in CurrentPage. The info pages
/// tab lists the machine's info pages; the shown one reads its sensors every cockpit interval.
/// Shown: loads the lists (again after a machine change); left: stops and disposes the page.
/// </summary>
public partial class CockpitViewModel : ViewModelBase
{
    private readonly IServiceProvider _serviceProvider;
    private readonly ICockpitService _cockpitService;
    private readonly ILiveDataService _liveDataService;
    private readonly ICockpitCustomPageVmProvider _customPageProvider;
    private readonly IProjectMachineContext _projectMachineContext;
    private readonly IRefreshIntervalProvider _refreshIntervalProvider;
    private readonly ILanguageService _languageService;
    private readonly ILogger<CockpitViewModel> _logger;
    /// <summary>
    /// The page type of each tab, keyed by the definition objects that LoadAsync creates.
    /// </summary>
    private readonly Dictionary<TabDefinition, CockpitPageType> _tabKinds = new();
    /// <summary>
    /// The key of each info page; it decides which info view model is built.
    /// </summary>
    private readonly Dictionary<TabDefinition, string> _infoPageKeys = new();
    /// <summary>
    /// The custom pages whose events are subscribed. The set keeps a page from being subscribed
    /// twice when it is shown again.
    /// </summary>
    private readonly HashSet<CockpitCustomPageViewModel> _watchedPages = new();
    /// <summary>
    /// The timer of the shown info page; StopInfoPage ends it.
    /// </summary>
    private IDisposable? _infoTimer;
    /// <summary>
    /// True from LoadAsync until Leave; it keeps a load that finishes after Leave from selecting a
    /// tab.
    /// </summary>
    private bool _isShown;

    /// <summary>
    /// Set by MainViewModel before the page is shown.
    /// </summary>
    public MainViewModel? MainViewModel { get; set; }

    [ObservableProperty]
    private TabDefinition? _selectedTab;

    [ObservableProperty]
    private bool _isCustomPageSelected;

    [ObservableProperty]
    private CockpitCustomPageViewModel? _currentCustomPage;

    /// <summary>The view model of the page shown.</summary>
    [ObservableProperty]
    private object? _currentPage;

    [ObservableProperty]
    private TabDefinition? _selectedInfoPage;

    [ObservableProperty]
    private bool _isInfoPageTabSelected;

    [ObservableProperty]
    private string _addCustomPageText = string.Empty;

    public CockpitViewModel(
        IServiceProvider serviceProvider,
        ICockpitService cockpitService,
        ILiveDataService liveDataService,
        ICockpitCustomPageVmProvider customPageProvider,
        IProjectMachineContext projectMachineContext,
        IRefreshIntervalProvider refreshIntervalProvider,
        ILanguageService languageService,
        ILogger<CockpitViewModel> logger)
    {
        _serviceProvider = serviceProvider;
        _cockpitService = cockpitService;
        _liveDataService = liveDataService;
        _customPageProvider = customPageProvider;
        _projectMachineContext = projectMachineContext;
        _refreshIntervalProvider = refreshIntervalProvider;
        _languageService = languageService;
        _logger = logger;
        // Dispose removes both handlers.
        _projectMachineContext.SelectedMachineChanged += OnSelectedMachineChanged;
        _languageService.LanguageChanged += OnLanguageChanged;
        AddCustomPageText = _languageService.GetAppText("AddCustomPage", "Add Custom Page");
    }

    /// <summary>The machine's active tabs whose page the cockpit can show.</summary>
    public ObservableCollection<TabDefinition> Tabs { get; } = new();

    /// <summary>The machine's active info pages (shown under the info pages tab).</summary>
    public ObservableCollection<TabDefinition> InfoPages { get; } = new();

    /// <summary>The user's custom pages of the machine.</summary>
    public ObservableCollection<TabDefinition> CustomPages { get; } = new();

    /// <summary>Loads the tabs, info pages and custom pages and shows the first tab.</summary>
    public async Task LoadAsync()
    {
        // Leave closes the previous page and clears _isShown, which is set again right below.
        Leave();
        _isShown = true;
        Tabs.Clear();
        InfoPages.Clear();
        CustomPages.Clear();
        _tabKinds.Clear();
        _infoPageKeys.Clear();
        // Without a selected machine, the lists stay empty and no tab is selected.
        if (string.IsNullOrEmpty(_projectMachineContext.SelectedMachineCode)) return;

        try
        {
            foreach (var tab in await _cockpitService.GetTabsAsync())
            {
                // Skips tabs that are inactive, whose key is not the name of a CockpitPageType, or
                // whose type CanShow rejects.
                if (!tab.IsActive || !Enum.TryParse<CockpitPageType>(tab.Key, out var kind) || !CanShow(kind)) continue;
                // Description carries the key.
                var definition = new TabDefinition { Id = tab.Id, DisplayName = tab.Title, Description = tab.Key };
                _tabKinds[definition] = kind;
                Tabs.Add(definition);
            }

            foreach (var page in await _cockpitService.GetInfoPagesAsync())
            {
                if (!page.IsActive) continue;
                var definition = new TabDefinition { Id = page.Id, DisplayName = page.Title, Description = page.Key };
                _infoPageKeys[definition] = page.Key;
                InfoPages.Add(definition);
            }

            // Custom pages are listed without an active filter.
            foreach (var page in await _cockpitService.GetCustomPagesAsync())
                CustomPages.Add(new TabDefinition { Id = page.Id, DisplayName = page.Name });
        }
        catch (Exception ex)
        {
            // A failure partway leaves the lists as far as they were filled; the selection below
            // still runs.
            _logger.LogError(ex, "Loading the cockpit pages failed");
        }

        // _isShown is false when Leave ran during the awaits, and then nothing is selected.
        // Without cockpit tabs, the first custom page is shown.
        if (_isShown) SelectedTab = Tabs.FirstOrDefault() ?? CustomPages.FirstOrDefault();
    }

    /// <summary>Stops and releases the page shown; the lists stay.</summary>
    public void Leave()
    {
        _isShown = false;
        ClosePage();
        // Setting null runs OnSelectedTabChanged, which closes again (with no effect) and returns.
        SelectedTab = null;
    }

    [RelayCommand]
    private void SelectTab(TabDefinition tab) => SelectedTab = tab;

    [RelayCommand]
    private void SelectInfoPage(TabDefinition page) => SelectedInfoPage = page;

    /// <summary>Stores a new page of six empty sections (three columns, two rows), shows it and starts its editing.</summary>
    [RelayCommand]
    private async Task AddCustomPage()
    {
        // Numbers the name after the list's count; with two pages it is "Custom page 3".
        var name = $"{_languageService.GetAppText("CustomPage", "Custom page")} {CustomPages.Count + 1}";
        var page = new CustomPageDto { Name = name };
        for (var i = 0; i < 6; i++)
            page.Sections.Add(new CustomPageSectionDto { GridRow = i / 3, GridColumn = i % 3 });

        var stored = await _cockpitService.AddCustomPageAsync(page);
        // When the service stores nothing, no tab is added.
        if (stored is null)
        {
            _logger.LogWarning("Adding a custom cockpit page failed");
            return;
        }

        var definition = new TabDefinition { Id = stored.Id, DisplayName = stored.Name };
        CustomPages.Add(definition);
        // The change handler runs synchronously and sets CurrentCustomPage, so the next line finds
        // the new page.
        SelectedTab = definition;
        // Edit awaits the page's own load before it switches to edit mode.
        if (CurrentCustomPage is { } vm) await vm.EditCommand.ExecuteAsync(null);
    }

    partial void OnSelectedTabChanged(TabDefinition? value)
    {
        // Stops and releases whatever page was shown before.
        ClosePage();
        if (value is null) return;

        // Custom pages are recognised by their presence in CustomPages, before the tab kinds are
        // looked at.
        if (CustomPages.Contains(value))
        {
            var vm = _customPageProvider.Get(value.Id);
            // Subscribes to Deleted and renames once per view model, however often it is shown.
            Watch(vm);
            vm.StartLiveUpdates();
            CurrentCustomPage = vm;
            IsCustomPageSelected = true;
            CurrentPage = vm;
            return;
        }

        switch (_tabKinds.GetValueOrDefault(value))
        {
            case CockpitPageType.Home:
                // Built with the application's services; ClosePage disposes it when another tab is
                // chosen.
                CurrentPage = ActivatorUtilities.CreateInstance<CockpitStartViewModel>(_serviceProvider);
                break;
            case CockpitPageType.ExcavationAnalysis:
                var excavation = ActivatorUtilities.CreateInstance<ExcavationAnalysisViewModel>(_serviceProvider);
                CurrentPage = excavation;
                // Not awaited, so the tab switch does not wait for the configuration read.
                _ = StartExcavationAsync(excavation, value.Id);
                break;
            case CockpitPageType.InfoPage:
                // Set before SelectedInfoPage, because OnSelectedInfoPageChanged ignores changes
                // while this flag is false.
                IsInfoPageTabSelected = true;
                // ClosePage has already cleared SelectedInfoPage, so this assignment always raises
                // the change, as long as there is an info page.
                SelectedInfoPage = InfoPages.FirstOrDefault();
                break;
        }
    }

    partial void OnSelectedInfoPageChanged(TabDefinition? value)
    {
        // Ends the previous info page's timer and removes its view model.
        StopInfoPage();
        // Changes made while the info tab is not selected, such as ClosePage clearing the value,
        // show nothing.
        if (value is null || !IsInfoPageTabSelected) return;
        _ = ShowInfoPageAsync(value);
    }

    private async Task StartExcavationAsync(ExcavationAnalysisViewModel vm, string tabId)
    {
        var config = await _cockpitService.GetTabConfigAsync(tabId);
        // Starts only if this page is still shown. If another tab was chosen during the read,
        // ClosePage has already disposed it.
        if (ReferenceEquals(CurrentPage, vm)) await vm.StartAsync(config);
    }

    /// <summary>Builds the info page of its kind from its layout and reads its sensors every cockpit interval.</summary>
    private async Task ShowInfoPageAsync(TabDefinition page)
    {
        try
        {
            var layout = await _cockpitService.GetInfoPageLayoutAsync(page.Id);
            // Drops the layout if there is none, or if another info page was picked while it was
            // being read.
            if (layout is null || !ReferenceEquals(SelectedInfoPage, page)) return;
            // TBMSensorInfo and Topography keys get their own view models; any other key gets the
            // generic one.
            IInfoPageViewModel vm = _infoPageKeys.GetValueOrDefault(page) switch
            {
                nameof(CockpitInfoPageType.TBMSensorInfo) => new TBMSensorInfoViewModel(),
                nameof(CockpitInfoPageType.Topography) => new TopographyInfoViewModel(),
                _ => new GenericInfoViewModel()
            };
            vm.Load(page.DisplayName, layout);
            CurrentPage = vm;
            // The first read runs at once, before the timer's first tick.
            await RefreshInfoPageAsync(vm);
            // If the page changed during the first read, no timer is started for it.
            if (!ReferenceEquals(CurrentPage, vm)) return;
            // Stored in _infoTimer so that StopInfoPage can end it.
            _infoTimer = System.Reactive.Linq.Observable.Interval(_refreshIntervalProvider.CockpitInterval)
                .Subscribe(_ => Dispatcher.UIThread.Post(async () => await RefreshInfoPageAsync(vm)));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Showing info page {PageId} failed", page.Id);
        }
    }

    /// <summary>Reads the page's sensors; does nothing once another page is shown.</summary>
    public async Task RefreshInfoPageAsync(IInfoPageViewModel vm)
    {
        var machineCode = _projectMachineContext.SelectedMachineCode;
        // Checked before the read so that stale timer ticks cost no request.
        if (!ReferenceEquals(CurrentPage, vm) || vm.SensorIds.Count == 0 || string.IsNullOrEmpty(machineCode)) return;
        var readings = (await _liveDataService.GetSensorDataAsync(vm.SensorIds, machineCode)).ToList();
        // Checked again after the await, because the page may have changed while it was being
        // read.
        if (ReferenceEquals(CurrentPage, vm)) vm.Update(readings);
    }

    private void StopInfoPage()
    {
        _infoTimer?.Dispose();
        _infoTimer = null;
        // Only an info page is cleared here; other pages are handled by ClosePage.
        if (CurrentPage is IInfoPageViewModel) CurrentPage = null;
    }

    /// <summary>Stops the page shown: custom pages stay cached (stopped), the others are disposed.</summary>
    private void ClosePage()
    {
        StopInfoPage();
        // Clearing this runs OnSelectedInfoPageChanged, which stops again and returns because the
        // flag is cleared next.
        SelectedInfoPage = null;
        IsInfoPageTabSelected = false;
        // Custom pages are only stopped, not disposed, so a later selection can show them again.
        CurrentCustomPage?.StopLiveUpdates();
        CurrentCustomPage = null;
        IsCustomPageSelected = false;
        var page = CurrentPage;
        CurrentPage = null;
        // Info pages were already cleared by StopInfoPage, so this disposes pages such as the
        // excavation analysis page, whose Dispose ends its timer.
        if (page is ViewModelBase vm and not CockpitCustomPageViewModel) vm.Dispose();
    }

    private void Watch(CockpitCustomPageViewModel vm)
    {
        // HashSet.Add returns false for a page already watched.
        if (!_watchedPages.Add(vm)) return;
        vm.Deleted += OnCustomPageDeleted;
        vm.PropertyChanged += OnCustomPagePropertyChanged;
    }

    private void Unwatch(CockpitCustomPageViewModel vm)
    {
        vm.Deleted -= OnCustomPageDeleted;
        vm.PropertyChanged -= OnCustomPagePropertyChanged;
        _watchedPages.Remove(vm);
    }

    private void OnCustomPageDeleted(object? sender, EventArgs e)
    {
        if (sender is not CockpitCustomPageViewModel vm) return;
        Unwatch(vm);
        // The definition is looked up before any change to the list.
        var definition = CustomPages.FirstOrDefault(p => p.Id == vm.PageId);
        // A deleted page that is shown gives way to the first cockpit tab, or to no tab when there
        // is none.
        if (ReferenceEquals(CurrentCustomPage, vm)) SelectedTab = Tabs.FirstOrDefault();
        // Removed after the tab switch, so the shown selection never points at a removed
        // definition.
        if (definition is not null) CustomPages.Remove(definition);
    }

    /// <summary>A saved rename shows in the page list.</summary>
    private void OnCustomPagePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(CockpitCustomPageViewModel.DisplayName) || sender is not CockpitCustomPageViewModel vm) return;
        // Copies the saved name into the list entry with the same id.
        if (CustomPages.FirstOrDefault(p => p.Id == vm.PageId) is { } definition) definition.DisplayName = vm.DisplayName;
    }

    private static bool CanShow(CockpitPageType kind) =>
        kind is CockpitPageType.Home or CockpitPageType.InfoPage or CockpitPageType.ExcavationAnalysis;

    /// <summary>Another machine's pages: the cached custom pages went with the old machine.</summary>
    private void OnSelectedMachineChanged(object? sender, EventArgs e)
    {
        // Drops the subscriptions of all custom pages, since they belong to the previous machine.
        foreach (var vm in _watchedPages.ToList()) Unwatch(vm);
        // Reloads only while the cockpit is shown; the reload is queued on the UI thread.
        if (_isShown) Dispatcher.UIThread.Post(async () => await LoadAsync());
    }

    private void OnLanguageChanged(object? sender, SupportedLanguage language) =>
        AddCustomPageText = _languageService.GetAppText("AddCustomPage", "Add Custom Page");

    public override void Dispose()
    {
        Leave();
        // Leave has closed the page; this ends the remaining subscriptions to custom pages.
        foreach (var vm in _watchedPages.ToList()) Unwatch(vm);
        _projectMachineContext.SelectedMachineChanged -= OnSelectedMachineChanged;
        _languageService.LanguageChanged -= OnLanguageChanged;
        base.Dispose();
    }
}
