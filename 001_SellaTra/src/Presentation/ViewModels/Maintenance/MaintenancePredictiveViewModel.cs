using CommunityToolkit.Mvvm.ComponentModel;

namespace SellaTra.Presentation.ViewModels.Maintenance;

/// <summary>
/// ViewModel für das Predictive-Maintenance-Modul.
/// </summary>
public partial class MaintenancePredictiveViewModel : ViewModelBase
{
    /// <summary>
    /// Fixed text that is not run through any localization here.
    /// </summary>
    public string Title => "Predictive Maintenance";

    /// <summary>Aktuell ausgewählter Tab.</summary>
    [ObservableProperty] private string _selectedTabKey = "today";
}
