/*
 * Edits one machine's cockpit tabs and info pages through IAdminApiService, for fixed project and
 * machine ids given at construction. Selecting a tab clears the info-page selection and the other
 * way round; each new selection reads its configuration into ConfigText. Every command runs
 * through RunAsync, which clears the status first and catches failures. After a change,
 * ReloadAsync reads both lists again and reselects the same ids, which keeps the form on the same
 * item.
 */
using System.Collections.ObjectModel;
using System.Net;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Admin;

namespace SellaTra.Presentation.ViewModels.Admin;

/// <summary>
/// The cockpit configuration of one machine in the admin dashboard: its cockpit tabs and info
/// pages, the selected one's JSON configuration as text (the view shows it in the editor), and
/// save, add, delete and enable/disable. One tab or one info page is selected at a time.
/// </summary>
public partial class MachineConfigViewModel : ViewModelBase
{
    private readonly IAdminApiService _adminApiService;
    private readonly ILogger<MachineConfigViewModel> _logger;

    /// <summary>
    /// The two selections exclude each other, so the title and HasSelection follow whichever one
    /// changed.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedTitle), nameof(HasSelection))]
    private CockpitTabSummaryDto? _selectedTab;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedTitle), nameof(HasSelection))]
    private CockpitInfoPageSummaryDto? _selectedInfoPage;

    /// <summary>The selected tab's or page's configuration (raw JSON) as edited.</summary>
    [ObservableProperty]
    private string _configText = string.Empty;

    /// <summary>Key and title of the tab or info page to add.</summary>
    [ObservableProperty]
    private string _newKey = string.Empty;

    [ObservableProperty]
    private string _newTitle = string.Empty;

    [ObservableProperty]
    private string? _statusMessage;

    public MachineConfigViewModel(IAdminApiService adminApiService, ILogger<MachineConfigViewModel> logger, int projectId, int machineId, string machineCode)
    {
        _adminApiService = adminApiService;
        _logger = logger;
        ProjectId = projectId;
        MachineId = machineId;
        MachineCode = machineCode;
    }

    public int ProjectId { get; }
    public int MachineId { get; }
    public string MachineCode { get; }

    public ObservableCollection<CockpitTabSummaryDto> Tabs { get; } = new();
    public ObservableCollection<CockpitInfoPageSummaryDto> InfoPages { get; } = new();

    public string? SelectedTitle => SelectedTab?.Title ?? SelectedInfoPage?.Title;
    public bool HasSelection => SelectedTab != null || SelectedInfoPage != null;

    /// <summary>Lists the machine's tabs and info pages; the selection is kept by id.</summary>
    public Task LoadAsync() => RunAsync(ReloadAsync);

    partial void OnSelectedTabChanged(CockpitTabSummaryDto? value)
    {
        if (value == null)
        {
            // Switching from a tab to a page clears the tab first, but the page is already set, so
            // its text is not blanked. ShowConfigAsync then replaces it.
            if (SelectedInfoPage == null) ConfigText = string.Empty;
            return;
        }

        SelectedInfoPage = null;
        // The task is discarded because a setter cannot await. RunAsync catches its failures.
        _ = RunAsync(ShowConfigAsync);
    }

    partial void OnSelectedInfoPageChanged(CockpitInfoPageSummaryDto? value)
    {
        if (value == null)
        {
            if (SelectedTab == null) ConfigText = string.Empty;
            return;
        }

        SelectedTab = null;
        _ = RunAsync(ShowConfigAsync);
    }

    [RelayCommand]
    private Task SaveAsync() => RunAsync(async () =>
    {
        string title;
        // Nothing is selected, so there is nothing to save and no reload follows.
        if (SelectedTab is { } tab)
            title = (await _adminApiService.UpsertCockpitTabConfigAsync(ProjectId, MachineId, tab.Id, new UpsertTabConfigRequest(ConfigText))).Title;
        else if (SelectedInfoPage is { } page)
            title = (await _adminApiService.UpsertCockpitInfoPageConfigAsync(ProjectId, MachineId, page.Id, new UpsertInfoPageConfigRequest(ConfigText))).Title;
        else
            return;

        // The title comes from the saved item returned by the backend, not from the list.
        await ReloadAsync();
        StatusMessage = $"{title} saved";
    });

    [RelayCommand]
    private Task AddTabAsync() => RunAsync(async () =>
    {
        var added = await _adminApiService.AddCockpitTabAsync(ProjectId, MachineId, new AddTabRequest(NewKey, NewTitle));
        await ReloadAsync();
        // Selecting the new tab clears any info page and loads the new tab's configuration.
        SelectedTab = Tabs.FirstOrDefault(t => t.Id == added.Id);
        NewKey = NewTitle = string.Empty;
        StatusMessage = $"Tab {added.Title} added";
    });

    [RelayCommand]
    private Task AddInfoPageAsync() => RunAsync(async () =>
    {
        var added = await _adminApiService.AddCockpitInfoPageAsync(ProjectId, MachineId, new AddInfoPageRequest(NewKey, NewTitle));
        await ReloadAsync();
        SelectedInfoPage = InfoPages.FirstOrDefault(p => p.Id == added.Id);
        NewKey = NewTitle = string.Empty;
        StatusMessage = $"Info page {added.Title} added";
    });

    [RelayCommand]
    private Task DeleteAsync() => RunAsync(async () =>
    {
        // The title is read before the selections are cleared below.
        var title = SelectedTitle;
        bool deleted;
        if (SelectedTab is { } tab)
            deleted = await _adminApiService.DeleteCockpitTabAsync(ProjectId, MachineId, tab.Id);
        else if (SelectedInfoPage is { } page)
            deleted = await _adminApiService.DeleteCockpitInfoPageAsync(ProjectId, MachineId, page.Id);
        else
            return;

        // Clearing both selections blanks ConfigText through their hooks. ReloadAsync then has no
        // id to reselect.
        SelectedTab = null;
        SelectedInfoPage = null;
        await ReloadAsync();
        StatusMessage = deleted ? $"{title} deleted" : $"{title} could not be deleted";
    });

    /// <summary>Disables an active tab or page and enables an inactive one; it stays stored either way.</summary>
    [RelayCommand]
    private Task ToggleEnabledAsync() => RunAsync(async () =>
    {
        bool done, enable;
        if (SelectedTab is { } tab)
            done = await _adminApiService.SetCockpitTabEnabledAsync(ProjectId, MachineId, tab.Id, new SetEnabledRequest(enable = !tab.IsActive));
        else if (SelectedInfoPage is { } page)
            done = await _adminApiService.SetCockpitInfoPageEnabledAsync(ProjectId, MachineId, page.Id, new SetEnabledRequest(enable = !page.IsActive));
        else
            return;

        // The title is taken before ReloadAsync, which may replace the selected row.
        var title = SelectedTitle;
        await ReloadAsync();
        StatusMessage = done ? $"{title} {(enable ? "enabled" : "disabled")}" : $"{title} could not be changed";
    });

    private async Task ReloadAsync()
    {
        var tabId = SelectedTab?.Id;
        var pageId = SelectedInfoPage?.Id;
        var tabs = await _adminApiService.GetCockpitTabsAllAsync(ProjectId, MachineId);
        var pages = await _adminApiService.GetCockpitInfoPagesAllAsync(ProjectId, MachineId);

        Replace(Tabs, tabs);
        Replace(InfoPages, pages);
        // Only an existing selection is restored. When the reselected row differs from the old
        // one, its hook reads the configuration again, replacing ConfigText.
        if (tabId != null) SelectedTab = Tabs.FirstOrDefault(t => t.Id == tabId);
        if (pageId != null) SelectedInfoPage = InfoPages.FirstOrDefault(p => p.Id == pageId);
    }

    private async Task ShowConfigAsync()
    {
        // With neither selected, ConfigText is left as it is.
        if (SelectedTab is { } tab)
            ConfigText = await _adminApiService.GetCockpitTabConfigAsync(ProjectId, MachineId, tab.Id);
        else if (SelectedInfoPage is { } page)
            ConfigText = await _adminApiService.GetCockpitInfoPageConfigAsync(ProjectId, MachineId, page.Id);
    }

    private static void Replace<T>(ObservableCollection<T> target, IEnumerable<T> items)
    {
        target.Clear();
        foreach (var item in items) target.Add(item);
    }

    /// <summary>
    /// Shows a failure in StatusMessage; a refusal (401/403) is shown by the dashboard through
    /// IAdminApiService.AuthorizationFailed, so it adds nothing here.
    /// </summary>
    private async Task RunAsync(Func<Task> action)
    {
        try
        {
            // Each step starts without the previous step's message.
            StatusMessage = null;
            await action();
        }
        catch (HttpRequestException ex) when (ex.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
        {
            // The refusal is only logged; the dashboard shows it.
            _logger.LogWarning("Machine configuration of {MachineCode} refused: {Message}", MachineCode, ex.Message);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Machine configuration of {MachineCode} failed", MachineCode);
            StatusMessage = ex.Message;
        }
    }
}
