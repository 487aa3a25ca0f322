/*
 * Loads today's maintenance tasks for one machine and arranges them as a tree of assemblies, parts
 * and task rows, each level kept in sort-key order, which the view binds to. Input stays in each
 * task row until SaveAsync sends one status change per changed row and uploads its photos; the
 * part and assembly commands instead send one group change and apply the rows the backend returns.
 * After every data change ApplyFilter recomputes visibility and the "done/total" counts, and
 * UpdateLocalizedTexts must run after rows are added so names, status options and labels are
 * filled. Saves and group changes need the responsible person from the shared
 * MaintenanceSessionState, and TasksChanged is awaited after them and after manual activation.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Data.DTOs;
using SellaTra.Presentation.Models.Localization;
using SellaTra.Presentation.Models.Maintenance;
using UiTaskStatus = SellaTra.Presentation.Models.Maintenance.MaintenanceTaskStatus;

namespace SellaTra.Presentation.ViewModels.Maintenance;

/// <summary>
/// The Today tab of the maintenance checklist: today's tasks as assembly &gt; part &gt; task, with
/// filter, search, expand/collapse, per-task input saved as status changes (with photos), changes of
/// a whole part or assembly, a task's history, and activation of the manual tasks. Every change is
/// made by the responsible person of <see cref="MaintenanceSessionState"/>.
/// </summary>
public partial class MaintenanceTodayViewModel : ViewModelBase
{
    private readonly ILogger<MaintenanceTodayViewModel> _logger;
    private readonly ILanguageService _languageService;
    private readonly IMaintenanceApiService _maintenanceApiService;
    private readonly IMaintenanceTranslationService _translationService;
    private readonly MaintenanceSessionState _sessionState;
    /// <summary>
    /// Set only by LoadAsync once its fetch succeeded; every later backend call uses it, so before
    /// a load they go out with an empty code.
    /// </summary>
    private string _machineCode = string.Empty;
    /// <summary>
    /// Rebuilt by UpdateLocalizedTexts; the same list is handed to every task row and used by
    /// GetStatusText for the history.
    /// </summary>
    private IReadOnlyList<MaintenanceTaskStatusOption> _statusOptions = [];

    /// <summary>
    /// Only set from outside through SetCanInteract.
    /// </summary>
    [ObservableProperty] private bool _canInteract;
    /// <summary>
    /// True while a load, save, group change or activation runs; each of them clears it in a
    /// finally block, so a failing call does not leave it set.
    /// </summary>
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string _errorMessage = string.Empty;
    [ObservableProperty] private MaintenanceTaskFilter _selectedFilter = MaintenanceTaskFilter.All;
    [ObservableProperty] private string _searchText = string.Empty;
    [ObservableProperty] private string _completionText = string.Empty;

    /// <summary>
    /// Non-null while the history panel is open; ShowHistoryAsync sets it and CloseHistory and
    /// LoadAsync clear it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsHistoryVisible))]
    private MaintenanceTodayTaskViewModel? _historyTask;

    /// <summary>
    /// Both are filled by ShowHistoryAsync for the task in HistoryTask.
    /// </summary>
    [ObservableProperty] private string _lastStatusValue = string.Empty;
    [ObservableProperty] private string _lastNoteValue = string.Empty;

    /// <summary>
    /// Labels for the view, all re-read by UpdateLocalizedTexts when the language changes.
    /// </summary>
    [ObservableProperty] private string _titleText = string.Empty;
    [ObservableProperty] private string _searchWatermark = string.Empty;
    [ObservableProperty] private string _expandAllText = string.Empty;
    [ObservableProperty] private string _collapseAllText = string.Empty;
    [ObservableProperty] private string _completionStatusText = string.Empty;
    [ObservableProperty] private string _taskDescriptionText = string.Empty;
    [ObservableProperty] private string _checkText = string.Empty;
    [ObservableProperty] private string _statusText = string.Empty;
    [ObservableProperty] private string _notesText = string.Empty;
    [ObservableProperty] private string _notesWatermark = string.Empty;
    [ObservableProperty] private string _insertValueText = string.Empty;
    [ObservableProperty] private string _addText = string.Empty;
    [ObservableProperty] private string _showText = string.Empty;
    [ObservableProperty] private string _lastNoteText = string.Empty;
    [ObservableProperty] private string _lastStatusText = string.Empty;
    [ObservableProperty] private string _dueDateText = string.Empty;
    [ObservableProperty] private string _checkAllDailyTasksText = string.Empty;
    [ObservableProperty] private string _toggleOpenOkText = string.Empty;
    [ObservableProperty] private string _activateManualTasksText = string.Empty;
    [ObservableProperty] private string _saveText = string.Empty;
    [ObservableProperty] private string _discardText = string.Empty;

    public MaintenanceTodayViewModel(
        ILogger<MaintenanceTodayViewModel> logger,
        ILanguageService languageService,
        IMaintenanceApiService maintenanceApiService,
        IMaintenanceTranslationService translationService,
        MaintenanceSessionState sessionState)
    {
        _logger = logger;
        _languageService = languageService;
        _maintenanceApiService = maintenanceApiService;
        _translationService = translationService;
        _sessionState = sessionState;
        // Fills labels, status options and filter options right away, while Assemblies is still
        // empty.
        UpdateLocalizedTexts();
    }

    /// <summary>
    /// Root of the tree; InsertTask keeps it ordered by the assemblies' SortOrder.
    /// </summary>
    public ObservableCollection<MaintenanceTodayAssemblyViewModel> Assemblies { get; } = new();

    public ObservableCollection<MaintenanceTaskFilterOption> FilterOptions { get; } = new();

    public ObservableCollection<MaintenanceHistoryEntry> HistoryEntries { get; } = new();

    /// <summary>The persons the history names; set by the checklist page when it loads them.</summary>
    public IReadOnlyList<MaintenanceAssignee> Assignees { get; set; } = [];

    /// <summary>
    /// Lazily walks the tree on each use, so callers that change rows while looping take a ToList
    /// copy first.
    /// </summary>
    public IEnumerable<MaintenanceTodayTaskViewModel> AllTasks => Assemblies.SelectMany(assembly => assembly.Tasks);

    /// <summary>
    /// Asks IsDirty of every row on each read; nothing caches it.
    /// </summary>
    public bool HasUnsavedChanges => AllTasks.Any(task => task.IsDirty);

    public bool IsHistoryVisible => HistoryTask is not null;

    /// <summary>Raised, and awaited, after a save, a part or assembly change or an activation of manual tasks.</summary>
    public event Func<Task>? TasksChanged;

    public async Task LoadAsync(string machineCode, CancellationToken cancellationToken = default)
    {
        IsBusy = true;
        try
        {
            // The fetch comes first: if it throws, the exception reaches the caller and the
            // previous list and machine code stay as they were.
            var tasks = await _maintenanceApiService.GetTodayTasksAsync(machineCode, cancellationToken);
            _machineCode = machineCode;
            // The open history belongs to a row that is about to be dropped.
            HistoryTask = null;
            Assemblies.Clear();
            foreach (var task in tasks)
                InsertTask(task);
            // New rows start with empty names and no status options; this fills them and also runs
            // ApplyFilter.
            UpdateLocalizedTexts();
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>Puts a task that became active (pulled forward, manual) on the list, or updates it.</summary>
    public void AddTask(ActiveMaintenanceTaskDto task)
    {
        // Matched by task instance id; an existing row is updated through Apply, which keeps its
        // unsaved input.
        var existing = AllTasks.FirstOrDefault(t => t.Id == task.Id);
        if (existing is not null)
            existing.Apply(task);
        else
            InsertTask(task);
        // Re-localizes the whole tree, so adding n tasks in a loop walks it n times.
        UpdateLocalizedTexts();
    }

    public void SetCanInteract(bool canInteract) => CanInteract = canInteract;

    /// <summary>Drops the input of every task.</summary>
    public void DiscardChanges()
    {
        // Status stays as saved, so only drafts, photos and validation texts are cleared.
        foreach (var task in AllTasks)
            task.ResetDraft();
        ErrorMessage = string.Empty;
        // Refreshes visibility and counts after the drafts were dropped.
        ApplyFilter();
    }

    /// <summary>
    /// Saves the input of every changed task as one status change each, then uploads its photos to
    /// that change. Returns false, keeping the input, when there is no responsible person, an input
    /// is invalid, or the backend refuses.
    /// </summary>
    public async Task<bool> SaveAsync()
    {
        ErrorMessage = string.Empty;
        // A snapshot, so validation and sending act on the same rows even though saving clears
        // their input.
        var changed = AllTasks.Where(task => task.IsDirty).ToList();
        // Returns before the try, so neither ApplyFilter nor TasksChanged runs when there is
        // nothing to save.
        if (changed.Count == 0)
            return true;
        // No person chosen: the message is shown and every row keeps its input.
        if (_sessionState.SelectedAssigneeId is not int personId)
        {
            ErrorMessage = _languageService.GetAppText(MaintenanceTextIds.SelectResponsiblePerson);
            return false;
        }

        // Every changed row is validated before anything is sent, so each invalid row gets its own
        // text; with three changed rows where only the second lacks a required note, that row
        // shows the note text, the page shows the general error and no request is made.
        var isValid = true;
        foreach (var task in changed)
        {
            var problem = task.Validate();
            task.ValidationText = problem is int textId ? _languageService.GetAppText(textId) : string.Empty;
            // The &= keeps isValid false once any row failed.
            isValid &= problem is null;
        }
        if (!isValid)
        {
            ErrorMessage = _languageService.GetAppText(MaintenanceTextIds.ValidationError);
            return false;
        }

        IsBusy = true;
        try
        {
            // Rows are sent one after another; if the third request throws, the first two are
            // already saved and cleared while the third and later ones keep their input.
            foreach (var task in changed)
            {
                var result = await _maintenanceApiService.ChangeTaskStatusAsync(_machineCode, task.Id, new ChangeMaintenanceTaskStatusRequestDto
                {
                    PerformedByPersonId = personId,
                    Status = MaintenanceTodayTaskViewModel.ToApiStatus(task.DraftStatus),
                    Note = string.IsNullOrWhiteSpace(task.DraftNote) ? null : task.DraftNote.Trim(),
                    MeasuredValue = task.DraftMeasuredValue
                });
                // Apply runs while the row is still dirty, so it does not touch DraftStatus; the
                // next three lines then clear the input and align the draft with the new status.
                task.Apply(result);
                task.DraftNote = string.Empty;
                task.DraftMeasuredValue = null;
                task.DraftStatus = task.Status;
                // Each photo leaves the input once uploaded, so a failed upload keeps only the rest.
                while (task.PendingPhotos.Count > 0)
                {
                    var photo = task.PendingPhotos[0];
                    // Photos attach to the status change just created; the ! relies on the result
                    // carrying its id.
                    await _maintenanceApiService.UploadAttachmentAsync(_machineCode, task.Id, result.LastStatusChangeId!.Value, personId,
                        photo.FileName, photo.ContentType, photo.Content);
                    // Removed only after its upload returned, so a photo whose upload threw stays
                    // pending.
                    task.PendingPhotos.RemoveAt(0);
                }
                task.ValidationText = string.Empty;
            }
            // Only reached when every request and upload succeeded.
            return true;
        }
        catch (Exception ex)
        {
            // The exception ends the loop; its message is shown after the translated save-failed
            // text.
            _logger.LogError(ex, "Saving the maintenance checklist of {MachineCode} failed", _machineCode);
            ErrorMessage = $"{_languageService.GetAppText(MaintenanceTextIds.MaintenanceSaveFailed)}: {ex.Message}";
            return false;
        }
        finally
        {
            IsBusy = false;
            // Runs after success and after a backend failure, but not after the early returns
            // before the try.
            ApplyFilter();
            // With no handler attached, a completed task is awaited instead.
            await (TasksChanged?.Invoke() ?? Task.CompletedTask);
        }
    }

    /// <summary>
    /// Command wrapper; the bool result of SaveAsync is dropped.
    /// </summary>
    [RelayCommand]
    private Task SaveChangesAsync() => SaveAsync();

    [RelayCommand]
    private void Discard() => DiscardChanges();

    /// <summary>
    /// Setting SelectedFilter runs OnSelectedFilterChanged, which marks the option and filters.
    /// </summary>
    [RelayCommand]
    private void SelectFilter(MaintenanceTaskFilterOption? option)
    {
        // A null parameter from the view is ignored.
        if (option is not null)
            SelectedFilter = option.Value;
    }

    /// <summary>
    /// Expands and collapses only assemblies and parts; task visibility is not affected.
    /// </summary>
    [RelayCommand]
    private void ExpandAll() => SetExpanded(true);

    [RelayCommand]
    private void CollapseAll() => SetExpanded(false);

    /// <summary>Sets the daily tasks of the part to OK, or back to open when all are OK already.</summary>
    [RelayCommand]
    private Task ChangePartAsync(MaintenanceTodayPartViewModel? part) =>
        part is null
            ? Task.CompletedTask
            : ChangeGroupAsync(part.Tasks, async (personId, status) =>
                (await _maintenanceApiService.ChangeSubgroupAsync(_machineCode, part.Id,
                    new ChangeMaintenanceSubgroupRequestDto { PerformedByPersonId = personId, Status = status })).Tasks);

    /// <summary>Sets the daily tasks of the assembly to OK, or back to open when all are OK already.</summary>
    [RelayCommand]
    private Task ChangeAssemblyAsync(MaintenanceTodayAssemblyViewModel? assembly) =>
        assembly is null
            ? Task.CompletedTask
            : ChangeGroupAsync(assembly.Tasks, async (personId, status) =>
                (await _maintenanceApiService.ChangeAssemblyAsync(_machineCode, assembly.Id,
                    new ChangeMaintenanceAssemblyRequestDto { PerformedByPersonId = personId, Status = status })).Tasks);

    /// <summary>
    /// Shared by the part and assembly commands: picks the target status from the rows of the
    /// group, then lets the given delegate send one group request and applies every row it returns.
    /// </summary>
    private async Task ChangeGroupAsync(
        IEnumerable<MaintenanceTodayTaskViewModel> tasks,
        Func<int, SellaTra.Data.DTOs.MaintenanceTaskStatus, Task<IReadOnlyList<ActiveMaintenanceTaskDto>>> change)
    {
        ErrorMessage = string.Empty;
        if (_sessionState.SelectedAssigneeId is not int personId)
        {
            ErrorMessage = _languageService.GetAppText(MaintenanceTextIds.SelectResponsiblePerson);
            return;
        }

        // A group change is for the daily tasks; a task that needs a measured value is left to its own entry, a faulty one as it is.
        var daily = tasks.Where(task => task.FrequencyType == MaintenanceFrequencyType.Daily && !task.RequiresMeasuredValue && task.Status != UiTaskStatus.Faulty).ToList();
        // No eligible row: returns without a request, busy state or TasksChanged.
        if (daily.Count == 0)
            return;
        // A toggle: when all eligible rows are Ok they go back to NotChecked, otherwise all go to
        // Ok; one ActionAndOk or NotChecked row among Ok rows therefore makes the target Ok.
        var target = daily.All(task => task.Status == UiTaskStatus.Ok) ? UiTaskStatus.NotChecked : UiTaskStatus.Ok;
        IsBusy = true;
        try
        {
            // The request carries only the group id and status, not the rows picked above; the
            // rows to change are whatever the backend returns, matched by id, and ids not on the
            // list are skipped.
            foreach (var result in await change(personId, MaintenanceTodayTaskViewModel.ToApiStatus(target)))
                AllTasks.FirstOrDefault(task => task.Id == result.Id)?.Apply(result);
        }
        catch (Exception ex)
        {
            // On failure no row is touched; the error is logged and shown.
            _logger.LogError(ex, "Changing a maintenance group of {MachineCode} failed", _machineCode);
            ErrorMessage = $"{_languageService.GetAppText(MaintenanceTextIds.MaintenanceSaveFailed)}: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
            ApplyFilter();
            // Runs after success and failure alike, after the filter was reapplied.
            await (TasksChanged?.Invoke() ?? Task.CompletedTask);
        }
    }

    /// <summary>Shows the task's status changes, newest first, with its last status and last note.</summary>
    [RelayCommand]
    private async Task ShowHistoryAsync(MaintenanceTodayTaskViewModel? task)
    {
        // A null parameter from the view is ignored.
        if (task is null)
            return;

        // The panel opens at once with the row's current status and an empty note, and is filled
        // when the history arrives.
        HistoryTask = task;
        HistoryEntries.Clear();
        LastStatusValue = task.StatusText;
        LastNoteValue = string.Empty;
        try
        {
            // Sorted newest first here, so changes[0] is the latest and FindLastNoteAsync stops at
            // the newest note.
            var changes = (await _maintenanceApiService.GetStatusChangeHistoryAsync(_machineCode, task.Id))
                .OrderByDescending(change => change.PerformedAt)
                .ToList();
            // Dates and measured values are formatted in the culture of the current UI language.
            var culture = GetCulture(_languageService.CurrentLanguage);
            foreach (var change in changes)
            {
                // A person not in Assignees is shown by id number; attachment names are joined
                // with commas.
                HistoryEntries.Add(new MaintenanceHistoryEntry(
                    change.PerformedAt.ToLocalTime().ToString("g", culture),
                    Assignees.FirstOrDefault(a => a.Id == change.PerformedByPersonId)?.DisplayName ?? change.PerformedByPersonId.ToString(culture),
                    GetStatusText(MaintenanceTodayTaskViewModel.ToUiStatus(change.Status)),
                    change.Note ?? string.Empty,
                    change.MeasuredValue?.ToString(culture) ?? string.Empty,
                    string.Join(", ", change.Attachments.Select(a => a.FileName))));
            }

            // With no changes the row's own status text stays.
            if (changes.Count > 0)
                LastStatusValue = GetStatusText(MaintenanceTodayTaskViewModel.ToUiStatus(changes[0].Status));
            // May make further backend calls, see FindLastNoteAsync.
            LastNoteValue = await FindLastNoteAsync(changes) ?? string.Empty;
        }
        catch (Exception ex)
        {
            // The panel stays open with whatever entries were added before the failure.
            _logger.LogError(ex, "Loading the history of maintenance task {TaskId} failed", task.Id);
            ErrorMessage = $"{_languageService.GetAppText(MaintenanceTextIds.MaintenanceLoadFailed)}: {ex.Message}";
        }
    }

    /// <summary>The newest note: a change's own, or that of the part or assembly change it came from.</summary>
    private async Task<string?> FindLastNoteAsync(IEnumerable<MaintenanceStatusChangeDto> newestFirst)
    {
        // For changes A (no note, observation note "x") and B (note "y") in that order, "x" is
        // returned and B is never looked at.
        foreach (var change in newestFirst)
        {
            if (!string.IsNullOrWhiteSpace(change.Note))
                return change.Note;
            if (change.ObservationId is int observationId)
            {
                // One backend call per change that has an observation but no own note, made one at
                // a time.
                var observation = await _maintenanceApiService.GetObservationAsync(_machineCode, observationId);
                if (!string.IsNullOrWhiteSpace(observation.Note))
                    return observation.Note;
            }
        }
        // Neither any change nor any observation had a non-blank note.
        return null;
    }

    /// <summary>
    /// Clearing HistoryTask also makes IsHistoryVisible false.
    /// </summary>
    [RelayCommand]
    private void CloseHistory() => HistoryTask = null;

    [RelayCommand]
    private async Task ActivateManualTasksAsync()
    {
        // Unlike saves and group changes, no responsible person is required here.
        ErrorMessage = string.Empty;
        IsBusy = true;
        try
        {
            // Each returned task goes through AddTask, which updates or inserts the row and
            // re-localizes and filters the tree.
            foreach (var task in await _maintenanceApiService.ActivateManualTasksAsync(_machineCode))
                AddTask(task);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Activating the manual maintenance tasks of {MachineCode} failed", _machineCode);
            ErrorMessage = $"{_languageService.GetAppText(MaintenanceTextIds.MaintenanceSaveFailed)}: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
            // No ApplyFilter here; AddTask already ran it for each task.
            await (TasksChanged?.Invoke() ?? Task.CompletedTask);
        }
    }

    partial void OnSelectedFilterChanged(MaintenanceTaskFilter value)
    {
        // Only the flag is changed here; the option objects stay.
        foreach (var option in FilterOptions)
            option.IsSelected = option.Value == value;
        // Rows are filtered against the new value right away.
        ApplyFilter();
    }

    /// <summary>
    /// Each change of the search text filters the whole tree again.
    /// </summary>
    partial void OnSearchTextChanged(string value) => ApplyFilter();

    /// <summary>Re-reads every text, also the names from the maintenance translations.</summary>
    public void UpdateLocalizedTexts()
    {
        TitleText = _languageService.GetAppText(MaintenanceTextIds.TodayMaintenanceTitle);
        SearchWatermark = _languageService.GetAppText(MaintenanceTextIds.Search);
        ExpandAllText = _languageService.GetAppText(MaintenanceTextIds.ExpandAll);
        CollapseAllText = _languageService.GetAppText(MaintenanceTextIds.CollapseAll);
        CompletionStatusText = _languageService.GetAppText(MaintenanceTextIds.CompletionStatus);
        TaskDescriptionText = _languageService.GetAppText(MaintenanceTextIds.TaskDescription);
        CheckText = _languageService.GetAppText(MaintenanceTextIds.Check);
        StatusText = _languageService.GetAppText(MaintenanceTextIds.Status);
        NotesText = _languageService.GetAppText(MaintenanceTextIds.NotesObservations);
        NotesWatermark = _languageService.GetAppText(MaintenanceTextIds.NotesWatermark);
        InsertValueText = _languageService.GetAppText(MaintenanceTextIds.InsertValue);
        AddText = _languageService.GetAppText(MaintenanceTextIds.Add);
        ShowText = _languageService.GetAppText(MaintenanceTextIds.Show);
        LastNoteText = _languageService.GetAppText(MaintenanceTextIds.LastNote);
        LastStatusText = _languageService.GetAppText(MaintenanceTextIds.LastStatus);
        DueDateText = _languageService.GetAppText(MaintenanceTextIds.DueDate);
        CheckAllDailyTasksText = _languageService.GetAppText(MaintenanceTextIds.CheckAllDailyTasks);
        ToggleOpenOkText = _languageService.GetAppText(MaintenanceTextIds.ToggleOpenOk);
        ActivateManualTasksText = _languageService.GetAppText("ActivateManualTasks", "Activate manual tasks");
        SaveText = _languageService.GetAppText("Save", "Save");
        DiscardText = _languageService.GetAppText(MaintenanceTextIds.Discard);

        // The order of this list is the order of the choices shown in each row.
        _statusOptions =
        [
            new MaintenanceTaskStatusOption { Value = UiTaskStatus.NotChecked, Text = _languageService.GetAppText(MaintenanceTextIds.FilterNotChecked) },
            new MaintenanceTaskStatusOption { Value = UiTaskStatus.Ok, Text = _languageService.GetAppText(129) },
            new MaintenanceTaskStatusOption { Value = UiTaskStatus.ActionAndOk, Text = _languageService.GetAppText(MaintenanceTextIds.StatusActionAndOk) },
            new MaintenanceTaskStatusOption { Value = UiTaskStatus.Faulty, Text = _languageService.GetAppText(MaintenanceTextIds.StatusFaulty) }
        ];

        // The options are plain objects, so they are made again rather than changed.
        FilterOptions.Clear();
        // Rebuilt on every call; IsSelected comes from SelectedFilter, so the chosen filter stays
        // marked after a language change.
        foreach (var (value, textId) in new[]
                 {
                     (MaintenanceTaskFilter.All, MaintenanceTextIds.FilterAll),
                     (MaintenanceTaskFilter.NotChecked, MaintenanceTextIds.FilterNotChecked),
                     (MaintenanceTaskFilter.Completed, MaintenanceTextIds.FilterCompleted),
                     (MaintenanceTaskFilter.Faulty, MaintenanceTextIds.FilterFaulty)
                 })
        {
            FilterOptions.Add(new MaintenanceTaskFilterOption
            {
                Value = value,
                Text = _languageService.GetAppText(textId),
                IsSelected = value == SelectedFilter
            });
        }

        // One text set shared by every row; the culture is used for the rows' due dates.
        var taskTexts = new MaintenanceTaskLocalizationTexts(
            _languageService.GetAppText(MaintenanceTextIds.FrequencyWeekly),
            _languageService.GetAppText(MaintenanceTextIds.FrequencyMonthly),
            _languageService.GetAppText(MaintenanceTextIds.FrequencyChainage),
            _languageService.GetAppText(MaintenanceTextIds.FrequencyOperatingHours),
            _languageService.GetAppText(MaintenanceTextIds.FrequencySensor),
            _languageService.GetAppText(MaintenanceTextIds.FrequencyOneTime),
            _languageService.GetAppText(MaintenanceTextIds.FrequencyManual),
            _languageService.GetAppText(MaintenanceTextIds.PulledForward),
            _languageService.GetAppText(MaintenanceTextIds.Overdue),
            GetCulture(_languageService.CurrentLanguage));
        // Assembly and part names are set before the task loop, because each task copies them for
        // searching.
        foreach (var assembly in Assemblies)
        {
            assembly.Name = _translationService.GetText(assembly.NameTranslationId);
            foreach (var part in assembly.Parts)
            {
                part.Name = _translationService.GetText(part.NameTranslationId);
                foreach (var task in part.Tasks)
                {
                    task.AssemblyName = assembly.Name;
                    task.PartName = part.Name;
                    task.Name = _translationService.GetText(task.Definition.InstructionTranslationId);
                    // Replaces the row's labels and options; a row's selected status follows its
                    // DraftStatus.
                    task.ApplyLocalization(taskTexts, _statusOptions);
                }
            }
        }
        // Names may have changed, and the search matches names.
        ApplyFilter();
    }

    /// <summary>
    /// Finds or creates the assembly and part of the task by id, then adds a new row.
    /// </summary>
    private void InsertTask(ActiveMaintenanceTaskDto task)
    {
        var definition = task.TaskDefinition;
        var assembly = Assemblies.FirstOrDefault(a => a.Id == definition.AssemblyId);
        if (assembly is null)
        {
            // The first task seen for an assembly sets its name id and sort order; later tasks of
            // the same assembly do not change them.
            assembly = new MaintenanceTodayAssemblyViewModel
            {
                Id = definition.AssemblyId,
                NameTranslationId = definition.AssemblyNameTranslationId,
                SortOrder = definition.AssemblySortOrder
            };
            InsertSorted(Assemblies, assembly, a => a.SortOrder);
        }

        var part = assembly.Parts.FirstOrDefault(p => p.Id == definition.PartId);
        if (part is null)
        {
            // As with assemblies, the first task of a part sets its name id and sort order.
            part = new MaintenanceTodayPartViewModel
            {
                Id = definition.PartId,
                NameTranslationId = definition.PartNameTranslationId,
                SortOrder = definition.PartSortOrder
            };
            InsertSorted(assembly.Parts, part, p => p.SortOrder);
        }

        // Always adds a new row; AddTask checks the id first and LoadAsync clears the tree, so no
        // id is added twice.
        InsertSorted(part.Tasks, new MaintenanceTodayTaskViewModel(task), t => t.Definition.SortOrder);
    }

    /// <summary>Inserts after the last item whose key is not greater, so equal keys keep arrival order.</summary>
    private static void InsertSorted<T>(ObservableCollection<T> items, T item, Func<T, int> key)
    {
        // Linear scan: with keys [1, 3, 3, 5], inserting key 3 stops at index 3, after both
        // existing 3s.
        var index = 0;
        while (index < items.Count && key(items[index]) <= key(item))
            index++;
        items.Insert(index, item);
    }

    private void SetExpanded(bool isExpanded)
    {
        // Task rows have no expanded state; only assemblies and parts change.
        foreach (var assembly in Assemblies)
        {
            assembly.IsExpanded = isExpanded;
            foreach (var part in assembly.Parts)
                part.IsExpanded = isExpanded;
        }
    }

    /// <summary>Shows the tasks that match the filter and the search text, and the parts and assemblies holding them.</summary>
    private void ApplyFilter()
    {
        // Surrounding spaces are ignored, and a null text counts as no search.
        var search = SearchText?.Trim() ?? string.Empty;
        foreach (var assembly in Assemblies)
        {
            foreach (var part in assembly.Parts)
            {
                foreach (var task in part.Tasks)
                {
                    // A row shows when its saved status matches the filter and the search,
                    // ignoring case, appears in its own, its part's or its assembly's name, so
                    // searching a part name shows all its tasks.
                    task.IsVisible = MatchesFilter(task.Status) &&
                                     (search.Length == 0 ||
                                      task.Name.Contains(search, StringComparison.CurrentCultureIgnoreCase) ||
                                      task.PartName.Contains(search, StringComparison.CurrentCultureIgnoreCase) ||
                                      task.AssemblyName.Contains(search, StringComparison.CurrentCultureIgnoreCase));
                }
                // A part shows only with a visible task, and an assembly only with a visible part.
                part.IsVisible = part.Tasks.Any(task => task.IsVisible);
                // Counts cover all rows of the group, not only the visible ones.
                part.CompletionText = Completion(part.Tasks);
            }
            assembly.IsVisible = assembly.Parts.Any(part => part.IsVisible);
            assembly.CompletionText = Completion(assembly.Tasks);
        }
        // The page-wide count over every row.
        CompletionText = Completion(AllTasks);
    }

    private bool MatchesFilter(UiTaskStatus status) => SelectedFilter switch
    {
        MaintenanceTaskFilter.NotChecked => status == UiTaskStatus.NotChecked,
        MaintenanceTaskFilter.Completed => status is UiTaskStatus.Ok or UiTaskStatus.ActionAndOk,
        MaintenanceTaskFilter.Faulty => status == UiTaskStatus.Faulty,
        _ => true
    };

    private static string Completion(IEnumerable<MaintenanceTodayTaskViewModel> tasks)
    {
        var list = tasks.ToList();
        // Any status but NotChecked counts as done, Faulty included: rows Ok, Faulty and
        // NotChecked give "2/3", and no rows give "0/0".
        return $"{list.Count(task => task.Status != UiTaskStatus.NotChecked)}/{list.Count}";
    }

    /// <summary>
    /// Before the options are built, the enum name is shown.
    /// </summary>
    private string GetStatusText(UiTaskStatus status) =>
        _statusOptions.FirstOrDefault(option => option.Value == status)?.Text ?? status.ToString();

    /// <summary>
    /// Any language not listed here formats as en-GB.
    /// </summary>
    private static CultureInfo GetCulture(SupportedLanguage language) => language switch
    {
        SupportedLanguage.De => CultureInfo.GetCultureInfo("de-DE"),
        SupportedLanguage.It => CultureInfo.GetCultureInfo("it-IT"),
        SupportedLanguage.Es => CultureInfo.GetCultureInfo("es-ES"),
        SupportedLanguage.Fr => CultureInfo.GetCultureInfo("fr-FR"),
        SupportedLanguage.No => CultureInfo.GetCultureInfo("nb-NO"),
        _ => CultureInfo.GetCultureInfo("en-GB")
    };
}
