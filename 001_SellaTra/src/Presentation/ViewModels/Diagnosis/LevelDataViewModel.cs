/*
 * A view model for one level of a release condition. Initialize copies either the physical I/O
 * fields or the chosen level's tag fields from a ReleaseDataConfiguration, then looks up that
 * tag's state. The state comes from the tags service's current project tags: I/O tag data for
 * physical I/O, sensor data otherwise, with the errors service's current errors as a fallback for
 * non-physical levels. Each refresh event from the tags service is posted to the UI thread and
 * runs the same lookup, which sets IsActive and picks the light brush according to TagLogic.
 * GetTagDetailPopup and HideTagDetailPopup open and clear a detail popup built from these fields,
 * and Dispose ends the event subscription.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models;
using SellaTra.Presentation.Models.Cockpit;
using SellaTra.Presentation.Models.Diagnosis;
using SellaTra.Presentation.Models.IoTag;
using SellaTra.Presentation.Models.ProjectTags;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace SellaTra.Presentation.ViewModels.Diagnosis
{
    public partial class LevelDataViewModel : ObservableObject, IDisposable
    {
        private readonly ILiveDataService _liveDataService;
        private readonly IErrorsService _errorsService;
        private readonly IProjectTagsService _projectTagsService;
        private readonly IProjectMachineContext _projectMachineContext;
        private readonly ILogger<LevelDataViewModel> _logger;

        private readonly string _machineCode;

        [ObservableProperty] private string _feedOPCName = "";
        /// <summary>
        /// Starts at -1 so that ApplyProjectTagsAsync returns at its guard until Initialize stores
        /// a positive ID.
        /// </summary>
        [ObservableProperty] private int _norbetixTagID = -1;
        [ObservableProperty] private string _datablockPLC = "";
        [ObservableProperty] private string _formula = "";
        [ObservableProperty] private string _feedOPCNameF = "";
        [ObservableProperty] private int _norbetixTagIDF = -1;
        [ObservableProperty] private string _datablockPLCF = "";
        [ObservableProperty] private string _tagLogic = "";
        [ObservableProperty] private string _conditionIDText = "";

        [ObservableProperty] private bool _isActive;
        [ObservableProperty] private IBrush _lightColor;
        [ObservableProperty] private TagDetailPopupViewModel? _tagDetailPopup;
        [ObservableProperty] private bool _isPopupVisible;
        /// <summary>
        /// In the physical I/O path, this object's Value and Error are written in place rather than
        /// replaced with a new instance.
        /// </summary>
        [ObservableProperty] private TBM_Tag _tag = new();
        [ObservableProperty] private bool _isParallel;
        [ObservableProperty] private int _conditionID;
        [ObservableProperty] private bool _isPhysicalIo;
        [ObservableProperty] private IoTagData? _ioTagData;
        [ObservableProperty] private string _ioWithdelay = "";
        [ObservableProperty] private bool _ioSafetycircuit;
        [ObservableProperty]
        private string _conditionText = "";
        [ObservableProperty]
        private string _ioPlcAddress = "";
        [ObservableProperty] private bool _isBypassed;

        private string _plcSource = "IODigital";

        /// <summary>
        /// The three brushes are resolved once in the constructor and reused by UpdateLightState on
        /// every state change.
        /// </summary>
        private readonly IBrush _okBrush;
        private readonly IBrush _koBrush;
        private readonly IBrush _notActiveBrush;
        /// <summary>
        /// Kept so that Dispose can detach the handler from ProjectTagsRefreshed.
        /// </summary>
        private IDisposable? _projectTagsSubscription;
        private bool _disposed;

        /// <summary>
        /// Computed from three observable properties, so the change handlers below raise its
        /// notification. Examples: FeedOPCName "A" gives "A"; an empty FeedOPCName with ID 12 and
        /// DatablockPLC "DB5" gives "12/DB5"; the same with ID 0 gives "DB5".
        /// </summary>
        public string DatablockPLCDisplay
        {
            get
            {
                if (!string.IsNullOrEmpty(FeedOPCName))
                    return FeedOPCName;

                if (NorbetixTagID <= 0)
                    return DatablockPLC ?? "";

                return $"{NorbetixTagID}/{DatablockPLC}";
            }
        }

        public LevelDataViewModel(
            ILiveDataService liveDataService,
            IErrorsService errorsService,
            IProjectTagsService projectTagsService,
            IProjectMachineContext projectMachineContext,
            ILogger<LevelDataViewModel> logger,
            string machineCode)
        {
            _liveDataService = liveDataService;
            _errorsService = errorsService;
            _projectTagsService = projectTagsService;
            _projectMachineContext = projectMachineContext;
            _logger = logger;
            _machineCode = machineCode;

            // Risorse brush NORBETIX (light theme)
            _okBrush = (IBrush)Avalonia.Application.Current.FindResource("NorbetixReleaseOK");
            _koBrush = (IBrush)Avalonia.Application.Current.FindResource("NorbetixReleaseKO");
            _notActiveBrush = (IBrush)Avalonia.Application.Current.FindResource("NorbetixReleaseNotActive");

            // The light shows the not-active brush until a lookup finds a state. The subscription
            // starts before Initialize, but a refresh that arrives earlier stops at the ID guard.
            LightColor = _notActiveBrush;
            // Subscription event-driven al refresh di ProjectTags.
            StartListeningForProjectTags();
        }

        /// <summary>
        /// Each of these three handlers raises the change for DatablockPLCDisplay, because its
        /// getter reads FeedOPCName, NorbetixTagID and DatablockPLC.
        /// </summary>
        partial void OnFeedOPCNameChanged(string value)
        {
            OnPropertyChanged(nameof(DatablockPLCDisplay));
        }

        partial void OnNorbetixTagIDChanged(int value)
        {
            OnPropertyChanged(nameof(DatablockPLCDisplay));
        }

        partial void OnDatablockPLCChanged(string value)
        {
            OnPropertyChanged(nameof(DatablockPLCDisplay));
        }

        // Inizializza la configurazione del livello
        public void Initialize(ReleaseDataConfiguration config, int level, bool physicalIo = false)
        {
            // An ID is shown as its number only when it is positive, and as "x" otherwise. The
            // chain runs from the master down to the current level. With master 7, ID3 0, ID2 5
            // and ID1 9, level 1 gives "7-x-5-9", level 2 "7-x-5", level 3 "7-x" and level 4 "7".
            var masterIdText = config.IoConditionIDMaster > 0 ? config.IoConditionIDMaster.ToString() : "x";
            var id3Text = config.IoConditionID3 > 0 ? config.IoConditionID3.ToString() : "x";
            var id2Text = config.IoConditionID2 > 0 ? config.IoConditionID2.ToString() : "x";
            var id1Text = config.IoConditionID1 > 0 ? config.IoConditionID1.ToString() : "x";
            // Configurazione per livello
            switch (level)
            {
                // A level outside 1 to 4 matches no case, so the condition fields keep their
                // previous values.
                case 1:
                    ConditionText = config.IoCondition1;
                    ConditionID = config.IoConditionID1;
                    ConditionIDText=masterIdText + "-" + id3Text + "-" + id2Text + "-" + id1Text;
                    break;
                case 2:
                    ConditionText = config.IoCondition2;
                    ConditionID = config.IoConditionID2;
                    ConditionIDText = masterIdText + "-" + id3Text + "-" + id2Text;
                    break;
                case 3:
                    ConditionText = config.IoCondition3;
                    ConditionID = config.IoConditionID3;
                    ConditionIDText = masterIdText + "-" + id3Text;
                    break;
                case 4:
                    ConditionText = config.IoConditionMaster;
                    ConditionID = config.IoConditionIDMaster;
                    ConditionIDText = masterIdText;
                    break;
            }
            // The physical I/O path uses the Io* fields whatever the level is, and it leaves
            // Formula and the F fields unchanged.
            if (physicalIo)
            {
                FeedOPCName = config.IoFeedOPCName;
                NorbetixTagID = config.IoNorbetixTagID;
                DatablockPLC = config.IoFeedOPCName;
                TagLogic = config.IoIOLogic;
                IsPhysicalIo = true;
                IoWithdelay = config.IoWithdelay;
                IoSafetycircuit = config.IoSafetycircuit;
                IoPlcAddress = config.IoPlcAddress;
                IsBypassed = config.IsBypassed;
            }
            else
            {
                // Configurazione per livello
                switch (level)
                {
                    case 1:
                        FeedOPCName = config.Level1FeedOPCName;
                        NorbetixTagID = config.Level1NorbetixTagID;
                        DatablockPLC = config.Level1DatablockPLC;
                        Formula = config.Level1Formula;
                        FeedOPCNameF = config.Level1FeedOPCNameF;
                        NorbetixTagIDF = config.Level1NorbetixTagIDF;
                        DatablockPLCF = config.Level1DatablockPLCF;
                        TagLogic = config.Level1TagLogic;
                        break;
                    case 2:
                        FeedOPCName = config.Level2FeedOPCName;
                        NorbetixTagID = config.Level2NorbetixTagID;
                        DatablockPLC = config.Level2DatablockPLC;
                        Formula = config.Level2Formula;
                        FeedOPCNameF = config.Level2FeedOPCNameF;
                        NorbetixTagIDF = config.Level2NorbetixTagIDF;
                        DatablockPLCF = config.Level2DatablockPLCF;
                        TagLogic = config.Level2TagLogic;
                        break;
                    case 3:
                        FeedOPCName = config.Level3FeedOPCName;
                        NorbetixTagID = config.Level3NorbetixTagID;
                        DatablockPLC = config.Level3DatablockPLC;
                        Formula = config.Level3Formula;
                        FeedOPCNameF = config.Level3FeedOPCNameF;
                        NorbetixTagIDF = config.Level3NorbetixTagIDF;
                        DatablockPLCF = config.Level3DatablockPLCF;
                        TagLogic = config.Level3TagLogic;
                        break;
                    case 4:
                        FeedOPCName = config.Level3FeedOPCName;
                        NorbetixTagID = config.Level3NorbetixTagID;
                        DatablockPLC = config.Level3DatablockPLC;
                        TagLogic = config.Level3TagLogic;
                        break;
                }
            }
            // The task is discarded. ApplyProjectTagsAsync catches and logs its own exceptions
            // after the ID guard, so the discarded task does not carry a failure.
            _ = ApplyProjectTagsAsync();
        }


        private void StartListeningForProjectTags()
        {
            // FromEventPattern turns the refresh event into an observable. Each notification posts
            // a new lookup to the UI thread, so bound properties are written there whatever thread
            // raises the event. The event payload is ignored, and the lookup reads
            // CurrentProjectTags itself.
            _projectTagsSubscription = Observable
                .FromEventPattern<EventHandler<SellaTra.Presentation.Models.ProjectTags.ProjectTags>, SellaTra.Presentation.Models.ProjectTags.ProjectTags>(
                    h => _projectTagsService.ProjectTagsRefreshed += h,
                    h => _projectTagsService.ProjectTagsRefreshed -= h)
                .Subscribe(refresh => Dispatcher.UIThread.Post(() => _ = ApplyProjectTagsAsync()));
        }

        private async Task ApplyProjectTagsAsync()
        {
            // Without a positive tag ID there is nothing to look up, so the light keeps its
            // current brush.
            if (NorbetixTagID <= 0)
                return;

            try
            {
                var projectTags = _projectTagsService.CurrentProjectTags;

                // Physical I/O uses only the AllIoTagData dictionary and returns without the
                // errors fallback. If the ID is missing, IsActive and the light are left
                // unchanged.
                if (IsPhysicalIo)
                {
                    if (projectTags?.AllIoTagData != null &&
                        projectTags.AllIoTagData.TryGetValue(NorbetixTagID, out var ioTag))
                    {
                        IoTagData = ioTag;
                        // IsActive mirrors ioTag.IsActive through Tag.Error.
                        Tag.Value = ioTag.TagValueAsInt;
                        Tag.Error = ioTag.IsActive;
                        IsActive = Tag.Error;
                        UpdateLightState();
                    }
                    return;
                }

                // Livelli 1-4: prima cerca nei SensorData di ProjectTags
                var sensor = projectTags?.FindBySensorId(NorbetixTagID);
                // A sensor with a null ValueBoolean counts as inactive.
                if (sensor != null)
                {
                    IsActive = sensor.ValueBoolean ?? false;
                    UpdateLightState();
                    return;
                }

                // Fallback: cerca negli errori attivi (via ErrorsService)
                var currentErrors = await _errorsService.GetCurrentErrorsAsync(new List<int> { NorbetixTagID });
                // The request names only this ID, and the result is still filtered by TagID. If no
                // matching error comes back, IsActive and the light keep their previous state.
                var currentError = currentErrors.FirstOrDefault(er => er.TagID == NorbetixTagID);

                if (currentError != null)
                {
                    IsActive = currentError.IsError;
                    UpdateLightState();
                }
            }
            catch (Exception ex)
            {
                // A failure in either service is logged and swallowed, and the displayed state
                // stays as it was.
                _logger.LogError(ex, "Error applying ProjectTags for tag {TagId}", NorbetixTagID);
            }
        }

        /// <summary>
        /// TagLogic "negative", in any letter case, inverts the mapping. With "Negative", active
        /// shows the KO brush and inactive shows the OK brush. Any other value, including an empty
        /// one, shows OK when active and KO when inactive.
        /// </summary>
        private void UpdateLightState()
        {
            if (TagLogic.Equals("negative", StringComparison.OrdinalIgnoreCase))
            {
                LightColor = IsActive ? _koBrush : _okBrush;
            }
            else
            {
                LightColor = IsActive ? _okBrush : _koBrush;
            }
        }

        // Crea il popup per questo livello
        public TagDetailPopupViewModel GetTagDetailPopup()
        {
            // Each call replaces the previous popup with one built from the current field values.
            // An empty DatablockPLC falls back to "ID/FeedOPCName", so ID 12 with feed "X" gives
            // "12/X". The returned instance is the same one stored in TagDetailPopup.
            TagDetailPopup = new TagDetailPopupViewModel
            {
                RefId = NorbetixTagID.ToString(),
                FeedOPCName = FeedOPCName,
                DatablockPLC = string.IsNullOrEmpty(DatablockPLC)
                    ? $"{NorbetixTagID}/{FeedOPCName}"
                    : $"{DatablockPLC}",
                TagLogic = TagLogic,
                Formula = Formula,
                RefIdFeedOPC = $"{NorbetixTagID}/{FeedOPCName}",
                WithDelay = IoWithdelay,
                SafetyCircuit = IoSafetycircuit,
                IsPhysicalIo= IsPhysicalIo,
                IoPlcAddress=IoPlcAddress,
                IsBypassed=IsBypassed,
                Condition=ConditionText,
                ConditionIdText=ConditionIDText,
            };

            IsPopupVisible = true;

            return TagDetailPopup;
        }


        /// <summary>
        /// The RelayCommand attribute exposes this method as a command for the view, and running it
        /// undoes both assignments made by GetTagDetailPopup.
        /// </summary>
        [RelayCommand]
        public void HideTagDetailPopup()
        {
            IsPopupVisible = false;
            TagDetailPopup = null;
        }

        public void Dispose()
        {
            // A second call returns here, so disposing more than once detaches the subscription
            // only once.
            if (_disposed)
                return;

            _disposed = true;
            _projectTagsSubscription?.Dispose();
            _projectTagsSubscription = null;
            GC.SuppressFinalize(this);
        }
    }
}
