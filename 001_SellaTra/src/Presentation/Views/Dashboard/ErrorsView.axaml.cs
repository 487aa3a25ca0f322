/*
 * Turns row selections in three summary grids into detail commands on an ErrorsViewModel, and
 * toggles filter items when they are clicked. Each grid's SelectionChanged event starts an async
 * handler. The handler takes the first newly selected item, checks its type and the view's
 * DataContext, and then awaits the matching command. All three handlers share one counter, so only
 * one of them can run its command at a time.
 */
using Avalonia.Input;
using SellaTra.Presentation.ViewModels.Shared;
using SellaTra.Presentation.Models;

namespace SellaTra.Presentation.Views.Dashboard;

using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Threading.Tasks;

public partial class ErrorsView : UserControl{
    /// <summary>
    /// Shared by all three handlers. While any detail command is being awaited, selection changes
    /// in every grid are dropped, not queued. The counter is raised before the first await and
    /// lowered in finally, so it returns to zero even if the command throws.
    /// </summary>
    private int _handlingSelectionCount; // guard against re-entrancy

    public ErrorsView()
    {
        InitializeComponent();
    }

    private void ErrorSummaryGrid_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // The task is discarded, so the event returns at once. The guard inside the handler, not
        // this caller, keeps runs from overlapping.
        _ = HandleErrorSelectionAsync(e);
    }

    private void WarningSummaryGrid_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        _ = HandleWarningSelectionAsync(e);
    }

    private void AlarmSummaryGrid_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        _ = HandleAlarmSelectionAsync(e);
    }

    private async Task HandleWarningSelectionAsync(SelectionChangedEventArgs e)
    {
        if (_handlingSelectionCount > 0) return;
        _handlingSelectionCount++;
        try
        {
            // Only the first added item is used. A pure deselection leaves AddedItems empty and
            // does nothing.
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is WarningAlarm item)
            {
                if (DataContext is ErrorsViewModel vm)
                {
                    if (vm.ViewWarningDetailsCommand.CanExecute(item))
                    {
                        await vm.ViewWarningDetailsCommand.ExecuteAsync(item);
                    }
                }
            }
        }
        finally
        {
            _handlingSelectionCount--;
        }
    }

    private async Task HandleAlarmSelectionAsync(SelectionChangedEventArgs e)
    {
        if (_handlingSelectionCount > 0) return;
        _handlingSelectionCount++;
        try
        {
            // Alarm rows are matched as WarningAlarm too, so only the command differs from the
            // warning handler.
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is WarningAlarm item)
            {
                if (DataContext is ErrorsViewModel vm)
                {
                    if (vm.ViewAlarmDetailsCommand.CanExecute(item))
                    {
                        await vm.ViewAlarmDetailsCommand.ExecuteAsync(item);
                    }
                }
            }
        }
        finally
        {
            _handlingSelectionCount--;
        }
    }

    private async Task HandleErrorSelectionAsync(SelectionChangedEventArgs e)
    {
        // Guard: avoid re-entrant handling
        if (_handlingSelectionCount > 0) return;
        _handlingSelectionCount++;
        try
        {
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is ErrorSummary item)
            {
                if (DataContext is ErrorsViewModel vm)
                {
                    // A command whose CanExecute is false is skipped rather than run.
                    if (vm.ViewErrorDetailsCommand.CanExecute(item))
                    {
                        await vm.ViewErrorDetailsCommand.ExecuteAsync(item);
                    }
                }
            }
        }
        finally
        {
            _handlingSelectionCount--;
        }
    }

    private void Filter_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not Control ctrl) return;

        // Toggle depending on the bound model
        switch (ctrl.DataContext)
        {
            case SelectableAlarmConfig alarmCfg:
                alarmCfg.IsSelected = !alarmCfg.IsSelected;
                break;
            case SelectableTag tagCfg:
                tagCfg.IsSelected = !tagCfg.IsSelected;
                break;
        }

        // Set whenever the sender is a Control, even if its DataContext matches neither case, so
        // later handlers on the route ignore the press by default.
        e.Handled = true;
    }
}
