/*
 * Checks the rules of single task view models without a service provider: when a preview item or a
 * Today task is overdue and which status text it shows, and which fields Validate needs for a
 * status. Today tasks are built straight from DTOs by the TodayTask helper.
 */
using Avalonia.Headless.XUnit;
using SellaTra.Data.DTOs;
using SellaTra.Presentation.Models.Maintenance;
using SellaTra.Presentation.ViewModels.Maintenance;
using UiTaskStatus = SellaTra.Presentation.Models.Maintenance.MaintenanceTaskStatus;

namespace SellaTra.Tests.Maintenance;

/// <summary>
/// Due/overdue of preview and Today tasks, and what a status change needs.
/// </summary>
public class MaintenanceRuleTests
{
    /// <summary>
    /// Local date, read once for the class; the due dates of the Today tasks below are set relative
    /// to it.
    /// </summary>
    private static readonly DateOnly Today = DateOnly.FromDateTime(DateTime.Now);

    /// <summary>
    /// A minimal DTO with Id 1, a due date and a definition that only sets RequiresMeasuredValue;
    /// Status keeps its default, which the overdue test treats as not checked.
    /// </summary>
    private static MaintenanceTodayTaskViewModel TodayTask(DateOnly due, bool requiresMeasuredValue = false) =>
        new(new ActiveMaintenanceTaskDto
        {
            Id = 1,
            DueDate = due,
            TaskDefinition = new MaintenanceTaskDefinitionDto { RequiresMeasuredValue = requiresMeasuredValue }
        });

    [AvaloniaFact]
    public void PreviewTaskIsOverdueOnlyWithoutAnActiveInstance()
    {
        // Three days late reads "3 days overdue"; a task due tomorrow is neither overdue nor due
        // today.
        var late = new MaintenanceWeeklyPreviewItemViewModel { NextDueDate = DateOnly.FromDateTime(DateTime.UtcNow).AddDays(-3) };
        var dueTomorrow = new MaintenanceWeeklyPreviewItemViewModel { NextDueDate = DateOnly.FromDateTime(DateTime.UtcNow).AddDays(1) };

        Assert.True(late.IsOverdue);
        Assert.Equal("3 days overdue", late.StatusText);
        Assert.Equal("Due in one day", dueTomorrow.StatusText);
        Assert.False(dueTomorrow.IsOverdue || dueTomorrow.IsDueToday);

        // An active instance in Today outweighs the date: the item stops being overdue, can't be
        // pulled forward and reads "Active in Today".
        late.HasActiveInstance = true;

        Assert.False(late.IsOverdue);
        Assert.False(late.CanPullForward);
        Assert.Equal("Active in Today", late.StatusText);
    }

    [AvaloniaFact]
    public void TodayTaskIsOverdueWhileNotCheckedPastItsDueDate()
    {
        var task = TodayTask(Today.AddDays(-1));
        Assert.True(task.IsOverdue);
        Assert.False(TodayTask(Today).IsOverdue);

        // Apply with backend status Ok updates DraftStatus and clears IsOverdue, although the due
        // date is still past.
        task.Apply(new ActiveMaintenanceTaskDto { Id = 1, DueDate = Today.AddDays(-1), Status = Data.DTOs.MaintenanceTaskStatus.Ok });

        Assert.False(task.IsOverdue);
        Assert.Equal(UiTaskStatus.Ok, task.DraftStatus);
    }

    [AvaloniaFact]
    public void ActionAndOkNeedsANoteAndACheckedMeasuringTaskAValue()
    {
        // Validate returns null when the draft is valid and otherwise one MaintenanceTextIds
        // value, checking the note before the measurement.
        var task = TodayTask(Today, requiresMeasuredValue: true);
        Assert.Null(task.Validate());

        task.DraftStatus = UiTaskStatus.ActionAndOk;
        Assert.Equal(MaintenanceTextIds.ActionExecutedNoteRequired, task.Validate());

        task.DraftNote = "seal replaced";
        Assert.Equal(MaintenanceTextIds.MissingMeasurement, task.Validate());

        task.DraftMeasuredValue = 0.4m;
        Assert.Null(task.Validate());
    }
}
