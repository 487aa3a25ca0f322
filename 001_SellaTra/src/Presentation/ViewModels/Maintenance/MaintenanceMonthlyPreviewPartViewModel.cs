/*
 * Represents one part group under an assembly in the monthly preview; ids are fixed at creation,
 * and only the name notifies.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SellaTra.Presentation.ViewModels.Maintenance;

/// <summary>ViewModel für eine Bauteilgruppe im monatlichen Wartungsvorlauf.</summary>
public partial class MaintenanceMonthlyPreviewPartViewModel : ObservableObject
{
	public int    Id                { get; init; }
	public int    NameTranslationId { get; init; }
	[ObservableProperty] private string _name = string.Empty;

	/// <summary>
	/// Get-only; bindings see tasks added or removed in place.
	/// </summary>
	public ObservableCollection<MaintenanceMonthlyPreviewItemViewModel> Tasks { get; } = new();
}
