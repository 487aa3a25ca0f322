/*
 * Keeps one stored custom cockpit page editable and its row values current. InitializeAsync
 * records the page id and starts LoadAsync. LoadAsync fills the tag lookup and the tag tree's
 * titles, then fetches the page and builds section view models from it; Edit awaits that same
 * task. The stored copy in _page is the base for Save, which sends it with the edited sections and
 * name, and for Cancel, which rebuilds the sections from it. RefreshValuesAsync reads the newest
 * value of each row's tag; StartLiveUpdates repeats it on a timer, and StopLiveUpdates or Dispose
 * ends it.
 */
using System.Collections.ObjectModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Api;
using SellaTra.Presentation.Models.Cockpit;
using SellaTra.Presentation.Models.Localization;

namespace SellaTra.Presentation.ViewModels.Cockpit;

/// <summary>
/// A user-made cockpit page: a grid of sections listing tags with their live values. In edit mode
/// the user adds tags from the tag tree (drag, double-click or a section's menu), moves and removes
/// rows, renames sections and the page, and shows or hides sections; Save stores the page, Cancel
/// restores it as last stored. Made by <see cref="ICockpitCustomPageVmProvider"/> for one page id.
/// </summary>
public partial class CockpitCustomPageViewModel : ViewModelBase
{
    private readonly ICockpitService _cockpitService;
    private readonly ILiveDataService _liveDataService;
    private readonly ITagService _tagService;
    private readonly ILanguageService _languageService;
    private readonly IDialogService _dialogService;
    private readonly IProjectMachineContext _projectMachineContext;
    private readonly IRefreshIntervalProvider _refreshIntervalProvider;
    private readonly ICockpitCustomPageVmProvider _pageProvider;
    private readonly ILogger<CockpitCustomPageViewModel> _logger;
    /// <summary>
    /// Maps a tag id to its title, unit and whether its row is boolean; LoadAsync fills it. Rows
    /// created before it is filled get the title "Tag {id}", no unit and a numeric row.
    /// </summary>
    private readonly Dictionary<int, (string Title, string Unit, bool IsBoolean)> _tags = new();
    /// <summary>
    /// The page as last loaded or saved. It is null until loaded, or when the service has no page
    /// for the id. Save takes its id and version from it, and Cancel rebuilds the sections from it.
    /// </summary>
    private CustomPageDto? _page;
    /// <summary>
    /// The running or finished load. Edit awaits it so that editing starts from the loaded name and
    /// sections.
    /// </summary>
    private Task _loadTask = Task.CompletedTask;
    private IDisposable? _timerSubscription;
    /// <summary>
    /// Maps a tree group's text id to the description of its first entry; TextTitle falls back to
    /// it.
    /// </summary>
    private Dictionary<int, string> _treeTitles = new();

    [ObservableProperty]
    private string _displayName = string.Empty;

    /// <summary>The page name being edited; becomes DisplayName when saved.</summary>
    [ObservableProperty]
    private string _tabName = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanDeletePage))]
    private bool _isEditMode;

    [ObservableProperty]
    private CustomSectionVm? _selectedSection;

    [ObservableProperty]
    private string _editButtonText = string.Empty;

    [ObservableProperty]
    private string _saveButtonText = string.Empty;

    [ObservableProperty]
    private string _cancelButtonText = string.Empty;

    [ObservableProperty]
    private string _deleteButtonText = string.Empty;

    public CockpitCustomPageViewModel(
        ICockpitService cockpitService,
        ILiveDataService liveDataService,
        ITagService tagService,
        ILanguageService languageService,
        IDialogService dialogService,
        IProjectMachineContext projectMachineContext,
        IRefreshIntervalProvider refreshIntervalProvider,
        ICockpitCustomPageVmProvider pageProvider,
        ILogger<CockpitCustomPageViewModel> logger)
    {
        _cockpitService = cockpitService;
        _liveDataService = liveDataService;
        _tagService = tagService;
        _languageService = languageService;
        _dialogService = dialogService;
        _projectMachineContext = projectMachineContext;
        _refreshIntervalProvider = refreshIntervalProvider;
        _pageProvider = pageProvider;
        _logger = logger;

        // AvailableSections is the same collection instance that BuildSections clears and refills,
        // so the tree always offers the current sections.
        TagTreeViewModel = new CustomTagTreeViewModel(TagTitle, TextTitle)
        {
            AddTagToSpecificSectionCommand = AddTagToSectionCommand,
            AddTagByDoubleClickCommand = AddTagByDoubleClickCommand,
            AvailableSections = CustomSections
        };

        // Dispose removes this handler again.
        _languageService.LanguageChanged += OnLanguageChanged;
        SetTexts();
    }

    /// <summary>Raised when the page has been deleted, before it leaves the provider.</summary>
    public event EventHandler? Deleted;

    public string PageId { get; private set; } = string.Empty;

    public ObservableCollection<CustomSectionVm> CustomSections { get; } = new();

    public CustomTagTreeViewModel TagTreeViewModel { get; }

    /// <summary>A stored page can be deleted, also while it is edited.</summary>
    public bool CanDeletePage => _page is not null;

    /// <summary>Loads the page, the tag names and the tag tree; the provider calls it once.</summary>
    public Task InitializeAsync(string pageId)
    {
        // Set before LoadAsync starts, because LoadAsync reads PageId for the fetch and for the
        // log.
        PageId = pageId;
        _loadTask = LoadAsync();
        return _loadTask;
    }

    private async Task LoadAsync()
    {
        try
        {
            var plc = await _tagService.GetAllPlcDataTagsAsync();
            var io = await _tagService.GetAllIoDataTagsAsync();
            // PLC tags count as boolean only when their type is "bool", compared
            // case-insensitively.
            foreach (var tag in plc)
                _tags[tag.TagID] = (tag.TagDesc, tag.TagUnit, string.Equals(tag.TagType, "bool", StringComparison.OrdinalIgnoreCase));
            // IO tags are always boolean rows. This loop runs after the PLC loop, so an id found
            // in both lists ends up as an IO entry.
            foreach (var tag in io)
                _tags[tag.TagID] = (tag.TagDesc, tag.TagUnit, true);

            var tree = await _cockpitService.GetTagTreeAsync();
            // Grouping by text id keeps ToDictionary from throwing on duplicate ids; the first
            // entry's description wins.
            _treeTitles = tree.GroupBy(g => g.TextApp).ToDictionary(g => g.Key, g => g.First().Description);
            TagTreeViewModel.LoadFromJson(tree);

            _page = await _cockpitService.GetCustomPageAsync(PageId);
            // CanDeletePage is computed from _page and is not a generated property, so its change
            // is raised by hand.
            OnPropertyChanged(nameof(CanDeletePage));
            // Without a stored page, the name stays empty and no sections are built.
            if (_page is null) return;
            DisplayName = _page.Name;
            TabName = _page.Name;
            BuildSections(_page);
            // Reads the first values at once instead of waiting for the first timer tick.
            await RefreshValuesAsync();
        }
        catch (Exception ex)
        {
            // Any failure in the steps above is only logged, and whatever was filled before it
            // stays. The load task still completes normally, so Edit can await it.
            _logger.LogError(ex, "Loading custom page {PageId} failed", PageId);
        }
    }

    /// <summary>Starts reading the rows' values every cockpit interval (the page is shown).</summary>
    public void StartLiveUpdates()
    {
        // Ends a running subscription first, so repeated starts never run two timers.
        _timerSubscription?.Dispose();
        // Each tick posts the refresh to the UI thread, because it updates the row view models.
        _timerSubscription = System.Reactive.Linq.Observable.Interval(_refreshIntervalProvider.CockpitInterval)
            .Subscribe(_ => Dispatcher.UIThread.Post(async () => await RefreshValuesAsync()));
    }

    /// <summary>Stops the reading (the page is no longer shown).</summary>
    public void StopLiveUpdates()
    {
        _timerSubscription?.Dispose();
        _timerSubscription = null;
    }

    /// <summary>Reads the latest value of every row's tag.</summary>
    public async Task RefreshValuesAsync()
    {
        // Takes a snapshot of the rows before the await, so rows added meanwhile wait for the next
        // refresh.
        var items = CustomSections.SelectMany(s => s.Items).ToList();
        var machineCode = _projectMachineContext.SelectedMachineCode;
        // With no rows or no selected machine there is nothing to read.
        if (items.Count == 0 || string.IsNullOrEmpty(machineCode)) return;
        try
        {
            // Distinct ids mean a tag shown in several rows is requested only once.
            var readings = (await _liveDataService.GetSensorDataAsync(items.Select(i => i.TagId).Distinct(), machineCode)).ToList();
            foreach (var item in items)
                item.Apply(readings.Where(r => r.SensorId == item.TagId).MaxBy(r => r.Timestamp));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Reading the values of custom page {PageId} failed", PageId);
        }
    }

    [RelayCommand]
    private async Task Edit()
    {
        await _loadTask;
        // Editing starts from the shown name.
        TabName = DisplayName;
        IsEditMode = true;
    }

    [RelayCommand]
    private async Task Save()
    {
        // There is no stored page to save, for example when loading failed.
        if (_page is null) return;
        // A blank name keeps the shown name; otherwise the name is trimmed, for example "  Pumps "
        // becomes "Pumps".
        var name = string.IsNullOrWhiteSpace(TabName) ? DisplayName : TabName.Trim();
        // Sends the version of the stored copy; the service answers Conflict when that does not
        // match, as handled below.
        var page = ToDto(_page.Id, name, _page.Version);
        var result = await _cockpitService.SaveCustomPageAsync(page);
        switch (result)
        {
            case CustomPageSaveResult.Success:
                // The DTO that was sent becomes the stored copy that Cancel restores.
                _page = page;
                DisplayName = name;
                TabName = name;
                LeaveEditMode();
                break;
            case CustomPageSaveResult.Conflict:
                // If the user accepts, the edits are dropped and the page is loaded again. If the
                // user declines, edit mode and the unsaved edits stay.
                if (await _dialogService.ConfirmAsync(SaveButtonText,
                        _languageService.GetAppText("CustomPageConflict", "This page was changed elsewhere. Discard your changes and load it again?")))
                {
                    LeaveEditMode();
                    // Replaces _loadTask and rebuilds the sections from the freshly fetched page.
                    await InitializeAsync(PageId);
                }
                break;
            default:
                // Any other result keeps edit mode and the edits, so the user can try again.
                _logger.LogWarning("Saving custom page {PageId} answered {Result}", PageId, result);
                await _dialogService.ConfirmAsync(SaveButtonText,
                    _languageService.GetAppText("CustomPageSaveFailed", "The page could not be saved."));
                break;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        // Rebuilding from the stored copy drops unsaved rows, moves and section changes. The
        // rebuilt rows have no values yet, hence the refresh below.
        if (_page is not null) BuildSections(_page);
        TabName = DisplayName;
        LeaveEditMode();
        // Not awaited; RefreshValuesAsync catches and logs its own failures.
        _ = RefreshValuesAsync();
    }

    [RelayCommand]
    private async Task DeletePage()
    {
        if (_page is null) return;
        var confirmed = await _dialogService.ConfirmAsync(DeleteButtonText,
            string.Format(_languageService.GetAppText("DeleteCustomPageQuestion", "Delete the page \"{0}\"?"), DisplayName),
            DeleteButtonText, CancelButtonText);
        if (!confirmed) return;
        // If the service reports failure, this is only logged and the page stays as it is.
        if (!await _cockpitService.DeleteCustomPageAsync(PageId))
        {
            _logger.LogWarning("Deleting custom page {PageId} failed", PageId);
            return;
        }
        // Raised before the provider drops the page, so handlers can still match it by PageId.
        Deleted?.Invoke(this, EventArgs.Empty);
        _pageProvider.Remove(PageId);
    }

    /// <summary>Appends the tag to the section as a numeric or boolean row and reads its value.</summary>
    [RelayCommand]
    private async Task AddTagToSection(AddTagToSectionArgs args)
    {
        var item = CreateItem(args.TagId);
        // The row is added even when no machine is selected; it then gets its value from a later
        // refresh.
        args.Section.Items.Add(item);
        var machineCode = _projectMachineContext.SelectedMachineCode;
        if (string.IsNullOrEmpty(machineCode)) return;
        // Reads only the new tag, so the row shows its value without waiting for the timer.
        var readings = await _liveDataService.GetSensorDataAsync([args.TagId], machineCode);
        item.Apply(readings.Where(r => r.SensorId == args.TagId).MaxBy(r => r.Timestamp));
    }

    /// <summary>A double-click adds the tag to the selected section, or else to the first one.</summary>
    [RelayCommand]
    private Task AddTagByDoubleClick(int tagId)
    {
        // With no section at all, nothing is added.
        var section = SelectedSection ?? CustomSections.FirstOrDefault();
        return section is null ? Task.CompletedTask : AddTagToSection(new AddTagToSectionArgs(section, tagId));
    }

    private void LeaveEditMode()
    {
        IsEditMode = false;
        // Clears the highlight of the selected section before the selection is dropped.
        if (SelectedSection is not null) SelectedSection.IsSelected = false;
        SelectedSection = null;
    }

    private SensorItemVm CreateItem(int tagId)
    {
        // An unknown tag becomes a numeric row titled "Tag {id}" with no unit.
        var (title, unit, isBoolean) = _tags.TryGetValue(tagId, out var tag) ? tag : (TagTitle(tagId), string.Empty, false);
        return isBoolean ? new BooleanSensorItemVm(tagId, title) : new NumericSensorItemVm(tagId, title, unit);
    }

    private void BuildSections(CustomPageDto page)
    {
        CustomSections.Clear();
        // Numbers the placeholder titles from 1 in page order, for example "Section 1" or "Section
        // 2".
        var number = 1;
        foreach (var section in page.Sections)
        {
            var vm = new CustomSectionVm
            {
                Title = section.Title,
                TitleWatermark = $"{_languageService.GetAppText("Section", "Section")} {number++}",
                Visible = section.Visible,
                GridRow = section.GridRow,
                GridColumn = section.GridColumn,
                GridRowSpan = section.GridRowSpan
            };
            // Only tag ids are stored; titles, units and row kinds come from _tags when rows are
            // built.
            foreach (var item in section.Items) vm.Items.Add(CreateItem(item.TagId));
            CustomSections.Add(vm);
        }
    }

    /// <summary>
    /// Copies the section layout and each section's tag ids in their current order.
    /// </summary>
    private CustomPageDto ToDto(string id, string name, int version) => new()
    {
        Id = id,
        Name = name,
        Version = version,
        Sections = CustomSections.Select(s => new CustomPageSectionDto
        {
            Title = s.Title,
            Visible = s.Visible,
            GridRow = s.GridRow,
            GridColumn = s.GridColumn,
            GridRowSpan = s.GridRowSpan,
            Items = s.Items.Select(i => new CustomPageItemDto(i.TagId)).ToList()
        }).ToList()
    };

    /// <summary>
    /// Used when a tag is unknown or has an empty title, for example "Tag 17".
    /// </summary>
    private string TagTitle(int tagId) => _tags.TryGetValue(tagId, out var tag) && !string.IsNullOrEmpty(tag.Title) ? tag.Title : $"Tag {tagId}";

    /// <summary>A tree group's title: its text in the current language, else its description.</summary>
    private string TextTitle(int textId) =>
        _languageService.GetAppTextOrNull(textId) is { Length: > 0 } text ? text : _treeTitles.GetValueOrDefault(textId, textId.ToString());

    private void SetTexts()
    {
        EditButtonText = _languageService.GetAppText("Edit", "Edit");
        SaveButtonText = _languageService.GetAppText("Save", "Save");
        CancelButtonText = _languageService.GetAppText("Cancel", "Cancel");
        DeleteButtonText = _languageService.GetAppText("Delete Page", "Delete");
    }

    private void OnLanguageChanged(object? sender, SupportedLanguage language) => SetTexts();

    public override void Dispose()
    {
        // Stops the timer before unsubscribing, so no refresh is posted after disposal.
        StopLiveUpdates();
        _languageService.LanguageChanged -= OnLanguageChanged;
        base.Dispose();
    }
}
