using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using SellaTra.Presentation.Models.Cockpit;
using SellaTra.Presentation.ViewModels.Cockpit;

namespace SellaTra.Presentation.Views.Cockpit;

/// <summary>
/// The tag tree of the custom page editor: a search box over a tree of tag groups. A tag is added
/// to a section by dragging it there, by double-clicking it (the selected section) or from its
/// context menu (one entry per section).
/// </summary>
public partial class CustomTagTreeView : UserControl
{
    /// <summary>How far (px) the pointer moves with the button down before a drag starts.</summary>
    private const double DragThreshold = 4;

    private Point? _pressedAt;

    public CustomTagTreeView()
    {
        InitializeComponent();
    }

    private void OnLeafPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is Control control && e.GetCurrentPoint(control).Properties.IsLeftButtonPressed)
            _pressedAt = e.GetPosition(this);
    }

    private void OnLeafPointerReleased(object? sender, PointerReleasedEventArgs e) => _pressedAt = null;

    private async void OnLeafPointerMoved(object? sender, PointerEventArgs e)
    {
        if (_pressedAt is not { } start || sender is not Control { DataContext: TreeLeafVm leaf }) return;
        var delta = e.GetPosition(this) - start;
        if (Math.Abs(delta.X) < DragThreshold && Math.Abs(delta.Y) < DragThreshold) return;

        _pressedAt = null;
        var data = new DataTransfer();
        data.Add(DataTransferItem.Create(CockpitDragFormats.TagId, leaf.TagId.ToString(CultureInfo.InvariantCulture)));
        await DragDrop.DoDragDropAsync(e, data, DragDropEffects.Copy);
    }

    private void OnLeafDoubleTapped(object? sender, TappedEventArgs e)
    {
        if (sender is Control { DataContext: TreeLeafVm leaf } && DataContext is CustomTagTreeViewModel vm)
            vm.AddTagByDoubleClickCommand?.Execute(leaf.TagId);
    }

    /// <summary>Opens a menu listing the page's sections (title, else its placeholder) as "add to" entries.</summary>
    private void OnLeafContextRequested(object? sender, ContextRequestedEventArgs e)
    {
        if (sender is not Control { DataContext: TreeLeafVm leaf } control || DataContext is not CustomTagTreeViewModel vm) return;
        var menu = new ContextMenu
        {
            ItemsSource = vm.AvailableSections.Select(section => new MenuItem
            {
                Header = string.IsNullOrWhiteSpace(section.Title) ? section.TitleWatermark : section.Title,
                Command = vm.AddTagToSpecificSectionCommand,
                CommandParameter = new AddTagToSectionArgs(section, leaf.TagId)
            }).ToList()
        };
        menu.Open(control);
        e.Handled = true;
    }
}
