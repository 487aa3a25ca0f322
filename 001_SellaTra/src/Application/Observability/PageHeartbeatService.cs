/*
 * Follows which view model the main view model shows and keeps TelemetryContext's page, label and
 * sub-page attributes current. Start hooks the main view model, its navigation items and the
 * current page view model, and a timer logs a heartbeat with the seconds spent on the current
 * page. Page state is shared between UI event handlers and the timer callback, which runs off the
 * UI thread, so it is read and written under _gate. Start must come before any heartbeat, and
 * Dispose detaches every handler and stops the timer.
 */
using SellaTra.Presentation.Models.Auth;
using SellaTra.Presentation.ViewModels;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace SellaTra.Application.Observability;

/// <summary>
/// Emits a periodic heartbeat while the user remains on the same page.
/// </summary>
public sealed class PageHeartbeatService : IDisposable
{
    private readonly TimeSpan _interval;
    private readonly ILogger<PageHeartbeatService> _logger;
    /// <summary>
    /// Guards _page, _pageLabel, _subPage and _pageEnteredAt across the UI thread and the timer
    /// thread.
    /// </summary>
    private readonly object _gate = new();
    private IDisposable? _timerSubscription;
    private MainViewModel? _mainViewModel;
    private ViewModelBase? _currentViewModel;
    private string? _page;
    private string? _pageLabel;
    private string? _subPage;
    private DateTimeOffset _pageEnteredAt = DateTimeOffset.UtcNow;
    private bool _disposed;

    public PageHeartbeatService(TimeSpan interval, ILogger<PageHeartbeatService> logger)
    {
        _interval = interval;
        _logger = logger;
    }

    public void Start(MainViewModel mainViewModel)
    {
        ArgumentNullException.ThrowIfNull(mainViewModel);
        if (_disposed)
            throw new ObjectDisposedException(nameof(PageHeartbeatService));
        // Starting again with the same main view model does nothing; a different one has the old
        // handlers removed first, so events never arrive twice.
        if (ReferenceEquals(_mainViewModel, mainViewModel))
            return;

        if (_mainViewModel is not null)
        {
            _mainViewModel.PropertyChanged -= OnMainViewModelPropertyChanged;
            _mainViewModel.Items.CollectionChanged -= OnNavigationItemsChanged;
        }

        _mainViewModel = mainViewModel;
        mainViewModel.PropertyChanged += OnMainViewModelPropertyChanged;
        mainViewModel.Items.CollectionChanged += OnNavigationItemsChanged;
        SetCurrentViewModel(mainViewModel.CurrentViewModel);

        // The timer is created only once; switching view models reuses it and keeps its interval
        // phase.
        _timerSubscription ??= System.Reactive.Linq.Observable.Interval(_interval)
            .Subscribe(_ => EmitHeartbeat());

        // Logs a heartbeat at once so page entry is recorded without waiting a full interval.
        EmitHeartbeat();
    }

    public void Dispose()
    {
        // Dispose runs only once; later calls return at once.
        if (_disposed)
            return;

        _disposed = true;
        _timerSubscription?.Dispose();
        _timerSubscription = null;

        if (_mainViewModel is not null)
        {
            _mainViewModel.PropertyChanged -= OnMainViewModelPropertyChanged;
            _mainViewModel.Items.CollectionChanged -= OnNavigationItemsChanged;
        }

        if (_currentViewModel is not null)
            _currentViewModel.PropertyChanged -= OnCurrentViewModelPropertyChanged;

        _mainViewModel = null;
        _currentViewModel = null;
        GC.SuppressFinalize(this);
    }

    private void OnMainViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only a change of the shown page matters here; other main view model properties are
        // ignored.
        if (e.PropertyName == nameof(MainViewModel.CurrentViewModel))
            SetCurrentViewModel(_mainViewModel?.CurrentViewModel);
    }

    private void OnCurrentViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Any property change on the page re-reads the sub-page, but only a different value resets
        // the time counter, so heartbeats measure time on the current sub-page.
        var subPage = ResolveSubPage(_currentViewModel);
        var changed = false;
        lock (_gate)
        {
            if (!string.Equals(_subPage, subPage, StringComparison.Ordinal))
            {
                _subPage = subPage;
                _pageEnteredAt = DateTimeOffset.UtcNow;
                changed = true;
            }
        }

        if (changed)
            PublishPage();
    }

    private void OnNavigationItemsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Navigation items can change after the page is shown, so the label is looked up again;
        // the time counter is not reset.
        var pageLabel = ResolvePageLabel(_currentViewModel);
        var changed = false;
        lock (_gate)
        {
            if (!string.Equals(_pageLabel, pageLabel, StringComparison.Ordinal))
            {
                _pageLabel = pageLabel;
                changed = true;
            }
        }

        if (changed)
            PublishPage();
    }

    private void SetCurrentViewModel(ViewModelBase? viewModel)
    {
        // The handler moves from the old page to the new one, so events from an old page cannot
        // change state.
        if (_currentViewModel is not null)
            _currentViewModel.PropertyChanged -= OnCurrentViewModelPropertyChanged;

        _currentViewModel = viewModel;
        if (_currentViewModel is not null)
            _currentViewModel.PropertyChanged += OnCurrentViewModelPropertyChanged;

        lock (_gate)
        {
            // A null view model sets _page to null, which stops heartbeats and removes the page
            // attributes when published.
            _page = viewModel?.GetType().Name;
            _pageLabel = ResolvePageLabel(viewModel);
            _subPage = ResolveSubPage(viewModel);
            _pageEnteredAt = DateTimeOffset.UtcNow;
        }

        PublishPage();
    }

    private void PublishPage()
    {
        lock (_gate)
        {
            TelemetryContext.SetPage(_page, _pageLabel, _subPage);
        }
    }

    private void EmitHeartbeat()
    {
        string? page;
        string? label;
        string? subPage;
        long secondsOnPage;

        lock (_gate)
        {
            if (_page is null)
                return;
            page = _page;
            label = _pageLabel;
            subPage = _subPage;
            // Truncated to whole seconds, e.g. 299.9 s reports 299.
            secondsOnPage = (long)(DateTimeOffset.UtcNow - _pageEnteredAt).TotalSeconds;
        }

        // Values are copied under the lock and logged outside it, so logging never holds _gate.
        // The label falls back to the type name and a missing sub-page prints "-".
        _logger.LogInformation(
            "Page heartbeat: {PageLabel} ({Page}), sub-page {SubPage}, open for {SecondsOnPage}s",
            label ?? page,
            page,
            subPage ?? "-",
            secondsOnPage);
    }

    private string? ResolvePageLabel(ViewModelBase? viewModel)
    {
        if (viewModel is null)
            return null;

        // A navigation item whose ModelType exactly equals the view model type gives the label;
        // otherwise the type name is used without a trailing "ViewModel", e.g.
        // "DashboardViewModel" becomes "Dashboard".
        var navigationItem = _mainViewModel?.Items
            .FirstOrDefault(candidate => candidate.ModelType == viewModel.GetType());
        if (navigationItem is not null)
            return navigationItem.Label;

        var typeName = viewModel.GetType().Name;
        return typeName.EndsWith("ViewModel", StringComparison.Ordinal)
            ? typeName[..^"ViewModel".Length]
            : typeName;
    }

    /// <summary>
    /// A custom dashboard tab reports its id, or "CUSTOM" when it has none. Diagnosis reports the
    /// menu text or the page type name, and Cockpit reports the custom page or tab display name.
    /// Every other page has no sub-page.
    /// </summary>
    private static string? ResolveSubPage(ViewModelBase? viewModel)
        => viewModel switch
        {
            SellaTra.Presentation.ViewModels.Dashboard.DashboardViewModel dashboard =>
                dashboard.SelectedTab == SellaTra.Presentation.ViewModels.Dashboard.DashboardViewModel.TabType.CUSTOM
                    ? dashboard.SelectedCustomTabId ?? SellaTra.Presentation.ViewModels.Dashboard.DashboardViewModel.TabType.CUSTOM.ToString()
                    : dashboard.SelectedTab.ToString(),
            SellaTra.Presentation.ViewModels.Diagnosis.DiagnosisViewModel diagnosis =>
                diagnosis.SelectedMenuItem?.Text ?? diagnosis.CurrentPage?.GetType().Name,
            SellaTra.Presentation.ViewModels.Cockpit.CockpitViewModel cockpit =>
                cockpit.IsCustomPageSelected ? cockpit.CurrentCustomPage?.DisplayName : cockpit.SelectedTab?.DisplayName,
            _ => null
        };
}
