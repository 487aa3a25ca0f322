/*
 * Holds the details of one tag shown in a popup, each as a toolkit-generated observable property
 * that notifies bound views when set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace SellaTra.Presentation.ViewModels.Diagnosis
{
    public partial class TagDetailPopupViewModel : ObservableObject
    {
        /// <summary>
        /// Text fields start as empty strings rather than null, and the three flags start false.
        /// </summary>
        [ObservableProperty] private string _refId = "";
        [ObservableProperty] private string _feedOPCName = "";
        [ObservableProperty] private string _datablockPLC = "";
        [ObservableProperty] private string _tagLogic = "";
        [ObservableProperty] private string _formula = "";
        [ObservableProperty] private string _refIdFeedOPC = "";
        /// <summary>
        /// The delay is held as text, not as a number or time span.
        /// </summary>
        [ObservableProperty] private string _withDelay = "";
        [ObservableProperty] private bool _safetyCircuit = false;
        [ObservableProperty] private bool _isPhysicalIo = false;
        [ObservableProperty] private string _ioPlcAddress = "";
        [ObservableProperty] private bool _isBypassed = false;
        [ObservableProperty] private string _condition = "";
        [ObservableProperty] private string _conditionIdText = "";
        [ObservableProperty] private string _conditionId = "";
    }
}
