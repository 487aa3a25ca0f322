/*
 * Drives the errors page. A period from the filter bar arrives through UpdateDataWithFilterAsync,
 * and LoadSummariesAsync combines it with the selected alarm-configuration and error-tag rows to
 * fill the three summary lists. A row command then loads that row's occurrences into Details
 * through LoadDetailsAsync. LoadInitialDataAsync fills the filter lists, and any later change of a
 * row's IsSelected forces a reload of the current period. _loadVersion lets only the newest of
 * overlapping summary loads write its results, and _loadedFilter skips a repeated request for the
 * period already shown.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models;
using SellaTra.Presentation.Models.Localization;
using SellaTra.Presentation.Models.Machines;

namespace SellaTra.Presentation.ViewModels.Shared;

/// <summary>
/// The Errors page: error, warning and alarm summaries of the filter bar's period, the
/// occurrences of a selected row, and two filter lists (warning/alarm configurations and error
/// tags) whose rows are switched on and off by a click. A filter list with every row selected
/// filters nothing; with no row selected its summaries stay empty.
/// </summary>
public partial class ErrorsViewModel : ViewModelBase
{
    private readonly IErrorsService _errorsService;
    private readonly IAlarmService _alarmService;
    private readonly ILanguageService _languageService;
    private readonly ILogger<ErrorsViewModel> _logger;
    /// <summary>
    /// Period of the last accepted request. The detail commands and filter clicks use it and do
    /// nothing while it is still null.
    /// </summary>
    private FilterData? _filter;
    /// <summary>
    /// Period whose summaries are on screen. It is set only by a load that finished and was still
    /// the newest; an equal incoming filter is skipped unless forced.
    /// </summary>
    private FilterData? _loadedFilter;
    private bool _filtersLoaded;
    /// <summary>
    /// Counter stamped on each summary load to tell the newest one apart.
    /// </summary>
    private int _loadVersion;

    [ObservableProperty] private bool _isPageLoading;
    [ObservableProperty] private bool _isDetailsLoading;
    [ObservableProperty] private string _detailsTitle = string.Empty;

    [ObservableProperty] private string _errorsText = string.Empty;
    [ObservableProperty] private string _warningsText = string.Empty;
    [ObservableProperty] private string _alarmsText = string.Empty;
    [ObservableProperty] private string _detailsText = string.Empty;
    [ObservableProperty] private string _alarmFilterText = string.Empty;
    [ObservableProperty] private string _errorFilterText = string.Empty;
    [ObservableProperty] private string _descriptionText = string.Empty;
    [ObservableProperty] private string _countText = string.Empty;
    [ObservableProperty] private string _durationText = string.Empty;
    [ObservableProperty] private string _startText = string.Empty;
    [ObservableProperty] private string _endText = string.Empty;

    public ObservableCollection<ErrorSummary> ErrorSummaries { get; } = new();

    public ObservableCollection<WarningAlarm> WarningSummaries { get; } = new();

    public ObservableCollection<WarningAlarm> AlarmSummaries { get; } = new();

    /// <summary>
    /// Occurrences of the row selected last, newest first.
    /// </summary>
    public ObservableCollection<WarningAlarmDetail> Details { get; } = new();

    public ObservableCollection<SelectableAlarmConfig> AlarmFilters { get; } = new();

    public ObservableCollection<SelectableTag> ErrorFilters { get; } = new();

    public ErrorsViewModel(
        IErrorsService errorsService,
        IAlarmService alarmService,
        ILanguageService languageService,
        ILogger<ErrorsViewModel> logger)
    {
        _errorsService = errorsService;
        _alarmService = alarmService;
        _languageService = languageService;
        _logger = logger;
        _languageService.LanguageChanged += OnLanguageChanged;
        ApplyTexts();
    }

    /// <summary>
    /// Loads the two filter lists once; a click on a filter row then reloads the summaries.
    /// </summary>
    public async Task LoadInitialDataAsync()
    {
        if (_filtersLoaded) return;
        // Set before the awaits, so a second call made while the lists load returns at once.
        _filtersLoaded = true;

        try
        {
            foreach (var config in await _alarmService.GetAllSelectableConfigsAsync())
            {
                // Subscribed per row, so every later IsSelected change reloads the summaries
                // through OnFilterItemChanged.
                config.PropertyChanged += OnFilterItemChanged;
                AlarmFilters.Add(config);
            }

            foreach (var tag in await _errorsService.GetAvailableTagsAsync())
            {
                tag.PropertyChanged += OnFilterItemChanged;
                ErrorFilters.Add(tag);
            }
        }
        catch (Exception ex)
        {
            // Cleared again so the next call retries the load.
            _filtersLoaded = false;
            _logger.LogError(ex, "Loading the errors page filters failed");
        }
    }

    /// <summary>
    /// Takes a FilterData, or a Tuple of FilterData and a force flag. Without the flag, the period
    /// already shown is not loaded again. Called off the UI thread too (DashboardViewModel runs it
    /// in Task.Run), so the work moves to the UI thread first.
    /// </summary>
    [RelayCommand]
    private async Task UpdateDataWithFilterAsync(object parameter)
    {
        if (!Dispatcher.UIThread.CheckAccess())
        {
            // Re-enters this method on the UI thread, where the collections are changed.
            await Dispatcher.UIThread.InvokeAsync(() => UpdateDataWithFilterAsync(parameter));
            return;
        }

        // Example: a Tuple of filter F and true gives (F, true) and reloads even if F is already
        // shown. A bare F gives (F, false). Any other argument, null included, gives a null filter
        // and nothing happens.
        var (filter, force) = parameter switch
        {
            Tuple<FilterData, bool> withFlag => (withFlag.Item1, withFlag.Item2),
            FilterData plain => (plain, false),
            _ => (null, false)
        };
        if (filter == null || (!force && filter == _loadedFilter)) return;

        _filter = filter;
        // _filter is set before loading, so the detail commands use the new period even if this
        // load fails.
        await LoadSummariesAsync();
    }

    [RelayCommand]
    private async Task ViewErrorDetailsAsync(ErrorSummary item)
    {
        if (item == null || _filter == null) return;
        // Error occurrences are fetched by sensor id over the whole filter, and the description
        // becomes the details title.
        await LoadDetailsAsync(item.Description, () => _errorsService.GetErrorDetailsAsync(item.SensorId, _filter));
    }

    [RelayCommand]
    private Task ViewWarningDetailsAsync(WarningAlarm item) => ViewWarningAlarmDetailsAsync(item);

    [RelayCommand]
    private Task ViewAlarmDetailsAsync(WarningAlarm item) => ViewWarningAlarmDetailsAsync(item);

    private async Task ViewWarningAlarmDetailsAsync(WarningAlarm item)
    {
        if (item == null || _filter == null) return;
        var (start, end) = Period(_filter);
        // A null result from the service becomes an empty list, so Details is simply cleared.
        await LoadDetailsAsync(item.NameOfAlarm, async () => await _alarmService.GetWarningAlarmDetailsAsync(item, start, end) ?? []);
    }

    private async Task LoadSummariesAsync()
    {
        // Clicks on filter rows may start loads faster than they finish: only the latest one is shown.
        var version = ++_loadVersion;
        // Captured locally, so a later change of _filter does not alter this load's request.
        var filter = _filter!;
        var (start, end) = Period(filter);
        IsPageLoading = true;
        try
        {
            // SelectedIds gives null when every row is selected, meaning no filter. Example: with
            // two of three configurations selected it gives their two ids; with none selected it
            // gives an empty list.
            var alarmIds = SelectedIds(AlarmFilters, c => c.IsSelected, c => c.Id);
            var errorIds = SelectedIds(ErrorFilters, t => t.IsSelected, t => t.TagID);

            // An empty list skips the backend and yields an empty result. Null does not match {
            // Count: 0 } and goes to the service.
            var errorsTask = errorIds is { Count: 0 }
                ? Task.FromResult(Enumerable.Empty<ErrorSummary>())
                : _errorsService.GetErrorSummariesAsync(filter, errorIds);
            var alertsTask = alarmIds is { Count: 0 }
                ? Task.FromResult((new List<WarningAlarm>(), new List<WarningAlarm>()))
                : _alarmService.GetWarningAndAlarmSummariesAsync(start, end, alarmIds);

            // Both requests are started before either is awaited, so they run side by side.
            var errors = await errorsTask;
            var (warnings, alarms) = await alertsTask;
            // Example: load 1 takes version 1, then a click starts load 2 with version 2. When
            // load 1 finishes, 1 differs from 2, so it returns without touching the lists.
            if (version != _loadVersion) return;

            Replace(ErrorSummaries, errors);
            Replace(WarningSummaries, warnings);
            Replace(AlarmSummaries, alarms);
            // Occurrences from the previous period no longer match the new summaries, so they and
            // their title are cleared.
            Details.Clear();
            DetailsTitle = string.Empty;
            // Recorded only here, so a failed load leaves the same period requestable again.
            _loadedFilter = filter;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Loading the errors page failed");
        }
        finally
        {
            // Only the newest load clears the flag. A superseded load leaves the indicator on for
            // the load still running.
            if (version == _loadVersion) IsPageLoading = false;
        }
    }

    private async Task LoadDetailsAsync(string title, Func<Task<IEnumerable<WarningAlarmDetail>>> load)
    {
        IsDetailsLoading = true;
        try
        {
            var details = await load();
            // Times are converted to local time first, then sorted newest first. Replace
            // enumerates this query only after clearing Details.
            Replace(Details, details.Select(ToLocalTime).OrderByDescending(d => d.StartTime));
            DetailsTitle = title;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Loading the details of {Title} failed", title);
        }
        finally
        {
            IsDetailsLoading = false;
        }
    }

    private void OnFilterItemChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(SelectableTag.IsSelected) || _filter == null) return;
        // Forced, because the period is unchanged and would otherwise be skipped as already
        // loaded.
        UpdateDataWithFilterCommand.Execute(new Tuple<FilterData, bool>(_filter, true));
    }

    /// <summary>
    /// Null when every row is selected (no filter), else the ids of the selected rows.
    /// </summary>
    private static List<int>? SelectedIds<T>(IReadOnlyCollection<T> items, Func<T, bool> isSelected, Func<T, int> id) =>
        items.All(isSelected) ? null : items.Where(isSelected).Select(id).Distinct().ToList();

    /// <summary>
    /// Joins each date's day with its time of day. Example: dates A to B with times 06:00 to 18:00
    /// give A at 06:00 to B at 18:00.
    /// </summary>
    private static (DateTime Start, DateTime End) Period(FilterData filter) =>
        (filter.DateRange.From.Date + filter.TimeRange.From, filter.DateRange.To.Date + filter.TimeRange.To);

    /// <summary>
    /// The backend's times shown in local time.
    /// </summary>
    private static WarningAlarmDetail ToLocalTime(WarningAlarmDetail detail) => new()
    {
        StartTime = detail.StartTime.ToLocalTime(),
        EndTime = detail.EndTime?.ToLocalTime(),
        DurationInSeconds = detail.DurationInSeconds
    };

    private static void Replace<T>(ObservableCollection<T> target, IEnumerable<T> items)
    {
        target.Clear();
        foreach (var item in items) target.Add(item);
    }

    private void ApplyTexts()
    {
        // Every caption property is reassigned so bindings pick up the current language.
        ErrorsText = _languageService.GetAppText("Errors", "Errors");
        WarningsText = _languageService.GetAppText("Warnings", "Warnings");
        AlarmsText = _languageService.GetAppText("Alarms", "Alarms");
        DetailsText = _languageService.GetAppText("Details", "Details");
        AlarmFilterText = _languageService.GetAppText("WarningAlarmFilter", "Warnings and alarms shown");
        ErrorFilterText = _languageService.GetAppText("ErrorFilter", "Errors shown");
        DescriptionText = _languageService.GetAppText("Description", "Description");
        CountText = _languageService.GetAppText("Count", "Count");
        DurationText = _languageService.GetAppText("Duration", "Duration");
        StartText = _languageService.GetAppText("Start", "Start");
        EndText = _languageService.GetAppText("End", "End");
    }

    private void OnLanguageChanged(object? sender, SupportedLanguage e) => ApplyTexts();

    public override void Dispose()
    {
        // Detached so the language service no longer calls into a disposed page.
        _languageService.LanguageChanged -= OnLanguageChanged;
        base.Dispose();
    }
}
