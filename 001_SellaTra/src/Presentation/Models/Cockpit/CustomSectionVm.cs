using System.Collections.ObjectModel;
using System.Collections.Specialized;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace SellaTra.Presentation.Models.Cockpit;

/// <summary>
/// One section of a custom cockpit page: a titled card at GridRow/GridColumn of the page's grid
/// with its tag rows. Rows may be moved in and out of Items directly (drag and drop); the section
/// then makes itself their ParentSection and renews IsFirst/IsLast.
/// </summary>
public partial class CustomSectionVm : ObservableObject
{
    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private string _title = string.Empty;

    [ObservableProperty]
    private string _titleWatermark = string.Empty;

    [ObservableProperty]
    private bool _visible = true;

    [ObservableProperty]
    private int _gridRow;

    [ObservableProperty]
    private int _gridColumn;

    [ObservableProperty]
    private int _gridRowSpan = 1;

    public CustomSectionVm()
    {
        Items.CollectionChanged += OnItemsChanged;
    }

    public ObservableCollection<SensorItemVm> Items { get; } = new();

    /// <summary>
    /// Moves the row to the insert position <paramref name="index"/>, counted while the row is
    /// still in the list (so Items.Count moves it to the end).
    /// </summary>
    public void MoveItem(SensorItemVm item, int index)
    {
        var from = Items.IndexOf(item);
        if (from < 0) return;
        if (index > from) index--;
        index = Math.Clamp(index, 0, Items.Count - 1);
        if (index != from) Items.Move(from, index);
    }

    [RelayCommand]
    private void MoveItemUp(SensorItemVm item) => MoveItem(item, Items.IndexOf(item) - 1);

    [RelayCommand]
    private void MoveItemDown(SensorItemVm item) => MoveItem(item, Items.IndexOf(item) + 2);

    [RelayCommand]
    private void RemoveItem(SensorItemVm item) => Items.Remove(item);

    private void OnItemsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        for (var i = 0; i < Items.Count; i++)
        {
            Items[i].ParentSection = this;
            Items[i].IsFirst = i == 0;
            Items[i].IsLast = i == Items.Count - 1;
        }
    }
}
