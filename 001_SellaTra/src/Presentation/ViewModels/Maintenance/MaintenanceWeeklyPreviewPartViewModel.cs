using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SellaTra.Presentation.ViewModels.Maintenance;

/// <summary>
/// A part of the weekly preview (mirrors <see cref="MaintenanceMonthlyPreviewPartViewModel"/>).
/// </summary>
public partial class MaintenanceWeeklyPreviewPartViewModel : ObservableObject
{
    public int Id { get; init; }
    public int NameTranslationId { get; init; }
    [ObservableProperty] private string _name = string.Empty;

    public ObservableCollection<MaintenanceWeeklyPreviewItemViewModel> Tasks { get; } = new();
}
