/*
 * Represents one assembly group of the monthly preview; its parts each hold task items, and name,
 * expansion and frequency text notify bindings on change.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SellaTra.Presentation.ViewModels.Maintenance;

/// <summary>ViewModel für eine Montagegruppe im monatlichen Wartungsvorlauf.</summary>
public partial class MaintenanceMonthlyPreviewAssemblyViewModel : ObservableObject
{
	public int    Id                  { get; init; }
	public int    NameTranslationId   { get; init; }
	[ObservableProperty] private string _name          = string.Empty;
	[ObservableProperty] private bool   _isExpanded    = true;
	[ObservableProperty] private string _frequencyText = "Monthly";

	/// <summary>
	/// Get-only, so bindings keep one instance; add or clear parts in place.
	/// </summary>
	public ObservableCollection<MaintenanceMonthlyPreviewPartViewModel> Parts { get; } = new();
}
