/*
 * Runs the shell's status bar. It follows sign-in state, info centre counts, machine selection and
 * language changes, and polls the backend on a dispatcher timer. A sign-in, from the user command
 * or from the auth service's event, goes through one shared completion task: it loads the backend
 * user, initialises projects and machines, then refreshes the status. Sign-out clears the user and
 * asks for the start page. Every status text goes through ShowStatus, which records whether it is
 * an error and recolours the text for the page the shell shows. Settings, info, back and the
 * page-based colour need the shell from InitializeMainViewModel, and Dispose detaches the handlers
 * the constructor and InitializeMainViewModel attached.
 */
using System.ComponentModel;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Messages;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Application.Utilities;
using SellaTra.Presentation.ViewModels.Admin;
using SellaTra.Presentation.ViewModels.Dashboard;
using SellaTra.Presentation.ViewModels.Diagnosis;
using SellaTra.Presentation.ViewModels.Maintenance;
using SellaTra.Presentation.ViewModels.Support;

namespace SellaTra.Presentation.ViewModels.Shared;

/// <summary>
/// The status bar: sign in and out (through <see cref="IAuthService"/>; a completed sign-in loads the
/// backend user and the user's projects and machines, and marks the session signed in and connected
/// in <see cref="AuthenticationStateManager"/>), the status line and the machine's last update time
/// (polled every <see cref="IRefreshIntervalProvider.ModeInterval"/>; a failed poll marks the backend
/// as not connected), the info centre badge, settings, back, and the company caption, which opens the
/// admin dashboard. When "StatusBar:RateUrl" is configured, a rate button takes the user button's place.
/// </summary>
public partial class StatusBarViewModel : ViewModelBase
{
    private const string IconFolder = "/Presentation/Assets/StatusBar/";
    /// <summary>
    /// Shared by all instances. It is the text colour whenever the message on show is an error,
    /// whatever page is underneath.
    /// </summary>
    private static readonly IBrush ErrorBrush = new SolidColorBrush(Color.Parse("#E74C3C"));

    private readonly ILogger<StatusBarViewModel> _logger;
    private readonly IAuthService _authService;
    private readonly ICurrentUserService _currentUserService;
    private readonly IProjectMachineContext _projectMachineContext;
    private readonly AuthenticationStateManager _authStateManager;
    private readonly INavigationMessenger _navigationMessenger;
    private readonly IInfoCenterService _infoCenterService;
    private readonly IUserMachineApiService _userMachineApiService;
    private readonly IStartPageService _startPageService;
    private readonly ILanguageService _languageService;
    private readonly DispatcherTimer _statusTimer;
    /// <summary>
    /// Null or blank when the key is absent. Then IsRateVisible is false and the user button is
    /// shown instead.
    /// </summary>
    private readonly string? _rateUrl;
    private MainViewModel? _mainViewModel;
    /// <summary>
    /// The one running or finished sign-in completion. It is reset to null on failure or sign-out,
    /// so the next sign-in runs the steps again.
    /// </summary>
    private Task? _signInCompletion;
    /// <summary>
    /// Remembers that the message on show is an error, so a later page change keeps it red instead
    /// of applying the page colour.
    /// </summary>
    private bool _hasStatusError;

    public StatusBarViewModel(
        ILogger<StatusBarViewModel> logger,
        IConfiguration configuration,
        IAuthService authService,
        ICurrentUserService currentUserService,
        IProjectMachineContext projectMachineContext,
        AuthenticationStateManager authStateManager,
        INavigationMessenger navigationMessenger,
        IInfoCenterService infoCenterService,
        IUserMachineApiService userMachineApiService,
        IStartPageService startPageService,
        ILanguageService languageService,
        IRefreshIntervalProvider refreshIntervalProvider)
    {
        _logger = logger;
        _authService = authService;
        _currentUserService = currentUserService;
        _projectMachineContext = projectMachineContext;
        _authStateManager = authStateManager;
        _navigationMessenger = navigationMessenger;
        _infoCenterService = infoCenterService;
        _userMachineApiService = userMachineApiService;
        _startPageService = startPageService;
        _languageService = languageService;
        _rateUrl = configuration["StatusBar:RateUrl"];

        _authService.AuthenticationStateChanged += OnAuthenticationStateChanged;
        _infoCenterService.CountsChanged += OnInfoCountsChanged;
        // Both info centre events lead to the same recount of unread messages.
        _infoCenterService.MessagesChanged += OnInfoCountsChanged;
        _projectMachineContext.SelectedMachineChanged += OnSelectedMachineChanged;
        _languageService.LanguageChanged += OnLanguageChanged;

        // The events only report later changes, so the badge, user button and status line are
        // seeded here from the current state.
        NotificationCount = _infoCenterService.TotalUnread;
        UpdateUserButton();
        UpdateStatusLine();

        // The interval is read once here, so a later change in the provider does not reach this
        // timer.
        _statusTimer = new DispatcherTimer { Interval = refreshIntervalProvider.ModeInterval };
        // The handler does not hold the timer while it awaits, so ticks keep arriving at the set
        // interval however long the backend takes to answer.
        _statusTimer.Tick += async (_, _) => await RefreshStatusAsync();
        _statusTimer.Start();
    }

    public string LogoPath => "/Presentation/Assets/logo_gr.png";
    public string SettingsIconPath => IconFolder + "settings.png";
    public string RateIconPath => IconFolder + "rate.png";
    public string InfoIconPath => IconFolder + "info.png";
    public string BackIconPath => IconFolder + "back.png";
    /// <summary>
    /// Rate and user button visibility are exact opposites and fixed for the instance's life,
    /// because _rateUrl is readonly.
    /// </summary>
    public bool IsRateVisible => !string.IsNullOrWhiteSpace(_rateUrl);
    public bool IsUserButtonVisible => !IsRateVisible;

    [ObservableProperty] private string? _statusMessage;
    [ObservableProperty] private string? _lastUpdatedTime;
    [ObservableProperty] private IBrush? _textForeground;
    [ObservableProperty] private int _notificationCount;
    /// <summary>
    /// Cleared for the length of the User command, so the button cannot start a second sign-in or
    /// sign-out meanwhile.
    /// </summary>
    [ObservableProperty] private bool _isUserButtonEnabled = true;
    [ObservableProperty] private string? _userTooltip;
    [ObservableProperty] private string? _userIconPath;

    /// <summary>
    /// Called by MainViewModel's constructor: the buttons act on the shell.
    /// </summary>
    public void InitializeMainViewModel(MainViewModel mainViewModel)
    {
        // A previous shell is unhooked first, so its page changes no longer recolour this status
        // bar.
        if (_mainViewModel is not null)
            _mainViewModel.PropertyChanged -= OnMainViewModelPropertyChanged;
        _mainViewModel = mainViewModel;
        _mainViewModel.PropertyChanged += OnMainViewModelPropertyChanged;
        // Recolours at once for the page the new shell already shows.
        UpdateForeground();
    }

    [RelayCommand]
    private async Task User()
    {
        IsUserButtonEnabled = false;
        try
        {
            if (_authStateManager.IsAuthenticated)
            {
                await _authService.SignOutAsync();
                _authService.ClearStoredToken();
                // Checked again because SignOutAsync may already have raised
                // AuthenticationStateChanged(false), whose handler runs ApplySignedOut and clears
                // the flag. Checking again keeps the sign-out to a single run.
                if (_authStateManager.IsAuthenticated)
                    ApplySignedOut();
            }
            else if (await _authService.SignInAsync())
            {
                // Shares one task with the event handler: whichever comes first runs the
                // completion, and the other awaits the same task.
                await EnsureSignInCompletedAsync();
            }
            else
            {
                // A declined sign-in changes no state and only shows the red failure text.
                ShowStatus(_languageService.GetAppText("StatusSignInFailed", "Sign-in failed"), isError: true);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Sign-in or sign-out failed");
            ShowStatus(ex.Message, isError: true);
        }
        finally
        {
            // Re-enabled on every path, exceptions included.
            IsUserButtonEnabled = true;
        }
    }

    [RelayCommand]
    private void Company() => _navigationMessenger.Send(new NavigationMessage(typeof(AdminDashboardViewModel)));

    [RelayCommand]
    private async Task Rate()
    {
        // IsRateVisible ensures _rateUrl is not blank, which the null-forgiving operator relies
        // on. A value that is not an absolute URI makes the Uri constructor throw out of the
        // command.
        if (IsRateVisible && !await ExternalLauncher.OpenUriAsync(new Uri(_rateUrl!)))
            _logger.LogWarning("Could not open {RateUrl}", _rateUrl);
    }

    [RelayCommand]
    private void Settings() => _mainViewModel?.ToggleSettingsPane();

    [RelayCommand]
    private void Info()
    {
        if (_mainViewModel is not null)
            _mainViewModel.IsInfoPopupVisible = !_mainViewModel.IsInfoPopupVisible;
    }

    [RelayCommand]
    private async Task Back()
    {
        if (_mainViewModel is not null)
            await _mainViewModel.NavigateBack();
    }

    /// <summary>
    /// While signed in, asks the backend for the signed-in user: an answer marks the backend as
    /// connected, none as not connected. Then reads the status line and the machine's last update time.
    /// </summary>
    public async Task RefreshStatusAsync()
    {
        // Signed out: clears the time and shows the not-signed-in text without contacting the
        // backend.
        if (!_authStateManager.IsAuthenticated)
        {
            LastUpdatedTime = null;
            UpdateStatusLine();
            return;
        }

        try
        {
            var user = await _currentUserService.LoadCurrentUserAsync();
            _authStateManager.IsConnected = user is not null;
            if (user is null)
            {
                ShowStatus(_languageService.GetAppText("StatusBackendUnreachable", "Backend not reachable"), isError: true);
                return;
            }

            // With no machine there is no update time to read, and UpdateStatusLine then shows the
            // no-machine text.
            if (_projectMachineContext.SelectedMachine is null)
            {
                LastUpdatedTime = null;
                UpdateStatusLine();
                return;
            }

            var lastUpdated = await _userMachineApiService.GetLastUpdatedTimeAsync();
            // Written as day, month, four-digit year, then 24-hour time. A null answer clears the
            // field.
            LastUpdatedTime = lastUpdated?.ToString("dd.MM.yyyy HH:mm:ss");
            // The start page service's text replaces any earlier error and resets the colour to
            // the page's.
            ShowStatus(await _startPageService.GetConnectionStatusTextAsync(), isError: false);
        }
        catch (Exception ex)
        {
            // An exception leaves IsConnected as it was; only the message turns red.
            _logger.LogError(ex, "Reading the status failed");
            ShowStatus(ex.Message, isError: true);
        }
    }

    /// <summary>
    /// Runs the steps after a sign-in once, whether the sign-in came from the button or from the
    /// automatic sign-in at start.
    /// </summary>
    private Task EnsureSignInCompletedAsync() => _signInCompletion ??= CompleteSignInAsync();

    /// <summary>
    /// Projects and machines are initialised before IsAuthenticated is set, so the final
    /// RefreshStatusAsync runs its signed-in branch against the initialised context.
    /// </summary>
    private async Task CompleteSignInAsync()
    {
        try
        {
            var user = await _currentUserService.LoadCurrentUserAsync();
            if (user is null)
            {
                _authStateManager.IsConnected = false;
                ShowStatus(_languageService.GetAppText("StatusUserUnknown", "The backend did not answer for this account"), isError: true);
                // Cleared so a later sign-in runs the steps again instead of getting back this
                // finished task.
                _signInCompletion = null;
                return;
            }

            await _projectMachineContext.InitializeAfterLoginAsync();
            _authStateManager.IsConnected = true;
            _authStateManager.IsAuthenticated = true;
            UpdateUserButton();
            await RefreshStatusAsync();
        }
        catch (Exception ex)
        {
            // Any thrown step ends here and gets the same reset, so the next sign-in attempt
            // starts over.
            _logger.LogError(ex, "Completing the sign-in failed");
            _authStateManager.IsConnected = false;
            ShowStatus(_languageService.GetAppText("StatusBackendUnreachable", "Backend not reachable"), isError: true);
            _signInCompletion = null;
        }
    }

    /// <summary>
    /// Resets the completion task first so a later sign-in completes afresh. It then clears the
    /// user and state before the start page is requested with Logout as the reason.
    /// </summary>
    private void ApplySignedOut()
    {
        _signInCompletion = null;
        _currentUserService.Clear();
        _authStateManager.IsAuthenticated = false;
        LastUpdatedTime = null;
        UpdateUserButton();
        UpdateStatusLine();
        _navigationMessenger.Send(new NavigationMessage(typeof(StartPageViewModel), NavigationReason.Logout));
    }

    /// <summary>
    /// An async void event handler: nothing can catch its exceptions above it, so they are logged
    /// here.
    /// </summary>
    private async void OnAuthenticationStateChanged(bool isSignedIn)
    {
        try
        {
            if (isSignedIn)
                await EnsureSignInCompletedAsync();
            else if (_authStateManager.IsAuthenticated)
                ApplySignedOut();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Handling the sign-in state change failed");
        }
    }

    private void UpdateUserButton()
    {
        var signedIn = _authStateManager.IsAuthenticated;
        UserIconPath = IconFolder + (signedIn ? "user_signed_in.png" : "user_signed_out.png");
        // Signed in, the tooltip adds the account name, e.g. "Sign out (name)". With no current
        // account the parentheses stay empty.
        UserTooltip = signedIn
            ? $"{_languageService.GetAppText("SignOut", "Sign out")} ({_authService.CurrentAccount?.Username})"
            : _languageService.GetAppText("SignIn", "Sign in");
    }

    private void UpdateStatusLine()
    {
        // Signed in with a machine selected, the current message is left alone, since
        // RefreshStatusAsync supplies that text.
        if (!_authStateManager.IsAuthenticated)
            ShowStatus(_languageService.GetAppText("StatusNotSignedIn", "Not signed in"), isError: false);
        else if (_projectMachineContext.SelectedMachine is null)
            ShowStatus(_languageService.GetAppText("NoMachineSelected", "No machine selected."), isError: false);
    }

    private void ShowStatus(string? message, bool isError)
    {
        StatusMessage = message;
        _hasStatusError = isError;
        UpdateForeground();
    }

    /// <summary>
    /// Red for a problem; otherwise from the page under the status bar: white over the dark ones
    /// (the start page's dark column, Diagnosis and the maintenance checklist, which show the
    /// shell's dark grey), the light theme's text colour over the always light ones (Dashboard,
    /// Support) and the theme's text colour over the other pages.
    /// </summary>
    private void UpdateForeground()
    {
        if (_hasStatusError)
        {
            TextForeground = ErrorBrush;
            return;
        }

        // With no shell yet, the page counts as dark, so the text starts white.
        var page = _mainViewModel?.CurrentViewModel;
        if (page is null or StartPageViewModel or DiagnosisViewModel or MaintenanceChecklistViewModel)
        {
            TextForeground = Brushes.White;
            return;
        }

        var application = Avalonia.Application.Current;
        // Dashboard and Support always take the light variant's text brush; other pages follow the
        // theme in effect.
        var theme = page is DashboardViewModel or SupportPageViewModel ? ThemeVariant.Light : application?.ActualThemeVariant;
        // White when the resource is not found. A found resource that is not an IBrush turns into
        // null through the as cast.
        TextForeground = application?.TryGetResource("Brush.TextPrimary", theme, out var brush) == true
            ? brush as IBrush
            : Brushes.White;
    }

    private void OnMainViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MainViewModel.CurrentViewModel))
            UpdateForeground();
    }

    private void OnInfoCountsChanged(object? sender, EventArgs e)
        => Dispatcher.UIThread.Post(() => NotificationCount = _infoCenterService.TotalUnread);

    /// <summary>
    /// Async void like the sign-in handler, so refresh errors are caught and logged here.
    /// </summary>
    private async void OnSelectedMachineChanged(object? sender, EventArgs e)
    {
        try
        {
            await RefreshStatusAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Refreshing the status after a machine change failed");
        }
    }

    private void OnLanguageChanged(object? sender, Models.Localization.SupportedLanguage e)
    {
        // Texts are read again in the new language. An error or connection message already shown
        // stays until the next refresh replaces it.
        UpdateUserButton();
        UpdateStatusLine();
    }

    public override void Dispose()
    {
        // Stopped first, so no further tick starts a refresh after disposal.
        _statusTimer.Stop();
        _authService.AuthenticationStateChanged -= OnAuthenticationStateChanged;
        _infoCenterService.CountsChanged -= OnInfoCountsChanged;
        _infoCenterService.MessagesChanged -= OnInfoCountsChanged;
        _projectMachineContext.SelectedMachineChanged -= OnSelectedMachineChanged;
        _languageService.LanguageChanged -= OnLanguageChanged;
        if (_mainViewModel is not null)
            _mainViewModel.PropertyChanged -= OnMainViewModelPropertyChanged;
        base.Dispose();
    }
}
