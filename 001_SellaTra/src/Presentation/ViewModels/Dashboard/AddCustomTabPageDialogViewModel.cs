using SellaTra.Presentation.Models.Api;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using SellaTra.BusinessLogic.Services;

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
}
