/*
 * Code-behind for a cockpit custom page: it places section containers on a grid by binding
 * attached Grid properties to the section view models, marks the section the user presses as
 * selected, and handles drag-and-drop. Tags dragged from the sidebar are added through
 * AddTagToSectionCommand, and sensor items can be reordered inside a section or moved to another
 * one. A drag starts in OnItemPointerPressed, which keeps the item and its section in
 * _currentDragPayload while DoDragDropAsync runs. The drop handlers read that field rather than
 * the transferred data. While dragging over rows, insert-before/insert-after classes mark where
 * the item will land; _lastIndicatorRow remembers the marked row so it can be cleared.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.VisualTree;
using SellaTra.Presentation.ViewModels.Cockpit;
using SellaTra.Presentation.Models.Cockpit;
using SellaTra.Presentation.Controls;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;


namespace SellaTra.Presentation.Views.Cockpit;

public partial class CockpitCustomPageView : UserControl {

    /// <summary>
    /// Style classes toggled on a sensor row to show whether a drop will insert above or below it.
    /// </summary>
    private const string ClsInsertBefore = "insert-before";
    private const string ClsInsertAfter = "insert-after";
    /// <summary>
    /// The single row currently showing an insert indicator, so that moving to another row or
    /// ending the drag can clear it.
    /// </summary>
    private Control? _lastIndicatorRow;

    public CockpitCustomPageView() {
        InitializeComponent();

        // The cockpit shows the page's view model (DataContext) from ICockpitCustomPageVmProvider,
        // which keeps it per page id and disposes it; the view neither creates nor disposes it.
        CustomSectionEditItemsControl.ContainerPrepared += EditItemsControl_ContainerPrepared;
        CustomSectionItemsControl.ContainerPrepared += ItemsControl_ContainerPrepared;

        // Unsubscribes both ContainerPrepared handlers when the view leaves the visual tree, so
        // the items controls no longer call back into a detached view.
        DetachedFromVisualTree += (_, _) => {
            CustomSectionEditItemsControl.ContainerPrepared -= EditItemsControl_ContainerPrepared;
            CustomSectionItemsControl.ContainerPrepared -= ItemsControl_ContainerPrepared;

        };
    }

    private void OnSectionPointerPressed(object? sender, PointerPressedEventArgs e) {
        // Locate the section that the pressed border represents
        if (sender is not Control control || control.DataContext is not CustomSectionVm section) return;

        // Selection lives on the page view model, so a press outside a page view model context
        // changes nothing.
        if (DataContext is not CockpitCustomPageViewModel vm) return;

        // Highlight only this one
        if (vm.SelectedSection is not null)
            vm.SelectedSection.IsSelected = false;

        // The previous selection is cleared first, so at most one section keeps IsSelected set
        // through this handler.
        section.IsSelected         = true;
        vm.SelectedSection         = section;

        // IMPORTANT: let the event bubble so item commands still work
        e.Handled = false;
    }

    /// <summary>
    /// Edit mode binds only row and column; unlike the display mode handler it leaves Grid.RowSpan
    /// unbound.
    /// </summary>
    private void EditItemsControl_ContainerPrepared(object? sender, ContainerPreparedEventArgs e) {
        var container = e.Container;
        if (container?.DataContext is not CustomSectionVm) return;

        container.VerticalAlignment = VerticalAlignment.Stretch;

        // Containers are generated by the items control, so the grid placement must be bound on
        // each container as it is prepared, not on the template content.
        container.Bind(Grid.RowProperty,    new Avalonia.Data.Binding("GridRow"));
        container.Bind(Grid.ColumnProperty, new Avalonia.Data.Binding("GridColumn"));

    }


    private void ItemsControl_ContainerPrepared(object? sender, ContainerPreparedEventArgs e) {
        if (e.Container is not Control control) return;

        // Only handle sections
        if (control.DataContext is not CustomSectionVm) return;

        control.VerticalAlignment = VerticalAlignment.Stretch;

        // MUST use Grid.RowProperty / Grid.ColumnProperty (attached properties), not plain "Row"/"Column"
        control.Bind(Grid.RowProperty,    new Avalonia.Data.Binding("GridRow"));
        control.Bind(Grid.ColumnProperty, new Avalonia.Data.Binding("GridColumn"));
        // Display mode also binds GridRowSpan so a section can cover several grid rows.
        control.Bind(Grid.RowSpanProperty, new Avalonia.Data.Binding("GridRowSpan"));
    }

    /// <summary>
    /// Tag drags are offered as copy and sensor drags as move. Any other format is refused, and the
    /// event is marked handled either way.
    /// </summary>
    private void OnSectionDragOver(object? s, DragEventArgs e) {
        if (e.DataTransfer.Formats.Contains(CockpitDragFormats.TagId))
            e.DragEffects = DragDropEffects.Copy;
        else if (e.DataTransfer.Formats.Contains(CockpitDragFormats.SensorReorder))
            e.DragEffects = DragDropEffects.Move;
        else
            e.DragEffects = DragDropEffects.None;

        e.Handled = true;
    }


    private void OnSectionDrop(object? sender, DragEventArgs e) {
        if (sender is not Control { DataContext: CustomSectionVm targetSection }) return;

        // Adding a tag from the sidebar tree
        if (int.TryParse(e.DataTransfer.TryGetValue(CockpitDragFormats.TagId), out var id)) {
            if (DataContext is CockpitCustomPageViewModel vm)
                vm.AddTagToSectionCommand.Execute(new AddTagToSectionArgs(targetSection, id));

            e.Handled = true;
            return;
        }

        // Moving an existing item to another section
        if (e.DataTransfer.Formats.Contains(CockpitDragFormats.SensorReorder) && _currentDragPayload is { } payload) {
            // Dropping on a different section moves the item to the end of that section's list.
            if (!ReferenceEquals(payload.Section, targetSection)) {
                payload.Section.Items.Remove(payload.Item);
                targetSection.Items.Add(payload.Item);
            }
            else {
                // Dropping on the item's own section asks MoveItem for index Items.Count, that is,
                // past its last position.
                targetSection.MoveItem(payload.Item, targetSection.Items.Count);
            }
            e.Handled = true;
        }
    }

    // ---------- Drag a sensor row within/between sections ----------
    private record DragPayload(CustomSectionVm Section, SensorItemVm Item);
    /// <summary>
    /// Set only while a drag started by OnItemPointerPressed is in progress. It is null at any
    /// other time, so SensorReorder drops from elsewhere are ignored.
    /// </summary>
    private DragPayload? _currentDragPayload;

    // Drag source: a sensor item
    private async void OnItemPointerPressed(object? sender, PointerPressedEventArgs e) {
        // Only a left-button press starts a drag.
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;
        if (sender is not Control c) return;
        if (c.DataContext is not SensorItemVm item) return;

        var section = FindAncestorSectionVm(c);
        if (section is null) return;

        _currentDragPayload = new DragPayload(section, item);

        var data = new Avalonia.Input.DataTransfer();
        // The transfer carries just the SensorReorder format with a fresh random value; the actual
        // item travels in _currentDragPayload.
        data.Add(DataTransferItem.Create(CockpitDragFormats.SensorReorder, Guid.NewGuid().ToString("N")));

        c.Classes.Add("dragging");
        try {
            // The call completes when the drag ends, whether by drop or cancel, and the finally
            // block then removes the dragging class, clears the payload and clears any leftover
            // indicator.
            await DragDrop.DoDragDropAsync(e, data, DragDropEffects.Move);
        }
        finally {
            c.Classes.Remove("dragging");
            _currentDragPayload = null;
            if (_lastIndicatorRow is { } prev) {
                ClearInsertIndicator(prev);
                _lastIndicatorRow = null;
            }
        }
    }


    private void OnItemDragOver(object? sender, DragEventArgs e) {
        if (sender is Control target && e.DataTransfer.Formats.Contains(CockpitDragFormats.SensorReorder)) {
            // Any row accepts a sensor move, and the insert indicator follows the pointer.
            e.DragEffects = DragDropEffects.Move;   // always allow
            UpdateInsertIndicator(target, e);
        }
        else {
            e.DragEffects = DragDropEffects.None;
        }
        e.Handled = true;
    }

    private void OnItemDrop(object? sender, DragEventArgs e) {
        if (!e.DataTransfer.Formats.Contains(CockpitDragFormats.SensorReorder)) return;
        if (sender is not Control control) return;

        // Clears both this row and the last marked row, which may differ if drag-over events were
        // missed.
        ClearInsertIndicator(control);
        if (_lastIndicatorRow is { } prev) { ClearInsertIndicator(prev); _lastIndicatorRow = null; }

        if (control.DataContext is not SensorItemVm targetItem) return;
        var targetSection = FindAncestorSectionVm(control);
        if (targetSection is null) return;
        if (_currentDragPayload is not { } payload) return;

        var pos   = e.GetPosition(control);
        int index = targetSection.Items.IndexOf(targetItem);
        // The lower half of a row means "insert after". For a row 40 high with the pointer at Y
        // 25, 25 ≥ 20, so target index 3 becomes 4.
        if (pos.Y >= control.Bounds.Height / 2) index++;

        if (!ReferenceEquals(payload.Section, targetSection)) {
            payload.Section.Items.Remove(payload.Item);
            // Clamps the index so Insert never goes past the end of the target list.
            if (index > targetSection.Items.Count) index = targetSection.Items.Count;
            targetSection.Items.Insert(index, payload.Item);
        }
        else {
            // Within one section, the reorder is delegated to MoveItem with the computed index.
            payload.Section.MoveItem(payload.Item, index);
        }

        e.Handled = true;
    }

    private void OnItemDragLeave(object? sender, DragEventArgs e) {
        if (sender is not Control control) return;
        ClearInsertIndicator(control);
        // Forgets the row only if it is the one still tracked, so a leave that arrives after
        // entering another row does not lose that row.
        if (ReferenceEquals(_lastIndicatorRow, control))
            _lastIndicatorRow = null;
    }

    /// <summary>
    /// Same format rules as OnSectionDragOver. This handler lets a sensor be dropped on a section
    /// that has no rows to hover.
    /// </summary>
    private void OnSectionPanelDragOver(object? s, DragEventArgs e) {
        if (e.DataTransfer.Formats.Contains(CockpitDragFormats.SensorReorder))
            e.DragEffects = DragDropEffects.Move;   // ok on empty sections
        else if (e.DataTransfer.Formats.Contains(CockpitDragFormats.TagId))
            e.DragEffects = DragDropEffects.Copy;
        else
            e.DragEffects = DragDropEffects.None;

        // Defensive: ensure no stale indicator lingers after we finish
        if (_lastIndicatorRow is { } prev) {
            // Over the panel rather than a row, no row should stay marked.
            ClearInsertIndicator(prev);
            _lastIndicatorRow = null;
        }

        e.Handled = true;
    }

    private void OnSectionPanelDrop(object? sender, DragEventArgs e) {
        // Uses the sender's own section if it is bound to one, otherwise walks up the parents to
        // find it.
        var section = (sender as Control)?.DataContext as CustomSectionVm
                      ?? FindAncestorSectionVm(sender as Control);
        if (section is null) return;

        // Sensor moves are checked before tags, so a transfer carrying both formats is treated as
        // a move.
        if (e.DataTransfer.Formats.Contains(CockpitDragFormats.SensorReorder) &&
            _currentDragPayload is { } payload) {

            if (!ReferenceEquals(payload.Section, section)) {
                payload.Section.Items.Remove(payload.Item);
                section.Items.Add(payload.Item);
            }
            else {
                section.MoveItem(payload.Item, section.Items.Count);
            }

            e.Handled = true;

            // ALSO clear any leftover indicator defensively
            if (_lastIndicatorRow is { } prev) {
                ClearInsertIndicator(prev);
                _lastIndicatorRow = null;
            }

            return;
        }

        if (int.TryParse(e.DataTransfer.TryGetValue(CockpitDragFormats.TagId), out var id) &&
            DataContext is CockpitCustomPageViewModel vm) {
            vm.AddTagToSectionCommand.Execute(new AddTagToSectionArgs(section, id));
            e.Handled = true;
        }
    }

    // Walk up to find the CustomSectionVm that owns this item
    private static CustomSectionVm? FindAncestorSectionVm(Control? c) {
        // Returns the nearest control, starting with c itself, whose DataContext is a section.
        // Returns null if the logical parent chain has none.
        while (c is not null) {
            if (c.DataContext is CustomSectionVm s) return s;
            c = c.Parent as Control;
        }
        return null;
    }
    /// <summary>
    /// Removing both classes first ensures exactly one of them is left on the row.
    /// </summary>
    private static void ApplyInsertIndicator(Control target, bool before) {
        target.Classes.Remove(ClsInsertBefore);
        target.Classes.Remove(ClsInsertAfter);
        target.Classes.Add(before ? ClsInsertBefore : ClsInsertAfter);
    }

    private static void ClearInsertIndicator(Control target) {
        target.Classes.Remove(ClsInsertBefore);
        target.Classes.Remove(ClsInsertAfter);
    }

    private void UpdateInsertIndicator(Control target, DragEventArgs e) {
        // Moving onto a new row clears the previous row's indicator, so only one row is marked at
        // a time.
        if (_lastIndicatorRow is { } prev && !ReferenceEquals(prev, target))
            ClearInsertIndicator(prev);

        var pos = e.GetPosition(target);
        // The upper half of the row means "insert before", matching the index rule in OnItemDrop.
        var before = pos.Y < target.Bounds.Height / 2;

        ApplyInsertIndicator(target, before);
        _lastIndicatorRow = target;
    }

}
