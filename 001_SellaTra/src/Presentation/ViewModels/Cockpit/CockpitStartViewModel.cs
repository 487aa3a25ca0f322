using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;

namespace SellaTra.Presentation.ViewModels.Cockpit
{
    /// <summary>
    /// ViewModel for the cockpit start page (TBM control hub).
    /// </summary>
    public partial class CockpitStartViewModel : DataAwareViewModelBase
    {
        private readonly ILogger<CockpitStartViewModel> _logger;
        private readonly ICockpitService _cockpitService;
        private readonly ILanguageService _languageService;
        private readonly IUserMachineApiService _userMachineApiService;
        private readonly IConfigurationService _configurationService;
        private readonly IRefreshIntervalProvider _refreshIntervalProvider;
        private readonly IProjectMachineContext _projectMachineContext;
        private IDisposable? _timerSubscription;
        private bool _disposed;

        [ObservableProperty]
        private string _tbmMode = "Initializing...";

        [ObservableProperty]
        private double _chainage = 0.0;

        [ObservableProperty]
        private double _ringNumber = 1.0;

        [ObservableProperty]
        private string _ringLabelText = "Current Ring";

        [ObservableProperty]
        private double _logoRotationAngle;

        [ObservableProperty]
        private string _chainageLabelText = "Current Chainage";

        [ObservableProperty]
        private double _tbmRotation = 0.0;

        [ObservableProperty]
        private double _totalChainage = 1.0;

        [ObservableProperty]
        private double _currentProgress = 0.0;

        [ObservableProperty]
        private bool _isLoading;

        /// <summary>
        /// Completed once, when gauges finish loading. Updates from the timer or a language change
        /// wait here until then. RunContinuationsAsynchronously keeps those waiting updates from
        /// running inline inside TrySetResult.
        /// </summary>
        private readonly TaskCompletionSource<bool> _gaugesReadyTcs = new(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Collection of gauge display view models.
        /// </summary>
        public ObservableCollection<GaugeDisplayViewModel> GaugeDisplays { get; } = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="CockpitStartViewModel"/> class.
        /// </summary>
        public CockpitStartViewModel(
            ILogger<CockpitStartViewModel> logger,
            ICockpitService cockpitService,
            ILanguageService languageService,
            IUserMachineApiService userMachineApiService,
            IConfigurationService configurationService,
            IRefreshIntervalProvider refreshIntervalProvider,
            AuthenticationStateManager authStateManager,
            INavigationMessenger navigationMessenger,
            IProjectMachineContext projectMachineContext) : base(logger, authStateManager, navigationMessenger)
        {
            _logger = logger;
            _cockpitService = cockpitService;
            _languageService = languageService;
            _userMachineApiService = userMachineApiService;
            _configurationService = configurationService;
            _refreshIntervalProvider = refreshIntervalProvider;
            _projectMachineContext = projectMachineContext;

            // Subscribe to language changes
            _languageService.LanguageChanged += OnLanguageChanged;

            // Initial translations
            ChainageLabelText = _languageService.GetAppText(323);
            RingLabelText = _languageService.GetAppText(324);

            // Load data if auth is already established
            if (authStateManager.CanLoadData)
            {
                _logger.LogInformation("Authentication already available during CockpitStartViewModel construction, triggering initial data load");
                // Discarded task: a failure rethrown by the load is not observed here.
                _ = LoadDataCoreAsync();
            }
        }

        /// <summary>
        /// Loads the cockpit start data after authentication is established.
        /// </summary>
        protected override async Task LoadDataCoreAsync()
        {
            try
            {
                _logger.LogInformation("Loading CockpitStart data after authentication");

                // Loading order matters: gauges are loaded before the timer starts, because every
                // update waits on them. Observable.Interval first fires only after one full
                // interval, so an update also runs right away.
                IsLoading = true;

                // Set total chainage from selected machine
                TotalChainage = _projectMachineContext.SelectedMachine?.TunnelLength ?? 1.0;

                // Initialize gauge displays
                await InitializeGaugeDisplaysAsync();

                // A page left while its gauges loaded starts no timer that would outlive it.
                if (_disposed) return;

                // Start periodic updates for live data
                _timerSubscription = System.Reactive.Linq.Observable.Interval(_refreshIntervalProvider.CockpitInterval)
                    .Subscribe(_ => Dispatcher.UIThread.Post(async () => await UpdateLiveDataAsync()));

                // Perform initial data update immediately
                await UpdateLiveDataAsync();

                _logger.LogInformation("CockpitStart data loaded successfully");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to load CockpitStart data");
                // Rethrown so the caller sees the failure; the finally block still clears
                // IsLoading.
                throw;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Initializes gauge displays with data sources.
        /// </summary>
        private async Task InitializeGaugeDisplaysAsync()
        {
            try
            {
                _logger.LogInformation("Initializing gauge displays");

                // Clear existing gauges
                GaugeDisplays.Clear();
                var gauges = await _cockpitService.GetGaugeDisplaysAsync();

                foreach (var gauge in gauges)
                {
                    GaugeDisplays.Add(gauge);
                }

                _gaugesReadyTcs.TrySetResult(true);
                _logger.LogInformation("Loaded {Count} gauge displays", gauges.Count);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to initialize gauge displays");
                // Faults the gauge wait, so every later update throws and is logged instead of
                // waiting forever.
                _gaugesReadyTcs.TrySetException(ex);
                throw;
            }
        }

        /// <summary>
        /// Updates live data from the backend.
        /// </summary>
        private async Task UpdateLiveDataAsync()
        {
            try
            {
                // Wait for gauges to be ready
                await _gaugesReadyTcs.Task;

                // Fetch all data concurrently to minimize total time
                var modeCodeTask = _userMachineApiService.GetCurrentModeStatusAsync();
                var chainageTask = _userMachineApiService.GetCurrentChainageAsync();
                var ringTask = _userMachineApiService.GetCurrentRingAsync();
                var rotationTask = _userMachineApiService.GetCurrentRotationAnimationAngleAsync();

                // If any request fails, WhenAll throws and this whole update is skipped, leaving
                // every binding at its last value.
                await Task.WhenAll(modeCodeTask, chainageTask, ringTask, rotationTask);

                // These tasks have already completed, so each await only unwraps its result.
                var modeCode = await modeCodeTask;
                var chainage = await chainageTask;
                var ring = await ringTask;
                var rotation = await rotationTask;

                // Update UI bindings on the UI thread
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // Update mode
                    if (modeCode != null)
                    {
                        // A null response keeps the previous mode rather than clearing it. The
                        // other values follow the same rule.
                        TbmMode = modeCode.Mode;
                    }

                    // Update Chainage
                    if (chainage?.Chainage is double c)
                    {
                        Chainage = c;
                        // Percent of tunnel length, e.g. chainage 250 of 1000 gives 25.0. The
                        // guard covers a zero or negative length. The value is not clamped, so it
                        // can pass 100.
                        CurrentProgress = TotalChainage > 0 ? (Chainage / TotalChainage) * 100.0 : 0.0;
                    }

                    // Update Ring Number
                    if (ring?.Ring is int r)
                    {
                        RingNumber = r;
                    }

                    // Update rotation bindings
                    if (rotation.HasValue)
                    {
                        // One angle drives both the logo and the TBM rotation.
                        LogoRotationAngle = rotation.Value;
                        TbmRotation = rotation.Value;
                    }
                });

                // Refresh individual gauges
                foreach (var gauge in GaugeDisplays)
                {
                    // Gauges refresh one after another. An exception stops the remaining gauges
                    // for this tick.
                    await gauge.RefreshValuesAsync(_projectMachineContext.SelectedMachineCode);
                }
            }
            catch (Exception ex)
            {
                // Swallowed because callers are the timer and fire-and-forget calls. The next tick
                // retries.
                _logger.LogError(ex, "Failed to update live data");
            }
        }

        private void OnLanguageChanged(object? sender, SellaTra.Presentation.Models.Localization.SupportedLanguage language)
        {
            ChainageLabelText = _languageService.GetAppText(323);
            RingLabelText = _languageService.GetAppText(324);
            // Also triggers an immediate update rather than waiting for the next tick.
            _ = UpdateLiveDataAsync();
        }

        /// <summary>
        /// Releases all resources owned by this view model, including subscriptions to language changes and periodic updates.
        /// </summary>
        /// <remarks>Call this method when the view model is no longer needed to prevent memory leaks and
        /// unintended background activity. After disposal, this instance should not be used.</remarks>
        public override void Dispose()
        {
            // Detaches from the language service and stops the timer. An update already posted to
            // the UI thread can still run.
            _disposed = true;
            _languageService.LanguageChanged -= OnLanguageChanged;
            _timerSubscription?.Dispose();
            _timerSubscription = null;
            base.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
