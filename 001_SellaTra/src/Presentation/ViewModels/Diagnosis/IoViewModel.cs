/*
 * Backs one digital I/O indicator in the diagnosis view. Initialize copies a
 * ReleaseDataConfiguration into observable fields, starts loading the tag's description, derives
 * the multi-state and inverted-logic flags, and applies the current project-tag snapshot.
 * ProjectTagsRefreshed events and language changes are subscribed in the constructor; they re-run
 * the snapshot apply and the description load, and Dispose detaches both. The snapshot apply
 * writes value and error into Tag, UpdateLightState derives LightState from Tag, and
 * CurrentLightColor and StateDescription are recomputed from LightState. GetTagDetailPopup and
 * HideTagDetailPopup open and close a detail popup built from the configuration fields.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.ComponentModel;
using System.Reactive.Linq;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models;
using SellaTra.Presentation.Models.Diagnosis;
using SellaTra.Presentation.Models.IoTag;

namespace SellaTra.Presentation.ViewModels.Diagnosis;

/// <summary>
/// ViewModel for IO control view managing digital I/O tags with states and properties
/// </summary>
public partial class IoViewModel : ObservableObject, IDisposable
{
    #region Services Injected

    /// <summary>
    /// Supplies localized state texts by numeric id. Its LanguageChanged event is attached in the
    /// constructor and detached in Dispose, so the service's event stops referencing this instance
    /// once disposed.
    /// </summary>
    private readonly ILanguageService _languageService;
    private readonly ITagService _tagService;
    private readonly IProjectTagsService _projectTagsService;
    private readonly IProjectMachineContext _projectMachineContext;
    private readonly ILogger<IoViewModel> _logger;
    private readonly string _machineCode;

    // Subscription to ProjectTagsRefreshed, released in Dispose.
    private IDisposable? _projectTagsSubscription;

    #endregion

    #region Observable Properties

    /// <summary>
    /// Display format for DigitalIO: {IoNorbetixTagID}/{IoFeedOPCName}.
    /// Delegates to IoDigitalIO when populated, otherwise reconstructs from parts.
    /// </summary>
    public string IoDigitalIODisplay =>
        !string.IsNullOrEmpty(IoDigitalIO) ? IoDigitalIO : $"{IoNorbetixTagID}/{IoFeedOPCName}";

    /// <summary>
    /// Copied from the configuration in Initialize and handed to the detail popup as SafetyCircuit.
    /// </summary>
    [ObservableProperty]
    private bool _ioSafetycircuit = false;

    [ObservableProperty]
    private string _ioDigitalIO = "";

    [ObservableProperty]
    private string _ioFeedOPCName = "";

    [ObservableProperty]
    private string _ioFeedOPCdescription = "";

    

    /// <summary>
    /// Key for both the project-tag snapshot and the tag service. The default -1, like any value of
    /// zero or below, makes ApplyProjectTagsAsync return without touching the light.
    /// </summary>
    [ObservableProperty]
    private int _ioNorbetixTagID = -1;

    [ObservableProperty]
    private string _ioCondition1 = "";

    [ObservableProperty]
    private int _ioConditionID1 = -1;

    [ObservableProperty]
    private string _ioCondition2 = "";

    [ObservableProperty]
    private int _ioConditionID2 = -1;

    [ObservableProperty]
    private string _ioCondition3 = "";

    [ObservableProperty]
    private int _ioConditionID3 = -1;

    [ObservableProperty]
    private int _numLogic1 = -1;

    [ObservableProperty]
    private int _numLogic2 = -1;

    [ObservableProperty]
    private int _numLogic3 = -1;

    [ObservableProperty]
    private string _ioWithdelay = "";

    /// <summary>
    /// Compared case-insensitively with "negative" in ConfigureTagProperties. Any other text,
    /// including empty, leaves IsInverted false.
    /// </summary>
    [ObservableProperty]
    private string _ioIOLogic = "";

    [ObservableProperty]
    private IoTagData? _ioTagData;

    /// <summary>
    /// Receives the live value and error flag from ApplyProjectTagsAsync. UpdateLightState reads
    /// Error in single-state mode and IndexValue in multi-state mode, and ConfigureTagProperties
    /// reads TagPerformance.
    /// </summary>
    [ObservableProperty]
    private TBM_Tag _tag = new TBM_Tag();

    [ObservableProperty]
    private string _description = "";

    [ObservableProperty]
    private string _tagName = "";

    [ObservableProperty]
    private bool _isMultiState = false;

    /// <summary>
    /// In multi-state mode this is Tag.IndexValue taken directly, so 0, 1 and 2 index the colors
    /// and texts. In single-state mode it is only ever 0 or 1. The extra notifications let bindings
    /// on the computed color and text refresh.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CurrentLightColor))]
    [NotifyPropertyChangedFor(nameof(StateDescription))]
    private int _lightState = 0;

    [ObservableProperty]
    private bool _isInverted = false;

    [ObservableProperty]
    private IBrush _onColor = Brushes.Green;

    [ObservableProperty]
    private IBrush _offColor = Brushes.Red;

    [ObservableProperty]
    private List<IBrush> _multiStateColors = new List<IBrush>();

    /// <summary>
    /// Starts true and is cleared by the first ApplyProjectTagsAsync call that passes the id check.
    /// With an id of zero or below it stays true.
    /// </summary>
    [ObservableProperty]
    private bool _isLoading = true;

    [ObservableProperty]
    private bool _hasError = false;

    [ObservableProperty]
    private string _errorMessage = "";

    [ObservableProperty]
    private bool _isSafetyCircuit = false;

    [ObservableProperty]
    private IoTagDetailPopupViewModel? _tagDetailPopup;

    [ObservableProperty]
    private bool _isPopupVisible = false;

    /// <summary>
    /// These generated change hooks cover the three observable inputs of IoDigitalIODisplay, so
    /// that computed property is re-announced whenever any of them changes.
    /// </summary>
    partial void OnIoDigitalIOChanged(string value) => OnPropertyChanged(nameof(IoDigitalIODisplay));

    partial void OnIoFeedOPCNameChanged(string value) => OnPropertyChanged(nameof(IoDigitalIODisplay));

    partial void OnIoNorbetixTagIDChanged(int value) => OnPropertyChanged(nameof(IoDigitalIODisplay));

    #endregion

    #region Constructor

    /// <summary>
    /// Subscriptions are made here, not in Initialize, so a refresh may arrive before Initialize
    /// has run. In that case the id is still -1 and ApplyProjectTagsAsync returns early.
    /// </summary>
    public IoViewModel(
        ILanguageService languageService, 
        ITagService tagService, 
        IProjectTagsService projectTagsService,
        IProjectMachineContext projectMachineContext, 
        ILogger<IoViewModel> logger,
        string machineCode)
    {
        _languageService = languageService;
        _languageService.LanguageChanged += OnLanguageChanged;
        _tagService = tagService;
        _projectTagsService = projectTagsService;
        _projectMachineContext = projectMachineContext;
        _logger = logger;
        _machineCode = machineCode;
        InitializeColors();
        StartListeningForProjectTags();
    }

    /// <summary>
    /// Initializes the ViewModel with configuration data.
    /// </summary>
    public void Initialize(ReleaseDataConfiguration config)
    {
        IoDigitalIO = config.IoDigitalIO;
        IoFeedOPCName = config.IoFeedOPCName;
        IoFeedOPCdescription = config.IoFeedOPCdescription;
        IoNorbetixTagID = config.IoNorbetixTagID;
        IoCondition1 = config.IoCondition1;
        IoConditionID1 = config.IoConditionID1;
        IoCondition2 = config.IoCondition2;
        IoConditionID2 = config.IoConditionID2;
        IoCondition3 = config.IoCondition3;
        IoConditionID3 = config.IoConditionID3;
        IoWithdelay = config.IoWithdelay;
        IoSafetycircuit = config.IoSafetycircuit;
        // Field order matters: IoIOLogic must be set before ConfigureTagProperties reads it, and
        // IoNorbetixTagID before the description load and project-tag apply that key on it.
        IoIOLogic = config.IoIOLogic;

        // Load description and tag name from the tag service.
        // Falls back to "IO Tag {id}" when no tag is found.
        LoadDescriptionAsync();

        // Configure tag properties
        ConfigureTagProperties();

        // Apply already-cached project tags immediately (synchronous — no I/O).
        // Future updates arrive via the ProjectTagsRefreshed subscription.
        ApplyProjectTagsAsync();
    }

    /// <summary>
    /// FromEventPattern attaches the handler on subscribe and detaches it when the returned
    /// IDisposable is disposed, which Dispose relies on. Posting keeps the property writes on
    /// Avalonia's UI thread, whichever thread raises the event.
    /// </summary>
    private void StartListeningForProjectTags()
    {
        // Each refresh is marshalled onto the UI thread before applying the values.
        _projectTagsSubscription = Observable
            .FromEventPattern<EventHandler<Models.ProjectTags.ProjectTags>, Models.ProjectTags.ProjectTags>(
                h => _projectTagsService.ProjectTagsRefreshed += h,
                h => _projectTagsService.ProjectTagsRefreshed -= h)
            .Subscribe(refresh =>
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                    _ = ApplyProjectTagsAsync()));
    }

    /// <summary>
    /// Applies current ProjectTags values to the IO tag.
    /// Synchronous: reads from the in-memory snapshot — no DB I/O.
    /// </summary>
    private Task ApplyProjectTagsAsync()
    {
        // An unset or non-positive id skips the whole update, leaving IsLoading, HasError and the
        // light as they were.
        if (IoNorbetixTagID <= 0)
        {
            return Task.CompletedTask;
        }

        try
        {
            var snapshot = _projectTagsService.CurrentProjectTags;
            // If the snapshot or its dictionary is missing, or has no entry for this id, Tag keeps
            // its previous Value and Error. The light is still recomputed, and the loading and
            // error flags are still cleared.
            if (snapshot?.AllIoTagData != null && snapshot.AllIoTagData.TryGetValue(IoNorbetixTagID, out var ioData))
            {
                IoTagData = ioData;
                Tag.Value = ioData.TagValueAsInt;   // int — set before Error
                // Error takes the entry's IsActive flag, which drives the single-state light. For
                // example, IsActive true gives LightState 1 (OnColor) with positive logic and 0
                // (OffColor) with negative logic.
                Tag.Error = ioData.IsActive;
            }

            UpdateLightState();
            IsLoading = false;
            HasError = false;
            ErrorMessage = "";
        }
        catch (Exception ex)
        {
            IsLoading = false;
            HasError = true;
            ErrorMessage = ex.Message;
            _logger.LogError(ex, "Error applying ProjectTags for IO tag {TagId}", IoNorbetixTagID);
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Called without awaiting from Initialize and the language handler, so Description and TagName
    /// are set after those calls return. TagName changes only when the service finds the tag. A
    /// miss and an exception both produce the fallback text, e.g. "IO Tag 42".
    /// </summary>
    private async Task LoadDescriptionAsync()
    {
        try
        {
            var ioDataTag = await _tagService.GetIoDataTagByIdAsync(IoNorbetixTagID);
            if (ioDataTag != null)
            {
                Description = ioDataTag.TagDesc;
                TagName = ioDataTag.OPCServer;
            }
            else
            {
                Description = $"IO Tag {IoNorbetixTagID}";
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading description for tag {TagId}", IoNorbetixTagID);
            Description = $"IO Tag {IoNorbetixTagID}";
        }
    }

    private void InitializeColors()
    {
        // Index order matters: multi-state LightState 0, 1 and 2 select gray, green and red,
        // matching the texts in GetStateDescription.
        MultiStateColors = new List<IBrush>
        {
            Brushes.Gray,   // Not Active
            Brushes.Green,  // OK
            Brushes.Red     // Error
        };
    }

    private void ConfigureTagProperties()
    {
        // Read once during Initialize, before ApplyProjectTagsAsync runs. Later snapshot applies
        // do not re-read TagPerformance.
        IsMultiState = Tag.TagPerformance;
        IsInverted = IoIOLogic.Equals("negative", StringComparison.OrdinalIgnoreCase);
    }

    private void UpdateLightState()
    {
        if (IsMultiState)
        {
            LightState = Tag.IndexValue;
        }
        else
        {
            // Negative logic flips the error flag. For example, Error false with IsInverted true
            // gives isActive true and LightState 1.
            bool isActive = IsInverted ? !Tag.Error : Tag.Error;
            LightState = isActive ? 1 : 0;
        }
    }

    /// <summary>
    /// Computed property for current light color
    /// </summary>
    public IBrush CurrentLightColor => GetCurrentLightColor();

    private IBrush GetCurrentLightColor()
    {
        // Multi-state values inside the color list pick their own brush. A larger value, e.g.
        // LightState 3 with three colors, falls through to the two-color rule and shows OnColor.
        if (IsMultiState && MultiStateColors.Count > LightState)
        {
            return MultiStateColors[LightState];
        }
        return LightState > 0 ? OnColor : OffColor;
    }

    /// <summary>
    /// Computed property for state description
    /// </summary>
    public string StateDescription => GetStateDescription();

    private string GetStateDescription()
    {
        if (IsMultiState)
        {
            // The numbers are text ids looked up in the language service, and the English literals
            // are used when it returns null. Values outside 0 to 2 get an untranslated "Unknown".
            return LightState switch
            {
                0 => _languageService.GetAppTextOrNull(131) ?? "Not Active",  // Not active
                1 => _languageService.GetAppTextOrNull(129) ?? "OK",               // OK
                2 => _languageService.GetAppTextOrNull(225) ?? "Error",            // Error
                _ => "Unknown"
            };
        }
        return LightState > 0
            ? (_languageService.GetAppTextOrNull(226) ?? "Active")
            : (_languageService.GetAppTextOrNull(227) ?? "Inactive");
    }

    /// <summary>
    /// Gets the tag detail popup view model
    /// </summary>
    public IoTagDetailPopupViewModel GetTagDetailPopup()
    {
        // Each call builds a new popup model and replaces the previous one. DigitalIO uses the
        // same fallback as IoDigitalIODisplay, e.g. id 7 with feed name X gives "7/X". The popup's
        // Description comes from the configuration's feed description, not from the tag-service
        // Description.
        TagDetailPopup = new IoTagDetailPopupViewModel
        {
            // Map Norbetix Tag ID to RefId
            RefId = IoNorbetixTagID.ToString(),

            DigitalIO = string.IsNullOrEmpty(IoDigitalIO) ? $"{IoNorbetixTagID}/{IoFeedOPCName}" : IoDigitalIO,
            FeedOPCName = IoFeedOPCName,
            Description = IoFeedOPCdescription,
            IoLogic = IoIOLogic,
            WithDelay = IoWithdelay,
            SafetyCircuit = IoSafetycircuit
        };
        IsPopupVisible = true;
        return TagDetailPopup;
    }

    /// <summary>
    /// The toolkit generates a command for this method so the view can bind to it. Clearing
    /// TagDetailPopup drops the model built by GetTagDetailPopup.
    /// </summary>
    [RelayCommand]
    public void HideTagDetailPopup()
    {
        IsPopupVisible = false;
        TagDetailPopup = null;
    }

    /// <summary>
    /// Event handler for language changes
    /// </summary>
    private void OnLanguageChanged(object? sender, Models.Localization.SupportedLanguage e)
    {
        // Reloads the description through the tag service and re-announces StateDescription so its
        // texts are looked up in the new language. CurrentLightColor does not depend on language
        // and is not re-announced.
        _ = LoadDescriptionAsync();
        OnPropertyChanged(nameof(StateDescription));
    }

    #endregion

    #region IDisposable

    private bool _disposed = false;

    public void Dispose()
    {
        // The flag makes repeated calls do nothing. The subscription is disposed first, so no new
        // refresh is posted after this point.
        if (_disposed) return;
        _disposed = true;

        _projectTagsSubscription?.Dispose();
        _projectTagsSubscription = null;

        _languageService.LanguageChanged -= OnLanguageChanged;

        GC.SuppressFinalize(this);
    }

    #endregion
}
