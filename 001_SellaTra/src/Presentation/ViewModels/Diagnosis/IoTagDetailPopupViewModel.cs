/*
 * Holds one IO tag's text fields and safety flag for a popup, each exposed as a generated property
 * that raises change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SellaTra.Presentation.ViewModels.Diagnosis
{
    /// <summary>
    /// ViewModel for IoTagDetailPopup: Holds IO tag details.
    /// </summary>
    public partial class IoTagDetailPopupViewModel : ObservableObject
    {
        /// <summary>
        /// Each field yields a public property, such as RefId; strings start empty, not null.
        /// </summary>
        [ObservableProperty] private string _refId = "";
        [ObservableProperty] private string _digitalIO = "";
        [ObservableProperty] private string _feedOPCName = "";
        [ObservableProperty] private string _description = "";
        [ObservableProperty] private string _ioLogic = "";
        [ObservableProperty] private string _withDelay = "";
        [ObservableProperty] private bool _safetyCircuit;
    }
}
