/*
 * Coordinates the maintenance checklist page. It loads one machine's texts, persons, Today tab and
 * both previews, and shares one assignee list with Today. The chosen person is written through to
 * the session state and, through SetCanInteract, decides whether all three tabs take input.
 * Pull-forward events from the previews call the API with that person, add the returned task to
 * Today and reload both previews; changes reported by Today reload the previews too. Leaving the
 * page checks Today for unsaved input according to the leave behavior, and Dispose removes every
 * subscription made in the constructor.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Data.DTOs;
using SellaTra.Presentation.Models.Localization;
using SellaTra.Presentation.Models.Maintenance;
using SellaTra.Presentation.ViewModels.Dialogs;

namespace SellaTra.Presentation.ViewModels.Maintenance;

/// <summary>
/// The maintenance checklist page: the menu target (Maintenance > Checklist). Hosts the Today tab and
/// the weekly and monthly previews, holds the responsible person (kept in
/// <see cref="MaintenanceSessionState"/>; without one nothing can be changed), carries out pull-forward
/// requests of the previews, and guards leaving while Today holds unsaved input.
/// </summary>
public partial class MaintenanceChecklistViewModel : ViewModelBase, INavigationGuard
{
    private readonly ILogger<MaintenanceChecklistViewModel> _logger;
    private readonly ILanguageService _languageService;
    private readonly IProjectMachineContext _projectMachineContext;
    private readonly IMaintenanceApiService _maintenanceApiService;
    private readonly IMaintenanceTranslationService _translationService;
    private readonly IDialogService _dialogService;
    private readonly MaintenanceSessionState _sessionState;
    /// <summary>
    /// Set by LoadAsync only when a non-empty machine code is selected. The pull-forward and
    /// Today-change handlers read it, so they work on the machine loaded last, not on whatever the
    /// context currently selects.
    /// </summary>
    private string _machineCode = string.Empty;

    /// <summary>
    /// Every change is written through to the session state by OnSelectedAssigneeChanged, and it
    /// also unlocks or locks the three tabs.
    /// </summary>
    [ObservableProperty] private MaintenanceAssignee? _selectedAssignee;
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private string _errorMessage = string.Empty;
    [ObservableProperty] private string _titleText = string.Empty;
    [ObservableProperty] private string _todayText = string.Empty;
    [ObservableProperty] private string _previewWeeklyText = string.Empty;
    [ObservableProperty] private string _previewMonthlyText = string.Empty;
    [ObservableProperty] private string _assignedText = string.Empty;
    [ObservableProperty] private string _selectResponsiblePersonText = string.Empty;

    public MaintenanceChecklistViewModel(
        ILogger<MaintenanceChecklistViewModel> logger,
        ILanguageService languageService,
        IProjectMachineContext projectMachineContext,
        IMaintenanceApiService maintenanceApiService,
        IMaintenanceTranslationService translationService,
        IDialogService dialogService,
        MaintenanceSessionState sessionState,
        MaintenanceTodayViewModel today,
        MaintenanceWeeklyPreviewViewModel weeklyPreview,
        MaintenanceMonthlyPreviewViewModel monthlyPreview)
    {
        _logger = logger;
        _languageService = languageService;
        _projectMachineContext = projectMachineContext;
        _maintenanceApiService = maintenanceApiService;
        _translationService = translationService;
        _dialogService = dialogService;
        _sessionState = sessionState;
        Today = today;
        WeeklyPreview = weeklyPreview;
        MonthlyPreview = monthlyPreview;
        // Today receives this same collection instance, so the Clear and Add calls in LoadAsync
        // reach Today without the list being passed again.
        Today.Assignees = Assignees;

        // Both previews report to one handler, which takes the monthly item type; the handler only
        // reads ScheduleId from the item.
        WeeklyPreview.PullForwardRequested += OnPullForwardRequestedAsync;
        MonthlyPreview.PullForwardRequested += OnPullForwardRequestedAsync;
        Today.TasksChanged += OnTodayTasksChangedAsync;
        _languageService.LanguageChanged += OnLanguageChanged;
        // Fills the texts once at construction; later language switches arrive through
        // LanguageChanged.
        UpdateLocalizedTexts();
    }

    public MaintenanceTodayViewModel Today { get; }

    public MaintenanceWeeklyPreviewViewModel WeeklyPreview { get; }

    public MaintenanceMonthlyPreviewViewModel MonthlyPreview { get; }

    public ObservableCollection<MaintenanceAssignee> Assignees { get; } = new();

    /// <summary>
    /// Loads the selected machine's maintenance texts, persons, today's tasks and both previews;
    /// the responsible person of this session is chosen again.
    /// </summary>
    [RelayCommand]
    public async Task LoadAsync()
    {
        var machineCode = _projectMachineContext.SelectedMachineCode;
        // With no machine selected nothing is loaded, IsLoading is not touched and the earlier
        // content stays on screen.
        if (string.IsNullOrEmpty(machineCode))
            return;

        _machineCode = machineCode;
        IsLoading = true;
        ErrorMessage = string.Empty;
        try
        {
            // Translations are loaded before the tabs, because the tabs resolve assembly, part and
            // task names through the translation service while they build their trees.
            await _translationService.LoadAsync(machineCode);
            var persons = await _maintenanceApiService.GetPersonsAsync(machineCode);
            // Clearing the list may clear the selection through the view, so the kept id is read first.
            var assigneeId = _sessionState.SelectedAssigneeId;
            Assignees.Clear();
            foreach (var person in persons)
                Assignees.Add(new MaintenanceAssignee { Id = person.Id, DisplayName = person.DisplayName });
            // If the kept id is null or belongs to none of the returned persons, FirstOrDefault
            // yields null and no person is selected.
            SelectedAssignee = Assignees.FirstOrDefault(a => a.Id == assigneeId);
            // Called explicitly because the generated change callback runs only when the value
            // differs; a selection that stays null would otherwise leave the tabs in their earlier
            // state.
            ApplyCanInteract();

            // The tabs load one after another; an exception in any of them skips the rest and
            // shows the load-failed text, while the parts already loaded keep their data.
            await Today.LoadAsync(machineCode);
            await WeeklyPreview.LoadAsync(machineCode);
            await MonthlyPreview.LoadAsync(machineCode);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Loading the maintenance checklist of {MachineCode} failed", machineCode);
            ErrorMessage = _languageService.GetAppText(MaintenanceTextIds.MaintenanceLoadFailed);
        }
        finally
        {
            // Runs on success and failure alike, so the busy indicator never stays on.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Returns true when leaving may go ahead. PersistedStateReset always discards and forgets the
    /// person; otherwise a clean Today lets the user leave at once, Discard drops the edits
    /// silently, and any other behavior asks the user.
    /// </summary>
    public async Task<bool> CanNavigateAwayAsync(NavigationLeaveBehavior behavior = NavigationLeaveBehavior.Prompt)
    {
        if (behavior == NavigationLeaveBehavior.PersistedStateReset)
        {
            Today.DiscardChanges();
            _sessionState.Clear();
            // Going to null runs OnSelectedAssigneeChanged, which writes null to the session again
            // and locks all three tabs.
            SelectedAssignee = null;
            return true;
        }

        if (!Today.HasUnsavedChanges)
            return true;

        if (behavior == NavigationLeaveBehavior.Discard)
        {
            Today.DiscardChanges();
            return true;
        }

        // Each dirty task becomes one line such as "• Pump: Check seal". The query runs only when
        // string.Join reads it, so two dirty tasks give two lines in the dialog.
        var changedTasks = Today.AllTasks.Where(task => task.IsDirty).Select(task => $"• {task.PartName}: {task.Name}");
        var answer = await _dialogService.AskUnsavedChangesAsync(
            _languageService.GetAppText(MaintenanceTextIds.UnsavedChanges),
            string.Join(Environment.NewLine, changedTasks),
            _languageService.GetAppText("Save", "Save"),
            _languageService.GetAppText(MaintenanceTextIds.Discard),
            _languageService.GetAppText(76));
        // Save lets the user leave only if Today.SaveAsync reports success. Any other answer than
        // Save or Discard keeps the user on the page.
        switch (answer)
        {
            case UnsavedChangesDialogResult.Save:
                return await Today.SaveAsync();
            case UnsavedChangesDialogResult.Discard:
                Today.DiscardChanges();
                return true;
            default:
                return false;
        }
    }

    partial void OnSelectedAssigneeChanged(MaintenanceAssignee? value)
    {
        _sessionState.SelectedAssigneeId = value?.Id;
        ApplyCanInteract();
    }

    /// <summary>Changes need a responsible person: the tabs take input only while one is chosen.</summary>
    private void ApplyCanInteract()
    {
        var canInteract = SelectedAssignee is not null;
        Today.SetCanInteract(canInteract);
        WeeklyPreview.SetCanInteract(canInteract);
        MonthlyPreview.SetCanInteract(canInteract);
    }

    /// <summary>
    /// A confirmed pull-forward of either preview: the schedule's task becomes active, shows in Today,
    /// and both previews are read again.
    /// </summary>
    private async Task OnPullForwardRequestedAsync(MaintenanceMonthlyPreviewItemViewModel item)
    {
        // Without a person in the session the request is dropped without a message; the pattern
        // also unwraps the nullable id into personId.
        if (_sessionState.SelectedAssigneeId is not int personId)
            return;

        ErrorMessage = string.Empty;
        try
        {
            var task = await _maintenanceApiService.PullForwardAsync(_machineCode, item.ScheduleId,
                new PullForwardMaintenanceTaskRequestDto { PerformedByPersonId = personId });
            // The task returned by the API goes straight into Today. Both previews are then read
            // again, so they show the schedule as the server now has it.
            Today.AddTask(task);
            await WeeklyPreview.LoadAsync(_machineCode);
            await MonthlyPreview.LoadAsync(_machineCode);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Pulling forward maintenance schedule {ScheduleId} failed", item.ScheduleId);
            // The exception's own message is appended after the localized save-failed text.
            ErrorMessage = $"{_languageService.GetAppText(MaintenanceTextIds.MaintenanceSaveFailed)}: {ex.Message}";
        }
    }

    /// <summary>A change in Today (last completion, active instance): both previews are read again.</summary>
    private async Task OnTodayTasksChangedAsync()
    {
        // Reload failures are logged and shown here rather than passed back to the code that
        // raised TasksChanged.
        try
        {
            await WeeklyPreview.LoadAsync(_machineCode);
            await MonthlyPreview.LoadAsync(_machineCode);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Reloading the maintenance previews of {MachineCode} failed", _machineCode);
            ErrorMessage = _languageService.GetAppText(MaintenanceTextIds.MaintenanceLoadFailed);
        }
    }

    private void OnLanguageChanged(object? sender, SupportedLanguage language) => UpdateLocalizedTexts();

    /// <summary>
    /// Also refreshes the three tabs, so a single language switch updates the whole page.
    /// </summary>
    public void UpdateLocalizedTexts()
    {
        TitleText = _languageService.GetAppText(MaintenanceTextIds.MaintenanceChecklist);
        TodayText = _languageService.GetAppText(MaintenanceTextIds.Today);
        PreviewWeeklyText = _languageService.GetAppText(MaintenanceTextIds.PreviewWeekly);
        PreviewMonthlyText = _languageService.GetAppText(MaintenanceTextIds.PreviewMonthly);
        AssignedText = _languageService.GetAppText(MaintenanceTextIds.Assigned);
        SelectResponsiblePersonText = _languageService.GetAppText(MaintenanceTextIds.SelectResponsiblePerson);
        Today.UpdateLocalizedTexts();
        WeeklyPreview.UpdateLocalizedTexts();
        MonthlyPreview.UpdateLocalizedTexts();
    }

    /// <summary>
    /// Removes the same handlers that the constructor attached, so the language service and the
    /// tabs no longer hold references to this view model.
    /// </summary>
    public override void Dispose()
    {
        WeeklyPreview.PullForwardRequested -= OnPullForwardRequestedAsync;
        MonthlyPreview.PullForwardRequested -= OnPullForwardRequestedAsync;
        Today.TasksChanged -= OnTodayTasksChangedAsync;
        _languageService.LanguageChanged -= OnLanguageChanged;
        base.Dispose();
    }
}
