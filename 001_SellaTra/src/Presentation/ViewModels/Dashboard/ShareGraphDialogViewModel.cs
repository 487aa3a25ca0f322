/*
 * View model for a dialog that picks project users and shares one custom dashboard tab, identified
 * by the tab id passed to the constructor, with them. The constructor subscribes to language
 * events and fills the localized texts. LoadUsersAsync caches the selected machine's users in
 * _allUsers, and search text filters that cache into the bound Users collection through
 * PopulateUsers. ShareAsync sends the ids of checked users. A successful share or Cancel sets
 * Result and calls CloseDialog, which detaches the language handlers before raising
 * CloseRequested.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Api;
using SellaTra.Presentation.Models.Localization;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;

namespace SellaTra.Presentation.ViewModels.Dashboard;

public partial class ShareGraphDialogViewModel : ObservableObject
{
    private readonly IDashboardService _dashboardService;
    private readonly IProjectMachineContext _projectMachineContext;
    private readonly ILanguageService _languageService;
    private readonly ILogger<ShareGraphDialogViewModel> _logger;
    private readonly string _tabId;
    /// <summary>
    /// Unfiltered users from the last successful load, which the search filter works on; it stays
    /// empty until LoadUsersAsync succeeds, so searching earlier shows no users.
    /// </summary>
    private List<ProjectUserDto> _allUsers = new();

    public event EventHandler? CloseRequested;
    /// <summary>
    /// Keeps its default value until ShareAsync succeeds or Cancel runs, so the dialog's owner
    /// reads it after CloseRequested.
    /// </summary>
    public ShareGraphDialogResult Result { get; private set; }

    [ObservableProperty]
    private string _dialogTitle = string.Empty;

    [ObservableProperty]
    private string _tabTitle = string.Empty;

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private ObservableCollection<ShareDialogUserItem> _users = new();

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _hasError;

    [ObservableProperty]
    private string _errorMessage = string.Empty;

    [ObservableProperty]
    private bool _canShare;

    [ObservableProperty]
    private string _shareButtonText = string.Empty;

    [ObservableProperty]
    private string _cancelButtonText = string.Empty;

    [ObservableProperty]
    private string _nameColumnText = string.Empty;

    [ObservableProperty]
    private string _companyColumnText = string.Empty;

    [ObservableProperty]
    private string _selectAllText = string.Empty;

    [ObservableProperty]
    private string _deselectAllText = string.Empty;

    [ObservableProperty]
    private string _searchWatermark = string.Empty;

    [ObservableProperty]
    private string _graphPageText = string.Empty;

    public ShareGraphDialogViewModel(
        IDashboardService dashboardService,
        IProjectMachineContext projectMachineContext,
        ILanguageService languageService,
        ILogger<ShareGraphDialogViewModel> logger,
        string tabTitle,
        string tabId)
    {
        _dashboardService = dashboardService;
        _projectMachineContext = projectMachineContext;
        _languageService = languageService;
        _logger = logger;
        _tabTitle = tabTitle;
        _tabId = tabId;

        // These handlers are removed only in CloseDialog.
        _languageService.LanguageChanged += OnLanguageChanged;
        _languageService.DataReloaded += OnDataReloaded;

        RefreshLocalizedTexts();
    }

    private void RefreshLocalizedTexts()
    {
        // ToUpper uses the current culture, so the title's casing follows it.
        DialogTitle = _languageService.GetAppText("ShareCustomPage", "Share Custom Page").ToUpper();
        ShareButtonText = _languageService.GetAppText("Share", "Share");
        CancelButtonText = _languageService.GetAppText("Cancel", "Cancel");
        NameColumnText = _languageService.GetAppText("Name", "Name");
        CompanyColumnText = _languageService.GetAppText("Company", "Company");
        SelectAllText = _languageService.GetAppText("SelectAll", "Select All");
        DeselectAllText = _languageService.GetAppText("DeselectAll", "Deselect All");
        SearchWatermark = _languageService.GetAppText("SearchUsers", "Search users...");
        GraphPageText = _languageService.GetAppText("GraphPage", "Graph Page:");
    }

    private void OnLanguageChanged(object? sender, SupportedLanguage e) => RefreshLocalizedTexts();

    private void OnDataReloaded(object? sender, EventArgs e) => RefreshLocalizedTexts();

    [RelayCommand]
    private async Task LoadUsersAsync()
    {
        try
        {
            IsLoading = true;
            HasError = false;

            // Without a machine code the service is never called; the finally block still clears
            // IsLoading after the early return.
            var machineCode = _projectMachineContext.SelectedMachineCode;
            if (string.IsNullOrEmpty(machineCode))
            {
                HasError = true;
                ErrorMessage = _languageService.GetAppText("NoMachineSelected", "No machine selected.");
                return;
            }

            _allUsers = await _dashboardService.GetProjectUsersAsync(machineCode);
            PopulateUsers(_allUsers);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading project users for share dialog");
            HasError = true;
            ErrorMessage = _languageService.GetAppText("LoadUsersFailed", "Failed to load users. Please try again.");
        }
        finally
        {
            IsLoading = false;
        }
    }

    private void PopulateUsers(IEnumerable<ProjectUserDto> users)
    {
        // Snapshot of checkbox states before the rebuild, keyed by UserId, which must be unique in
        // Users or ToDictionary throws. Example: if A is checked and the new list holds A and B, A
        // comes back checked and B unchecked.
        var selected = Users.ToDictionary(u => u.UserId, u => u.IsSelected);
        Users.Clear();
        foreach (var user in users.OrderBy(u => u.DisplayName))
        {
            // OnSelectionChanged lets each item report checkbox changes, so CanShare follows
            // individual toggles.
            Users.Add(new ShareDialogUserItem
            {
                UserId = user.UserId,
                DisplayName = user.DisplayName,
                Email = user.Email,
                CompanyName = user.CompanyName,
                IsSelected = selected.TryGetValue(user.UserId, out var wasSelected) && wasSelected,
                OnSelectionChanged = () => UpdateCanShare()
            });
        }
        // Clear and Add do not run the items' callbacks, so CanShare is recomputed here; an empty
        // result gives false.
        UpdateCanShare();
    }

    private void UpdateCanShare() =>
        CanShare = Users.Any(u => u.IsSelected);

    [RelayCommand]
    private void SelectAll()
    {
        // Only items currently in Users change; users hidden by the search filter keep their
        // state.
        foreach (var user in Users)
            user.IsSelected = true;
    }

    [RelayCommand]
    private void DeselectAll()
    {
        foreach (var user in Users)
            user.IsSelected = false;
    }

    [RelayCommand]
    private async Task ShareAsync()
    {
        try
        {
            // Checked before IsLoading is set, so an empty selection shows the error without a
            // loading state.
            var selectedIds = Users.Where(u => u.IsSelected).Select(u => u.UserId).ToList();
            if (selectedIds.Count == 0)
            {
                HasError = true;
                ErrorMessage = _languageService.GetAppText("SelectAtLeastOneUser", "Please select at least one user to share with.");
                return;
            }

            IsLoading = true;
            HasError = false;

            // The machine code is read at share time, not reused from the load, so the current
            // selection in the shared context is used.
            var machineCode = _projectMachineContext.SelectedMachineCode;
            if (string.IsNullOrEmpty(machineCode))
            {
                HasError = true;
                ErrorMessage = _languageService.GetAppText("NoMachineSelected", "No machine selected.");
                return;
            }

            // No message text is sent; the request carries only the recipient ids.
            var request = new ShareGraphRequest { RecipientUserIds = selectedIds, Message = string.Empty };
            var result = await _dashboardService.ShareCustomTabAsync(machineCode, _tabId, request);

            // A null reply counts as failure: an error is shown and the dialog stays open for
            // another try.
            if (result != null)
            {
                _logger.LogInformation("Graph shared: template {TemplateId} ({Name}) created", result.Id, result.Name);
                Result = ShareGraphDialogResult.Shared;
                CloseDialog();
            }
            else
            {
                HasError = true;
                ErrorMessage = _languageService.GetAppText("ShareFailed", "Failed to share graph. Please try again.");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error sharing graph {TabId}", _tabId);
            HasError = true;
            ErrorMessage = _languageService.GetAppText("ShareError", "An error occurred while sharing. Please try again.");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        Result = ShareGraphDialogResult.Cancel;
        CloseDialog();
    }

    /// <summary>
    /// Detaching first stops the closed dialog from reacting to later language changes, and the
    /// service no longer holds a reference to it through these handlers.
    /// </summary>
    private void CloseDialog()
    {
        _languageService.LanguageChanged -= OnLanguageChanged;
        _languageService.DataReloaded -= OnDataReloaded;
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    partial void OnSearchTextChanged(string value)
    {
        // Case-insensitive substring match on display name or email. For example, "ann" matches
        // "Anna" or "joanne@…". A null name or email never matches, and blank or whitespace-only
        // text shows every cached user.
        var filtered = !string.IsNullOrWhiteSpace(SearchText)
            ? _allUsers.Where(u =>
                (u.DisplayName?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (u.Email?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ?? false))
            : _allUsers;
        PopulateUsers(filtered);
    }
}
