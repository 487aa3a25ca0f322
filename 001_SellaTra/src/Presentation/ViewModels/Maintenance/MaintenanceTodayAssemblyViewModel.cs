using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SellaTra.Presentation.ViewModels.Maintenance;

/// <summary>
/// An assembly of today's checklist with its parts; the whole assembly can be changed at once.
/// </summary>
public partial class MaintenanceTodayAssemblyViewModel : ObservableObject
{
    public int Id { get; init; }
    public int NameTranslationId { get; init; }
    public int SortOrder { get; init; }
    [ObservableProperty] private string _name = string.Empty;
    [ObservableProperty] private bool _isExpanded = true;
    [ObservableProperty] private bool _isVisible = true;
    /// <summary>Checked tasks of all tasks, e.g. "2/3".</summary>
    [ObservableProperty] private string _completionText = string.Empty;

    public ObservableCollection<MaintenanceTodayPartViewModel> Parts { get; } = new();

    public IEnumerable<MaintenanceTodayTaskViewModel> Tasks => Parts.SelectMany(part => part.Tasks);
}
