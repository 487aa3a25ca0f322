/*
 * Backs the settings pane, with LanguageOption as the entries of its language list. The
 * constructor reads option lists from configuration and services, mirrors the project context and
 * starts LoadAsync, exposed as LoadTask, which copies the saved user state into the selection
 * properties. Theme and language take effect through their change hooks as soon as they are set,
 * while SaveSettings writes all values back into the user state. A chosen project goes to
 * IProjectMachineContext, whose ProjectChanged event mirrors the list again; _isSyncingProject
 * keeps that mirroring from being taken as a new choice.
 */
using System.Collections.ObjectModel;
using Avalonia.Styling;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Configuration;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Application.Utilities;
using SellaTra.Presentation.Models.Api;
using SellaTra.Presentation.Models.Localization;

namespace SellaTra.Presentation.ViewModels.Shared;

/// <summary>
/// One entry of the language list: the language and its own name.
/// </summary>
public record LanguageOption(SupportedLanguage Code, string DisplayName);

/// <summary>
/// The settings pane. Theme and language apply at once, the project is switched at once through
/// <see cref="IProjectMachineContext"/>; Save writes theme, language, separators, API path and update
/// channel to the user state (Data/user-state.json). At start the saved theme and language are applied.
/// </summary>
public partial class SettingsPageViewModel : ViewModelBase
{
    /// <summary>
    /// Each language is named in its own tongue. A language missing here shows its enum name
    /// instead.
    /// </summary>
    private static readonly IReadOnlyDictionary<SupportedLanguage, string> LanguageNames = new Dictionary<SupportedLanguage, string>
    {
        [SupportedLanguage.En] = "English",
        [SupportedLanguage.It] = "Italiano",
        [SupportedLanguage.De] = "Deutsch",
        [SupportedLanguage.Es] = "Español",
        [SupportedLanguage.Fr] = "Français",
        [SupportedLanguage.No] = "Norsk",
    };

    private readonly ILogger<SettingsPageViewModel> _logger;
    private readonly IConfigurationService _configurationService;
    private readonly IProjectMachineContext _projectMachineContext;
    private readonly ILanguageService _languageService;
    private readonly INumberFormatService _numberFormatService;
    /// <summary>
    /// True while SyncProjects rewrites the list and selection, so OnSelectedProjectChanged ignores
    /// those assignments.
    /// </summary>
    private bool _isSyncingProject;

    public SettingsPageViewModel(
        ILogger<SettingsPageViewModel> logger,
        IConfiguration configuration,
        IConfigurationService configurationService,
        IProjectMachineContext projectMachineContext,
        ILanguageService languageService,
        INumberFormatService numberFormatService)
    {
        _logger = logger;
        _configurationService = configurationService;
        _projectMachineContext = projectMachineContext;
        _languageService = languageService;
        _numberFormatService = numberFormatService;

        GroupSeparators = numberFormatService.GroupSeparators;
        DecimalSeparators = numberFormatService.DecimalSeparators;
        Languages = languageService.GetAvailableLanguages()
            .Select(language => new LanguageOption(language, LanguageNames.GetValueOrDefault(language, language.ToString())))
            .ToList();
        // A missing section gives an empty list rather than null.
        UpdateChannels = configuration.GetSection("Updates:Channels").Get<string[]>() ?? [];
        // A missing key reads as false.
        ShowInternalSettings = configuration.GetValue<bool>("ShowInternalSettings");
        // The configured address, or empty when there is none.
        ApiPathPlaceholder = configuration["ApiBaseUrl"] ?? string.Empty;
        // The backing field is set directly, so OnSelectedLanguageChanged does not run and write
        // the current language back to the service.
        _selectedLanguage = languageService.CurrentLanguage;

        _projectMachineContext.ProjectChanged += OnProjectChanged;
        SyncProjects();
        // Not awaited here. Callers that need the saved values await LoadTask, which completes
        // even when reading fails, because LoadAsync catches the error.
        LoadTask = LoadAsync();
    }

    /// <summary>Completes when the saved settings have been read and applied.</summary>
    public Task LoadTask { get; }

    /// <summary>
    /// Index 0 is the fallback when no theme is saved; the names match those in
    /// OnSelectedThemeChanged.
    /// </summary>
    public IReadOnlyList<string> Themes { get; } = ["Default", "Light", "Dark"];
    public ObservableCollection<BackendProjectDto> Projects { get; } = [];
    public IReadOnlyList<string> GroupSeparators { get; }
    public IReadOnlyList<string> DecimalSeparators { get; }
    public IReadOnlyList<LanguageOption> Languages { get; }
    public IReadOnlyList<string> UpdateChannels { get; }
    public bool ShowInternalSettings { get; }
    public string ApiPathPlaceholder { get; }

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string? _selectedTheme;

    [ObservableProperty]
    private BackendProjectDto? _selectedProject;

    [ObservableProperty]
    private string? _selectedGroupSeparator;

    [ObservableProperty]
    private string? _selectedDecimalSeparator;

    [ObservableProperty]
    private SupportedLanguage _selectedLanguage;

    [ObservableProperty]
    private string? _apiPath;

    [ObservableProperty]
    private string? _selectedUpdateChannel;

    private async Task LoadAsync()
    {
        IsLoading = true;
        try
        {
            var settings = (await _configurationService.GetUserStateAsync()).UserPreferences.Settings;
            // Each assignment runs its change hook, so the saved theme and language are applied
            // here, not only shown.
            SelectedTheme = settings.Theme ?? Themes[0];
            // Separators that were never saved fall back to the number format service's current
            // ones.
            SelectedGroupSeparator = settings.GroupSeparator ?? _numberFormatService.GroupSeparator;
            SelectedDecimalSeparator = settings.DecimalSeparator ?? _numberFormatService.DecimalSeparator;
            ApiPath = settings.ApiBaseUrl;
            SelectedUpdateChannel = settings.UpdateChannel;
            // A null or unknown language name leaves the current language. The parse is
            // case-sensitive, so "De" matches but "de" does not.
            if (Enum.TryParse<SupportedLanguage>(settings.Language, out var language))
                SelectedLanguage = language;
        }
        catch (Exception ex)
        {
            // On failure the properties keep their earlier values.
            _logger.LogError(ex, "Reading the saved settings failed");
        }
        finally
        {
            IsLoading = false;
        }
    }

    partial void OnSelectedThemeChanged(string? value)
    {
        // Without a running Avalonia application, nothing is applied.
        if (Avalonia.Application.Current is { } application)
        {
            // "Light" and "Dark" pick their variants. Anything else, null and "Default" included,
            // gives the default variant.
            application.RequestedThemeVariant = value switch
            {
                "Light" => ThemeVariant.Light,
                "Dark" => ThemeVariant.Dark,
                _ => ThemeVariant.Default
            };
        }
    }

    /// <summary>
    /// Takes effect at once but is stored only by SaveSettings.
    /// </summary>
    partial void OnSelectedLanguageChanged(SupportedLanguage value) => _languageService.CurrentLanguage = value;

    partial void OnSelectedProjectChanged(BackendProjectDto? value)
    {
        // Example: SyncProjects selects the context's own project, whose id equals
        // SelectedProjectApiId, so nothing is switched. A cleared list sets null, which is also
        // ignored.
        if (_isSyncingProject || value is null || value.Id == _projectMachineContext.SelectedProjectApiId)
            return;

        // Started without awaiting; SwitchProjectAsync handles its own errors.
        _ = SwitchProjectAsync(value.Id);
    }

    private async Task SwitchProjectAsync(int projectApiId)
    {
        try
        {
            await _projectMachineContext.SetSelectedProjectAsync(projectApiId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Switching to project {ProjectId} failed", projectApiId);
            // Mirrors the context again so the list shows the project that is still active.
            SyncProjects();
        }
    }

    private void OnProjectChanged(object? sender, ProjectChangedEventArgs e) => SyncProjects();

    /// <summary>
    /// Mirrors the context's project list and selection without switching the project again.
    /// </summary>
    private void SyncProjects()
    {
        _isSyncingProject = true;
        try
        {
            Projects.Clear();
            foreach (var project in _projectMachineContext.AvailableProjects)
                Projects.Add(project);
            // Null when the context's project is not in its list.
            SelectedProject = Projects.FirstOrDefault(p => p.Id == _projectMachineContext.SelectedProjectApiId);
        }
        finally
        {
            _isSyncingProject = false;
        }
    }

    [RelayCommand]
    private async Task OpenLogsFolder()
    {
        // The logs folder is looked for under the application's base directory.
        var folder = Path.Combine(AppContext.BaseDirectory, "logs");
        if (!await ExternalLauncher.OpenFolderAsync(folder))
            _logger.LogWarning("Could not open the logs folder {Folder}", folder);
    }

    /// <summary>
    /// An API path that is not an absolute http(s) address is not saved; an empty one clears the
    /// saved path, so the configured address applies after the next start.
    /// </summary>
    [RelayCommand]
    private async Task SaveSettings()
    {
        IsLoading = true;
        try
        {
            // The state is read and changed in place, so the parts of it outside these settings
            // are written back unchanged.
            var state = await _configurationService.GetUserStateAsync();
            var settings = state.UserPreferences.Settings;
            settings.Theme = SelectedTheme;
            // Stored as the enum name, the form LoadAsync parses.
            settings.Language = SelectedLanguage.ToString();
            settings.GroupSeparator = SelectedGroupSeparator;
            settings.DecimalSeparator = SelectedDecimalSeparator;
            settings.UpdateChannel = SelectedUpdateChannel;
            // A blank or whitespace path clears the saved one; a valid path is stored trimmed.
            if (string.IsNullOrWhiteSpace(ApiPath))
                settings.ApiBaseUrl = null;
            else if (ApiEndpointResolver.IsValidApiBaseUrl(ApiPath))
                settings.ApiBaseUrl = ApiPath.Trim();
            else
                _logger.LogWarning("API path {ApiPath} is not an absolute http(s) address; it was not saved", ApiPath);

            await _configurationService.SaveUserStateAsync(state);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Saving the settings failed");
        }
        finally
        {
            IsLoading = false;
        }
    }

    public override void Dispose()
    {
        // Detached so the context no longer updates a disposed pane.
        _projectMachineContext.ProjectChanged -= OnProjectChanged;
        base.Dispose();
    }
}
