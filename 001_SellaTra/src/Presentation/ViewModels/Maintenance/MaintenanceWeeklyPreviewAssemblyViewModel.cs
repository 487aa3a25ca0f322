/*
 * Holds one assembly node of the weekly maintenance preview tree: its id and name-translation id,
 * fixed at creation, a bindable name, expand state and frequency caption, and its part nodes.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SellaTra.Presentation.ViewModels.Maintenance;

/// <summary>
/// An assembly of the weekly preview (mirrors <see cref="MaintenanceMonthlyPreviewAssemblyViewModel"/>).
/// </summary>
public partial class MaintenanceWeeklyPreviewAssemblyViewModel : ObservableObject
{
    public int Id { get; init; }
    public int NameTranslationId { get; init; }
    [ObservableProperty] private string _name = string.Empty;
    /// <summary>
    /// New assemblies start expanded, so their parts show at once.
    /// </summary>
    [ObservableProperty] private bool _isExpanded = true;
    [ObservableProperty] private string _frequencyText = "Weekly";

    public ObservableCollection<MaintenanceWeeklyPreviewPartViewModel> Parts { get; } = new();
}
