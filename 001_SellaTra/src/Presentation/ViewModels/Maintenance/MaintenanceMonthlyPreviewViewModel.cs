/*
 * Shows the monthly schedules as a tree of assemblies, parts and tasks, built from the API's
 * preview list, and reports totals over it. The tree is sorted by assembly and part sort orders
 * and then by due date. Names come from the translation service and labels from the language
 * service. UpdateLocalizedTexts rewrites them on the existing tree and also runs after every
 * rebuild. A pull-forward asks for confirmation and then awaits every PullForwardRequested handler
 * in turn; this class makes no API change itself. CanInteract, set from outside, gates the command
 * together with each item's own CanPullForward.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Data.DTOs;
using SellaTra.Presentation.Models.Maintenance;
using SellaTra.Presentation.Models.Localization;
using SellaTra.Presentation.ViewModels;
namespace SellaTra.Presentation.ViewModels.Maintenance;
/// <summary>
/// The monthly preview: mirrors <see cref="MaintenanceWeeklyPreviewViewModel"/> with the monthly
/// schedules and texts.
/// </summary>
public partial class MaintenanceMonthlyPreviewViewModel : ViewModelBase
{
    private readonly IDialogService _dialogService;
    private readonly ILanguageService _languageService;
    private readonly IMaintenanceApiService _maintenanceApiService;
    private readonly IMaintenanceTranslationService _translationService;

    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private bool _canInteract;
    [ObservableProperty] private string _titleText = string.Empty;
    [ObservableProperty] private string _descriptionText = string.Empty;
    [ObservableProperty] private string _totalText = string.Empty;
    [ObservableProperty] private string _activeText = string.Empty;
    [ObservableProperty] private string _overdueText = string.Empty;
    [ObservableProperty] private string _assemblyPartText = string.Empty;
    [ObservableProperty] private string _taskDescriptionText = string.Empty;
    [ObservableProperty] private string _lastCompletedText = string.Empty;
    [ObservableProperty] private string _nextDueText = string.Empty;
    [ObservableProperty] private string _statusText = string.Empty;
    [ObservableProperty] private string _actionText = string.Empty;
    /// <summary>
    /// Dialog texts are cached here by UpdateLocalizedTexts and read only when the pull-forward
    /// dialog is built, so the dialog uses the language of the last update.
    /// </summary>
    private string _pullForwardDialogTitle = string.Empty;
    private string _pullForwardQuestion = string.Empty;
    private string _currentDueDateText = string.Empty;
    private string _addedToTodayText = string.Empty;
    private string _pullForwardText = string.Empty;
    private string _cancelText = string.Empty;
    public ObservableCollection<MaintenanceMonthlyPreviewAssemblyViewModel> Assemblies { get; } = new();
    /// <summary>
    /// Flattens the tree lazily, so each count walks all tasks again on every read. The counts
    /// raise no change notification on their own; RefreshCounts raises it.
    /// </summary>
    public IEnumerable<MaintenanceMonthlyPreviewItemViewModel> AllTasks => Assemblies.SelectMany(assembly => assembly.Parts).SelectMany(part => part.Tasks);
    public int TotalCount => AllTasks.Count();
    public int ActiveCount => AllTasks.Count(task => task.HasActiveInstance);
    public int OverdueCount => AllTasks.Count(task => task.IsOverdue);
    /// <summary>
    /// Handlers return a Task so that PullForwardAsync can await each one in turn, which a plain
    /// Action event would not allow.
    /// </summary>
    public event Func<MaintenanceMonthlyPreviewItemViewModel, Task>? PullForwardRequested;
    public MaintenanceMonthlyPreviewViewModel(
        IDialogService dialogService,
        ILanguageService languageService,
        IMaintenanceApiService maintenanceApiService,
        IMaintenanceTranslationService translationService)
    {
        _dialogService = dialogService;
        _languageService = languageService;
        _maintenanceApiService = maintenanceApiService;
        _translationService = translationService;
        // At this point Assemblies is still empty, so only the header labels and the cached dialog
        // texts are filled.
        UpdateLocalizedTexts();
    }
    /// <summary>
    /// API exceptions reach the caller. On failure BuildTaskTree is skipped, so the previous tree
    /// stays and only IsLoading is reset.
    /// </summary>
    public async Task LoadAsync(string machineCode, CancellationToken cancellationToken = default)
    {
        IsLoading = true;
        try
        {
            var tasks = await _maintenanceApiService.GetPreviewTasksAsync(machineCode, MaintenanceFrequencyType.Monthly, cancellationToken);
            BuildTaskTree(tasks);
        }
        finally
        {
            IsLoading = false;
        }
    }
    private void BuildTaskTree(IReadOnlyList<MaintenancePreviewTaskDto> source)
    {
        // Rebuilt from scratch each time, so collapsed assemblies open again, since every new
        // assembly starts with IsExpanded set to true.
        Assemblies.Clear();
        // The anonymous key compares all three fields by value, so one AssemblyId with two
        // different name ids or sort orders forms two groups. OrderBy is stable, so equal sort
        // orders keep the order of the API list.
        foreach (var assemblyGroup in source
                     .GroupBy(task => new
                     {
                         task.TaskDefinition.AssemblyId,
                         task.TaskDefinition.AssemblyNameTranslationId,
                         task.TaskDefinition.AssemblySortOrder
                     })
                     .OrderBy(group => group.Key.AssemblySortOrder))
        {
            var assemblyVm = new MaintenanceMonthlyPreviewAssemblyViewModel
            {
                Id = assemblyGroup.Key.AssemblyId,
                NameTranslationId = assemblyGroup.Key.AssemblyNameTranslationId,
                Name = _translationService.GetText(assemblyGroup.Key.AssemblyNameTranslationId),
                IsExpanded = true
            };
            foreach (var partGroup in assemblyGroup
                         .GroupBy(task => new
                         {
                             task.TaskDefinition.PartId,
                             task.TaskDefinition.PartNameTranslationId,
                             task.TaskDefinition.PartSortOrder
                         })
                         .OrderBy(group => group.Key.PartSortOrder))
            {
                var partVm = new MaintenanceMonthlyPreviewPartViewModel
                {
                    Id = partGroup.Key.PartId,
                    NameTranslationId = partGroup.Key.PartNameTranslationId,
                    Name = _translationService.GetText(partGroup.Key.PartNameTranslationId)
                };
                // Earliest due date first, with the definition sort order breaking ties. For
                // example, two tasks due on the same day with SortOrder 2 and 1 list the 1 first.
                foreach (var preview in partGroup.OrderBy(task => task.DueDate).ThenBy(task => task.TaskDefinition.SortOrder))
                {
                    // Assembly and part names are copied into each item as text, which is why
                    // UpdateLocalizedTexts writes them again after a language change.
                    partVm.Tasks.Add(new MaintenanceMonthlyPreviewItemViewModel
                    {
                        ScheduleId = preview.ScheduleDefinitionId,
                        TaskDefinitionId = preview.TaskDefinition.Id,
                        InstructionTranslationId = preview.TaskDefinition.InstructionTranslationId,
                        AssemblyName = assemblyVm.Name,
                        PartName = partVm.Name,
                        Description = _translationService.GetText(preview.TaskDefinition.InstructionTranslationId),
                        LastCompletedAt = preview.LastPerformedAt,
                        NextDueDate = preview.DueDate,
                        HasActiveInstance = preview.IsActive
                    });
                }
                assemblyVm.Parts.Add(partVm);
            }
            Assemblies.Add(assemblyVm);
        }
        // The build sets neither FrequencyText nor the per-task localization; UpdateLocalizedTexts
        // fills both, and RefreshCounts then announces the new totals and re-evaluates the
        // command.
        UpdateLocalizedTexts();
        RefreshCounts();
    }
    public void UpdateLocalizedTexts()
    {
        TitleText = _languageService.GetAppText(MaintenanceTextIds.MonthlyPreviewTitle);
        DescriptionText = _languageService.GetAppText(MaintenanceTextIds.MonthlyPreviewDescription);
        TotalText = _languageService.GetAppText(30);
        ActiveText = _languageService.GetAppText(MaintenanceTextIds.PreviewActive);
        OverdueText = _languageService.GetAppText(MaintenanceTextIds.PreviewOverdue);
        AssemblyPartText = _languageService.GetAppText(MaintenanceTextIds.AssemblyPart);
        TaskDescriptionText = _languageService.GetAppText(MaintenanceTextIds.TaskDescription);
        LastCompletedText = _languageService.GetAppText(MaintenanceTextIds.PreviewLastCompleted);
        NextDueText = _languageService.GetAppText(MaintenanceTextIds.PreviewNextDue);
        StatusText = _languageService.GetAppText(MaintenanceTextIds.Status);
        ActionText = _languageService.GetAppText(MaintenanceTextIds.PreviewAction);
        _pullForwardDialogTitle = _languageService.GetAppText(MaintenanceTextIds.PullForwardDialogTitle);
        _pullForwardQuestion = _languageService.GetAppText(MaintenanceTextIds.PullForwardMonthlyQuestion);
        _currentDueDateText = _languageService.GetAppText(MaintenanceTextIds.CurrentDueDate);
        _addedToTodayText = _languageService.GetAppText(MaintenanceTextIds.AddedToToday);
        _pullForwardText = _languageService.GetAppText(MaintenanceTextIds.PullForward);
        _cancelText = _languageService.GetAppText(76);

        // Built once per pass and shared by every task, together with the culture of the current
        // language.
        var localizationTexts = CreatePreviewLocalizationTexts();
        var monthlyText = _languageService.GetAppText(MaintenanceTextIds.FrequencyMonthly);
        foreach (var assembly in Assemblies)
        {
            assembly.Name = _translationService.GetText(assembly.NameTranslationId);
            assembly.FrequencyText = monthlyText;

            foreach (var part in assembly.Parts)
            {
                part.Name = _translationService.GetText(part.NameTranslationId);

                foreach (var task in part.Tasks)
                {
                    task.AssemblyName = assembly.Name;
                    task.PartName = part.Name;
                    task.Description = _translationService.GetText(task.InstructionTranslationId);
                    task.ApplyLocalization(localizationTexts);
                }
            }
        }
    }
    /// <summary>
    /// With concurrent executions off, the toolkit keeps the command from starting again while one
    /// pull-forward, including its dialog and handlers, is still running.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanPullForward), AllowConcurrentExecutions = false)]
    private async Task PullForwardAsync(MaintenanceMonthlyPreviewItemViewModel? task)
    {
        // Checked again here because Execute can be called with null or with an item that cannot
        // be pulled forward.
        if (task is not { CanPullForward: true })
        {
            return;
        }
        // In a raw string literal the indentation of the closing quotes is removed from every
        // line; the blank lines separate the question, the location, the due date and the note.
        var message = $"""
            {_pullForwardQuestion}

            {task.AssemblyName} · {task.PartName}
            {task.Description}

            {_currentDueDateText}: {task.NextDueText}

            {_addedToTodayText}
            """;
        var isConfirmed = await _dialogService.ConfirmAsync(
            _pullForwardDialogTitle,
            message,
            _pullForwardText,
            _cancelText);
        // A cancelled dialog or an event without subscribers ends the command without any change.
        if (!isConfirmed || PullForwardRequested is null)
        {
            return;
        }
        // The handlers are awaited one by one, because invoking the multicast delegate directly
        // would return only the last handler's Task. An exception in one handler stops the later
        // ones and leaves the command.
        foreach (var handler in PullForwardRequested.GetInvocationList().Cast<Func<MaintenanceMonthlyPreviewItemViewModel, Task>>())
        {
            await handler(task);
        }
    }
    /// <summary>
    /// Both conditions must hold: a person is chosen on the page (CanInteract) and the item itself
    /// allows a pull-forward.
    /// </summary>
    private bool CanPullForward(MaintenanceMonthlyPreviewItemViewModel? task)
        => CanInteract && task?.CanPullForward == true;
    public void SetCanInteract(bool canInteract)
    {
        CanInteract = canInteract;
    }
    partial void OnCanInteractChanged(bool value)
    {
        // Every row's button state depends on CanInteract, so the command is re-evaluated each
        // time the flag flips.
        PullForwardCommand.NotifyCanExecuteChanged();
    }
    private MaintenancePreviewLocalizationTexts CreatePreviewLocalizationTexts()
        => new(
            _languageService.GetAppText(MaintenanceTextIds.PreviewActiveInToday),
            _languageService.GetAppText(MaintenanceTextIds.PreviewDueToday),
            _languageService.GetAppText(MaintenanceTextIds.PreviewDueInOneDay),
            _languageService.GetAppText(MaintenanceTextIds.PreviewDueInDays),
            _languageService.GetAppText(MaintenanceTextIds.PreviewOneDayOverdue),
            _languageService.GetAppText(MaintenanceTextIds.PreviewDaysOverdue),
            _languageService.GetAppText(MaintenanceTextIds.PreviewNever),
            _languageService.GetAppText(MaintenanceTextIds.PullForward),
            _languageService.GetAppText(MaintenanceTextIds.PreviewActiveAction),
            GetCulture(_languageService.CurrentLanguage));
    /// <summary>
    /// The counts are computed properties, so after each rebuild the change has to be announced by
    /// hand, or bound views would keep the old totals.
    /// </summary>
    private void RefreshCounts()
    {
        OnPropertyChanged(nameof(TotalCount));
        OnPropertyChanged(nameof(ActiveCount));
        OnPropertyChanged(nameof(OverdueCount));
        PullForwardCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Maps each language to a formatting culture; No maps to nb-NO, and any value not listed falls
    /// back to en-GB.
    /// </summary>
    private static System.Globalization.CultureInfo GetCulture(SupportedLanguage language)
        => language switch
        {
            SupportedLanguage.De => System.Globalization.CultureInfo.GetCultureInfo("de-DE"),
            SupportedLanguage.It => System.Globalization.CultureInfo.GetCultureInfo("it-IT"),
            SupportedLanguage.Es => System.Globalization.CultureInfo.GetCultureInfo("es-ES"),
            SupportedLanguage.Fr => System.Globalization.CultureInfo.GetCultureInfo("fr-FR"),
            SupportedLanguage.No => System.Globalization.CultureInfo.GetCultureInfo("nb-NO"),
            _ => System.Globalization.CultureInfo.GetCultureInfo("en-GB")
        };
}
