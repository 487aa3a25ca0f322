using SellaTra.Presentation.Models.Api;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Localization;

namespace SellaTra.Presentation.ViewModels.Dashboard;

/// <summary>
/// Represents the ViewModel for the add custom tab page dialog.
/// </summary>
public partial class AddCustomTabPageDialogViewModel : ObservableObject {
    /// <summary>
    /// Gets or sets the title of the dialog.
    /// </summary>
    [ObservableProperty]
    private string _dialogTitle;
    /// <summary>
    /// Gets or sets the create new page text.
    /// </summary>
    [ObservableProperty]
    private string _createNewPageText;
    /// <summary>
    /// Gets or sets the title of the new page.
    /// </summary>
    [ObservableProperty]
    private string _title;
    /// <summary>
    /// Gets or sets the title watermark.
    /// </summary>
    [ObservableProperty]
    private string _titleWatermark;
    /// <summary>
    /// Gets or sets the create button text.
    /// </summary>
    [ObservableProperty]
    private string _createButtonText;
    /// <summary>
    /// Gets or sets the shared-templates label text.
    /// </summary>
    [ObservableProperty]
    private string _sharedTemplatesText;
    /// <summary>
    /// Gets or sets the status message.
    /// </summary>
    [ObservableProperty]
    private string _statusMessage;
    /// <summary>
    /// True while the template list is being loaded.
    /// </summary>
    [ObservableProperty]
    private bool _isLoadingTemplates;
    /// <summary>
    /// True when at least one shared template is present.
    /// </summary>
    [ObservableProperty]
    private bool _hasTemplates;
    /// <summary>
    /// Empty-state title shown when no shared templates exist.
    /// </summary>
    [ObservableProperty]
    private string _emptyStateTitleText;
    /// <summary>
    /// Empty-state hint shown when no shared templates exist.
    /// </summary>
    [ObservableProperty]
    private string _emptyStateHintText;
    /// <summary>
    /// Gets or sets the shared templates.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<SharedTemplateSummaryDto> _sharedTemplates = new ObservableCollection<SharedTemplateSummaryDto>();
    /// <summary>
    /// Gets or sets the label shown with the sender name.
    /// </summary>
    [ObservableProperty]
    private string _fromText;
    /// <summary>
    /// Button text for the per-template "Use" action.
    /// </summary>
    [ObservableProperty]
    private string _useTemplateButtonText;
    /// <summary>
    /// Gets or sets a value indicating whether an error occurred.
    /// </summary>
    [ObservableProperty]
    private bool _hasError;
    /// <summary>
    /// Gets or sets the error message.
    /// </summary>
    [ObservableProperty]
    private string _errorMessage;
    /// <summary>
    /// Gets or sets the cancel button text.
    /// </summary>
    [ObservableProperty]
    private string _cancelButtonText;
    /// <summary>
    /// Gets the create new command.
    /// </summary>
    public IRelayCommand CreateNewCommand { get; }
    /// <summary>
    /// Gets the use shared-template command, invoked with the selected summary.
    /// </summary>
    public IRelayCommand<SharedTemplateSummaryDto> UseTemplateCommand { get; }
    /// <summary>
    /// Gets the cancel command.
    /// </summary>
    public IRelayCommand CancelCommand { get; }

    private readonly IDashboardService _dashboardService;
    private readonly IProjectMachineContext _projectMachineContext;
    private readonly ILanguageService _languageService;
    private readonly ILogger<AddCustomTabPageDialogViewModel> _logger;

    /// <summary>
    /// Raised when the view should close the dialog; Result is set before.
    /// </summary>
    public event EventHandler? CloseRequested;

    public AddCustomTabPageDialogResult Result { get; private set; } = AddCustomTabPageDialogResult.Cancel;

    /// <summary>
    /// The template chosen with UseTemplateCommand.
    /// </summary>
    public SharedTemplateSummaryDto? SelectedTemplate { get; private set; }

    /// <summary>
    /// The title typed for a new page.
    /// </summary>
    public string NewTabTitle => Title;

    public AddCustomTabPageDialogViewModel(
        IDashboardService dashboardService,
        IProjectMachineContext projectMachineContext,
        ILanguageService languageService,
        ILogger<AddCustomTabPageDialogViewModel> logger)
    {
        _dashboardService = dashboardService;
        _projectMachineContext = projectMachineContext;
        _languageService = languageService;
        _logger = logger;
        _title = string.Empty;

        CreateNewCommand = new RelayCommand(CreateNew);
        UseTemplateCommand = new RelayCommand<SharedTemplateSummaryDto>(UseTemplate);
        CancelCommand = new RelayCommand(() => Close(AddCustomTabPageDialogResult.Cancel));

        _languageService.LanguageChanged += OnLanguageChanged;
        _languageService.DataReloaded += OnDataReloaded;
        RefreshLocalizedTexts();
    }

    private void RefreshLocalizedTexts()
    {
        DialogTitle = _languageService.GetAppText("AddCustomGraphPage", "Add Custom Graph Page").ToUpperInvariant();
        CreateNewPageText = _languageService.GetAppText("CreateNewCustomGraphPage", "Create New Custom Graph Page");
        TitleWatermark = _languageService.GetAppText("EnterDescriptiveTitle", "Enter a descriptive title for your custom graph page");
        CreateButtonText = _languageService.GetAppText("Create", "Create");
        SharedTemplatesText = _languageService.GetAppText("SharedWithYou", "Shared with you");
        EmptyStateTitleText = _languageService.GetAppText("NoSharedTemplates", "No shared pages");
        EmptyStateHintText = _languageService.GetAppText("NoSharedTemplatesHint", "Pages other users share with you appear here.");
        FromText = _languageService.GetAppText("From", "From:");
        UseTemplateButtonText = _languageService.GetAppText("Use", "Use");
        CancelButtonText = _languageService.GetAppText("Cancel", "Cancel");
    }

    private void OnLanguageChanged(object? sender, SupportedLanguage e) => RefreshLocalizedTexts();

    private void OnDataReloaded(object? sender, EventArgs e) => RefreshLocalizedTexts();

    /// <summary>
    /// The shared templates of the selected machine that the user has not accepted yet.
    /// </summary>
    [RelayCommand]
    private async Task LoadTemplatesAsync()
    {
        try
        {
            IsLoadingTemplates = true;
            HasError = false;
            var machineCode = _projectMachineContext.SelectedMachineCode;
            if (string.IsNullOrEmpty(machineCode))
            {
                HasError = true;
                ErrorMessage = _languageService.GetAppText("NoMachineSelected", "No machine selected.");
                return;
            }

            var templates = await _dashboardService.GetSharedTemplatesAsync(machineCode) ?? new List<SharedTemplateSummaryDto>();
            SharedTemplates.Clear();
            foreach (var template in templates.Where(t => !t.IsSender && !t.IsAcceptedByCurrentUser).OrderByDescending(t => t.CreatedAt))
            {
                SharedTemplates.Add(template);
            }

            HasTemplates = SharedTemplates.Count > 0;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading shared templates");
            HasError = true;
            ErrorMessage = _languageService.GetAppText("LoadTemplatesFailed", "Failed to load shared pages. Please try again.");
        }
        finally
        {
            IsLoadingTemplates = false;
        }
    }

    /// <summary>
    /// A blank title leaves the dialog open.
    /// </summary>
    private void CreateNew()
    {
        if (string.IsNullOrWhiteSpace(Title))
        {
            return;
        }

        Close(AddCustomTabPageDialogResult.CreateNew);
    }

    private void UseTemplate(SharedTemplateSummaryDto? template)
    {
        if (template == null)
        {
            return;
        }

        SelectedTemplate = template;
        Close(AddCustomTabPageDialogResult.UseTemplate);
    }

    private void Close(AddCustomTabPageDialogResult result)
    {
        Result = result;
        _languageService.LanguageChanged -= OnLanguageChanged;
        _languageService.DataReloaded -= OnDataReloaded;
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }
}
