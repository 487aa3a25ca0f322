using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SellaTra.Data.DTOs;
using SellaTra.Presentation.Models.Maintenance;
using UiTaskStatus = SellaTra.Presentation.Models.Maintenance.MaintenanceTaskStatus;

namespace SellaTra.Presentation.ViewModels.Maintenance;

/// <summary>
/// One task of today's checklist: its saved state from the backend and the user's unsaved input
/// (status, note, measured value, photos), which the Today page saves as one status change.
/// </summary>
public partial class MaintenanceTodayTaskViewModel : ObservableObject
{
    private MaintenanceTaskLocalizationTexts _localizedTexts = MaintenanceTaskLocalizationTexts.Default;

    [ObservableProperty] private string _name = string.Empty;
    [ObservableProperty] private string _assemblyName = string.Empty;
    [ObservableProperty] private string _partName = string.Empty;
    [ObservableProperty] private bool _isVisible = true;
    [ObservableProperty] private string _validationText = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText), nameof(IsOverdue), nameof(IsDirty))]
    private UiTaskStatus _status;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedStatusOption), nameof(IsDirty))]
    private UiTaskStatus _draftStatus;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDirty))]
    private string _draftNote = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDirty))]
    private decimal? _draftMeasuredValue;

    public MaintenanceTodayTaskViewModel(ActiveMaintenanceTaskDto task)
    {
        Id = task.Id;
        Definition = task.TaskDefinition;
        Apply(task);
        PendingPhotos.CollectionChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(IsDirty));
        };
    }

    /// <summary>The task instance id.</summary>
    public int Id { get; }

    public MaintenanceTaskDefinitionDto Definition { get; }

    public MaintenanceFrequencyType FrequencyType { get; private set; }

    public DateOnly DueDate { get; private set; }

    public bool IsPulledForward { get; private set; }

    /// <summary>The status change the photos of the last save were attached to.</summary>
    public int? LastStatusChangeId { get; private set; }

    public bool RequiresMeasuredValue => Definition.RequiresMeasuredValue;

    public ObservableCollection<PendingMaintenancePhoto> PendingPhotos { get; } = new();

    /// <summary>True while the row holds input that is not saved.</summary>
    public bool IsDirty => DraftStatus != Status
                           || !string.IsNullOrWhiteSpace(DraftNote)
                           || DraftMeasuredValue != null
                           || PendingPhotos.Count > 0;

    /// <summary>Not checked and due before today (local date).</summary>
    public bool IsOverdue => Status == UiTaskStatus.NotChecked && DueDate < DateOnly.FromDateTime(DateTime.Now);

    public IReadOnlyList<MaintenanceTaskStatusOption> StatusOptions { get; private set; } = [];

    public MaintenanceTaskStatusOption? SelectedStatusOption
    {
        get => StatusOptions.FirstOrDefault(option => option.Value == DraftStatus);
        set
        {
            if (value is not null)
                DraftStatus = value.Value;
        }
    }

    public string StatusText => StatusOptions.FirstOrDefault(option => option.Value == Status)?.Text ?? Status.ToString();

    /// <summary>Empty for daily tasks, which make up the normal checklist.</summary>
    public string FrequencyText => FrequencyType switch
    {
        MaintenanceFrequencyType.Weekly => _localizedTexts.Weekly,
        MaintenanceFrequencyType.Monthly => _localizedTexts.Monthly,
        MaintenanceFrequencyType.ChainageBased => _localizedTexts.Chainage,
        MaintenanceFrequencyType.OperatingHoursBased => _localizedTexts.OperatingHours,
        MaintenanceFrequencyType.SensorBased => _localizedTexts.Sensor,
        MaintenanceFrequencyType.OneTime => _localizedTexts.OneTime,
        MaintenanceFrequencyType.Manual => _localizedTexts.Manual,
        _ => string.Empty
    };

    public string PulledForwardText => _localizedTexts.PulledForward;

    public string OverdueText => _localizedTexts.Overdue;

    public string DueDateText => DueDate.ToString("d", _localizedTexts.Culture);

    /// <summary>Takes the task as the backend reports it; a row without input follows the new status.</summary>
    public void Apply(ActiveMaintenanceTaskDto task)
    {
        var hadInput = IsDirty;
        FrequencyType = task.FrequencyType;
        DueDate = task.DueDate;
        IsPulledForward = task.IsPulledForward;
        LastStatusChangeId = task.LastStatusChangeId;
        Status = ToUiStatus(task.Status);
        if (!hadInput)
            DraftStatus = Status;
        OnPropertyChanged(nameof(FrequencyText));
        OnPropertyChanged(nameof(DueDateText));
        OnPropertyChanged(nameof(IsOverdue));
    }

    /// <summary>Drops the unsaved input.</summary>
    public void ResetDraft()
    {
        DraftStatus = Status;
        DraftNote = string.Empty;
        DraftMeasuredValue = null;
        PendingPhotos.Clear();
        ValidationText = string.Empty;
    }

    public void AddPhoto(PendingMaintenancePhoto photo) => PendingPhotos.Add(photo);

    [RelayCommand]
    private void RemovePhoto(PendingMaintenancePhoto? photo)
    {
        if (photo is not null)
            PendingPhotos.Remove(photo);
    }

    /// <summary>
    /// The text id of what keeps the input from being saved, or null: "action and OK" needs a note
    /// (517), and a checked task that needs a measured value needs one (537).
    /// </summary>
    public int? Validate()
    {
        if (DraftStatus == UiTaskStatus.ActionAndOk && string.IsNullOrWhiteSpace(DraftNote))
            return MaintenanceTextIds.ActionExecutedNoteRequired;
        if (DraftStatus != UiTaskStatus.NotChecked && RequiresMeasuredValue && DraftMeasuredValue is null)
            return MaintenanceTextIds.MissingMeasurement;
        return null;
    }

    public void ApplyLocalization(MaintenanceTaskLocalizationTexts localizedTexts, IReadOnlyList<MaintenanceTaskStatusOption> statusOptions)
    {
        _localizedTexts = localizedTexts;
        // A ComboBox drops its selection when its items are replaced, and its binding does not push
        // the same option again; passing through an empty list makes the selection new.
        foreach (var options in new IReadOnlyList<MaintenanceTaskStatusOption>[] { [], statusOptions })
        {
            StatusOptions = options;
            OnPropertyChanged(nameof(StatusOptions));
            OnPropertyChanged(nameof(SelectedStatusOption));
        }
        OnPropertyChanged(nameof(StatusText));
        OnPropertyChanged(nameof(FrequencyText));
        OnPropertyChanged(nameof(PulledForwardText));
        OnPropertyChanged(nameof(OverdueText));
        OnPropertyChanged(nameof(DueDateText));
    }

    /// <summary>The backend's Open is the checklist's NotChecked; the other members match by number.</summary>
    public static UiTaskStatus ToUiStatus(SellaTra.Data.DTOs.MaintenanceTaskStatus status) => (UiTaskStatus)(short)status;

    public static SellaTra.Data.DTOs.MaintenanceTaskStatus ToApiStatus(UiTaskStatus status) => (SellaTra.Data.DTOs.MaintenanceTaskStatus)(short)status;
}
