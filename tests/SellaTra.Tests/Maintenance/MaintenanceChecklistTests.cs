/*
 * Drives MaintenanceChecklistViewModel end to end. Each test builds a provider with
 * MaintenanceSetup.Build for one machine and language, loads the page and picks the responsible
 * person. It then works the Today list and the weekly and monthly previews through their commands
 * and properties. Results are checked on the view models and in _backend.State, the data held by
 * BackendFixture. Dialog answers come from the _answers dictionary keyed by IDialogService member
 * name. Texts come from LanguageFake, so expected strings such as "#577" are the app-text ids it
 * returns, not translated words.
 */
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.DependencyInjection;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Localization;
using SellaTra.Presentation.Models.Maintenance;
using SellaTra.Presentation.ViewModels.Dialogs;
using SellaTra.Presentation.ViewModels.Maintenance;
using UiTaskStatus = SellaTra.Presentation.Models.Maintenance.MaintenanceTaskStatus;

namespace SellaTra.Tests.Maintenance;

/// <summary>
/// The jobs of Maintenance > Checklist through MaintenanceChecklistViewModel against the backend stand-in.
/// TBM-01 takes the single-task changes, TBM-02 the history and the part/assembly changes.
/// </summary>
public class MaintenanceChecklistTests : IClassFixture<BackendFixture>
{
    /// <summary>
    /// One BackendFixture is shared by every test of this class (an xUnit class fixture), so
    /// statuses saved by one test stay in _backend.State for the tests that run after it.
    /// </summary>
    private readonly BackendFixture _backend;
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test starts with confirmations
    /// accepted and the unsaved-changes question answered with Cancel; a test replaces an entry
    /// before the step that asks.
    /// </summary>
    private readonly Dictionary<string, object?> _answers = new()
    {
        ["ConfirmAsync"] = Task.FromResult(true),
        ["AskUnsavedChangesAsync"] = Task.FromResult(UnsavedChangesDialogResult.Cancel)
    };

    /// <summary>
    /// Set by OpenAsync; SessionAssigneeId and the language-service lookup need OpenAsync to have
    /// run first.
    /// </summary>
    private IServiceProvider _app = null!;

    public MaintenanceChecklistTests(BackendFixture backend) => _backend = backend;

    /// <summary>
    /// Defaults are machine TBM-01, person 1 and English; a null personId leaves the page without a
    /// responsible person.
    /// </summary>
    private Task<MaintenanceChecklistViewModel> OpenAsync(string machine = "TBM-01", int? personId = 1,
        SupportedLanguage language = SupportedLanguage.En)
    {
        _app = MaintenanceSetup.Build(_backend, machine, Fake<IDialogService>.With(_answers), language);
        return _app.OpenAsync(personId);
    }

    /// <summary>
    /// The page in OpenAsync and this lookup both resolve from the root provider, so the scoped
    /// MaintenanceSessionState here is the same instance the page writes to.
    /// </summary>
    private int? SessionAssigneeId => _app.GetRequiredService<MaintenanceSessionState>().SelectedAssigneeId;

    [AvaloniaFact]
    public async Task ChecklistOpensWithPersonsTodayAndBothPreviewsWithCounts()
    {
        var page = await OpenAsync();

        Assert.Equal("", page.ErrorMessage);
        Assert.Equal(_backend.State.MaintenancePersons.Select(p => p.DisplayName), page.Assignees.Select(a => a.DisplayName));
        Assert.Contains(page.Today.AllTasks, t => t.Definition.Id == 1);
        // Schedules with FrequencyType 1 and 2 are counted against the weekly and monthly
        // previews, so the expected totals follow whatever the shared state holds.
        Assert.Equal(_backend.State.MaintenanceSchedules.Count(s => s.FrequencyType == 1), page.WeeklyPreview.TotalCount);
        Assert.Equal(_backend.State.MaintenanceSchedules.Count(s => s.FrequencyType == 2), page.MonthlyPreview.TotalCount);
        // The weekly ActiveCount is expected to equal the weekly tasks in Today that are still
        // NotChecked.
        Assert.Equal(page.Today.AllTasks.Count(t => t.FrequencyType == Data.DTOs.MaintenanceFrequencyType.Weekly && t.Status == UiTaskStatus.NotChecked),
            page.WeeklyPreview.ActiveCount);
    }

    [AvaloniaFact]
    public async Task TextsComeFromTheMaintenanceTranslationsInTheCurrentLanguage()
    {
        var page = await OpenAsync(language: SupportedLanguage.De);
        Assert.Equal("Schneidrad", page.Today.Assemblies[0].Name);
        Assert.Equal("Diskenschrauben auf festen Sitz prüfen", page.Task(2).Name);

        // The setter of LanguageFake raises LanguageChanged, so the names below must update on the
        // already loaded page without a new load.
        _app.GetRequiredService<ILanguageService>().CurrentLanguage = SupportedLanguage.It;

        Assert.Equal("Testa di scavo", page.Today.Assemblies[0].Name);
        Assert.Equal("Check cutter bolts for tightness", page.Task(2).Name);
        Assert.Equal("Azionamento principale", page.MonthlyPreview.Assemblies[0].Name);
    }

    [AvaloniaFact]
    public async Task PickingTheResponsiblePersonEnablesChanges()
    {
        // With no person picked, none of the three lists may accept changes.
        var page = await OpenAsync(personId: null);
        Assert.False(page.Today.CanInteract || page.WeeklyPreview.CanInteract || page.MonthlyPreview.CanInteract);

        // Picking a person unlocks all three lists and is also written to the session state.
        page.SelectedAssignee = page.Assignees[1];

        Assert.True(page.Today.CanInteract && page.WeeklyPreview.CanInteract && page.MonthlyPreview.CanInteract);
        Assert.Equal(page.Assignees[1].Id, SessionAssigneeId);
    }

    [AvaloniaFact]
    public async Task TodayFiltersSearchesAndCollapses()
    {
        var today = (await OpenAsync()).Today;

        // In English only task 2 matches "bolts"; an assembly whose tasks all miss the search is
        // hidden as well.
        today.SearchText = "bolts";
        Assert.Equal([2], today.AllTasks.Where(t => t.IsVisible).Select(t => t.Definition.Id));
        Assert.Equal([true, false], today.Assemblies.Select(a => a.IsVisible).Take(2));

        today.SearchText = "";
        // The filter is chosen by executing the command with the option object whose Value is
        // Faulty, as the view would.
        today.SelectFilterCommand.Execute(today.FilterOptions.Single(o => o.Value == MaintenanceTaskFilter.Faulty));
        Assert.All(today.AllTasks, t => Assert.Equal(t.Status == UiTaskStatus.Faulty, t.IsVisible));

        // CollapseAll also closes the parts; after ExpandAll only the assemblies are checked.
        today.CollapseAllCommand.Execute(null);
        Assert.All(today.Assemblies, a => Assert.False(a.IsExpanded || a.Parts.Any(p => p.IsExpanded)));
        today.ExpandAllCommand.Execute(null);
        Assert.All(today.Assemblies, a => Assert.True(a.IsExpanded));
    }

    [AvaloniaFact]
    public async Task SavingATaskSendsStatusNoteMeasuredValueAndPhoto()
    {
        var page = await OpenAsync();
        var task = page.Task(1);
        // Task 1 is given a status, note, measured value and photo, so one save must carry all
        // four to the backend.
        task.SelectedStatusOption = task.StatusOptions.Single(o => o.Value == UiTaskStatus.ActionAndOk);
        task.DraftNote = "two cutters replaced";
        task.DraftMeasuredValue = 11.5m;
        task.AddPhoto(new PendingMaintenancePhoto("cutter.jpg", "image/jpeg", [1, 2, 3, 4]));

        await page.Today.SaveChangesCommand.ExecuteAsync(null);

        Assert.Equal("", page.Today.ErrorMessage);
        Assert.Equal(UiTaskStatus.ActionAndOk, task.Status);
        Assert.False(task.IsDirty);
        var change = _backend.State.MaintenanceTasks.Single(t => t.Id == task.Id).StatusChanges.Last();
        // The stored change has backend status 2 for ActionAndOk and PerformedByPersonId 1, the
        // person picked by OpenAsync's default.
        Assert.Equal((2, "two cutters replaced", 11.5m, 1), (change.Status, change.Note, change.MeasuredValue, change.PerformedByPersonId));
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, Assert.Single(change.Attachments).Content);
    }

    [AvaloniaFact]
    public async Task AssemblyAndPartButtonsToggleOnlyTheDailyTasksWithoutAMeasuredValue()
    {
        // TBM-02 with person 2: task 1 needs a measured value, task 2 is saved as Faulty first,
        // and task 3 is a plain daily task.
        var page = await OpenAsync("TBM-02", personId: 2);
        var (measuring, faulty, daily) = (page.Task(1), page.Task(2), page.Task(3));
        faulty.DraftStatus = UiTaskStatus.Faulty;
        await page.Today.SaveAsync();
        await page.Today.ActivateManualTasksCommand.ExecuteAsync(null);
        // The statuses of assembly 2 are taken after the manual tasks are activated, so the final
        // check compares against a snapshot that includes them.
        var others = page.Today.Assemblies.Single(a => a.Id == 2).Tasks.ToDictionary(t => t.Id, t => t.Status);

        // The first press on assembly 1 sets only the daily task to Ok; the measuring task stays
        // NotChecked and the faulty one stays Faulty, and the backend shows 0, 3 and 1 for them.
        await page.Today.ChangeAssemblyCommand.ExecuteAsync(page.Today.Assemblies.Single(a => a.Id == 1));
        Assert.Equal([UiTaskStatus.NotChecked, UiTaskStatus.Faulty, UiTaskStatus.Ok], new[] { measuring, faulty, daily }.Select(t => t.Status));
        Assert.Equal([0, 3, 1], new[] { measuring, faulty, daily }.Select(t => _backend.State.MaintenanceTasks.Single(s => s.Id == t.Id).Status));

        // A second press toggles the daily task back to NotChecked and still leaves the faulty
        // task alone.
        await page.Today.ChangeAssemblyCommand.ExecuteAsync(page.Today.Assemblies.Single(a => a.Id == 1));
        Assert.Equal(UiTaskStatus.NotChecked, daily.Status);
        Assert.Equal(UiTaskStatus.Faulty, faulty.Status);

        // After the assembly 2 button and the button of its last part, no error appears and every
        // task of assembly 2 keeps its snapshot status.
        await page.Today.ChangeAssemblyCommand.ExecuteAsync(page.Today.Assemblies.Single(a => a.Id == 2));
        await page.Today.ChangePartCommand.ExecuteAsync(page.Today.Assemblies.Single(a => a.Id == 2).Parts[^1]);
        Assert.Equal("", page.Today.ErrorMessage);
        Assert.All(page.Today.Assemblies.Single(a => a.Id == 2).Tasks, t => Assert.Equal(others[t.Id], t.Status));
    }

    [AvaloniaFact]
    public async Task HistoryShowsTheChangesWithLastStatusAndLastNote()
    {
        // Task 4 of TBM-02 is saved twice by person 3, once as Faulty with a note and value and
        // once as Ok with a new value, giving two history entries.
        var page = await OpenAsync("TBM-02", personId: 3);
        var task = page.Task(4);
        task.DraftStatus = UiTaskStatus.Faulty;
        task.DraftNote = "oil level low";
        task.DraftMeasuredValue = 3;
        await page.Today.SaveAsync();
        task.DraftStatus = UiTaskStatus.Ok;
        task.DraftMeasuredValue = 4;
        await page.Today.SaveAsync();

        await page.Today.ShowHistoryCommand.ExecuteAsync(task);

        Assert.Same(task, page.Today.HistoryTask);
        // The first entry and LastStatusValue carry the same text id, and LastNoteValue is the
        // note of the first save.
        Assert.Equal(["#129", "#567"], page.Today.HistoryEntries.Select(e => e.Status));
        Assert.Equal("J. Berg", page.Today.HistoryEntries[0].PerformedBy);
        Assert.Equal("#129", page.Today.LastStatusValue);
        Assert.Equal("oil level low", page.Today.LastNoteValue);
    }

    [AvaloniaFact]
    public async Task ManualTasksAreActivatedIntoToday()
    {
        var page = await OpenAsync();

        // Manual tasks are not in Today after loading; exactly one manual task appears after this
        // command on TBM-01.
        await page.Today.ActivateManualTasksCommand.ExecuteAsync(null);

        var manual = page.Today.AllTasks.Single(t => t.FrequencyType == Data.DTOs.MaintenanceFrequencyType.Manual);
        // FrequencyText is an app-text id, while the name comes from the English maintenance
        // translations.
        Assert.Equal("#563", manual.FrequencyText);
        Assert.Equal("Replace seal grease filter", manual.Name);
    }

    [AvaloniaFact]
    public async Task ConfirmedPullForwardAndSavingTheTaskInTodayReloadThePreview()
    {
        var page = await OpenAsync();
        // Of the two weekly schedules (Monday, Thursday) one at least is not on today's list.
        var item = page.WeeklyPreview.AllTasks.First(t => t.CanPullForward);
        // The pull forward goes through because ConfirmAsync answers true from _answers.
        await page.WeeklyPreview.PullForwardCommand.ExecuteAsync(item);

        Assert.Contains(page.Today.AllTasks, t => t.Definition.Id == item.TaskDefinitionId);
        var reloaded = page.WeeklyPreview.AllTasks.Concat(page.MonthlyPreview.AllTasks).Single(t => t.ScheduleId == item.ScheduleId);
        // A different object for the same schedule shows the previews were reloaded, not edited in
        // place.
        Assert.NotSame(item, reloaded);
        Assert.True(reloaded.HasActiveInstance);

        // Saved as done in Today, it shows in the preview as completed and no longer active.
        page.Today.AllTasks.Single(t => t.IsPulledForward).DraftStatus = UiTaskStatus.Ok;
        // The task saved here is the pulled-forward one, found by IsPulledForward.
        await page.Today.SaveAsync();
        var done = page.WeeklyPreview.AllTasks.Single(t => t.ScheduleId == item.ScheduleId);
        Assert.False(done.HasActiveInstance);
        Assert.NotNull(done.LastCompletedAt);

        // The due date the done task covered is past: the preview and a second pull forward take the next one.
        Assert.Equal(item.NextDueDate.AddDays(7), done.NextDueDate);
        // Pulling forward the updated item adds a second Today task for the next due date, so with
        // a first due date D the Today dates become D and D plus 7 days.
        await page.WeeklyPreview.PullForwardCommand.ExecuteAsync(done);
        // The due dates are sorted before comparing, so the check does not depend on the order of
        // Today's list.
        Assert.Equal([item.NextDueDate, done.NextDueDate], page.Today.AllTasks.Where(t => t.IsPulledForward).Select(t => t.DueDate).Order());
    }

    [AvaloniaFact]
    public async Task LeavingWithUnsavedInputAsksAndFollowsTheAnswer()
    {
        var page = await OpenAsync();
        var task = page.Task(3);
        // A page without input leaves without asking.
        Assert.True(await page.CanNavigateAwayAsync());
        task.DraftNote = "check again";

        // With a dirty note, the Cancel answer keeps the page and the input.
        Assert.False(await page.CanNavigateAwayAsync());
        Assert.True(task.IsDirty);

        // The Discard answer lets the page leave and drops the draft, clearing IsDirty.
        _answers["AskUnsavedChangesAsync"] = Task.FromResult(UnsavedChangesDialogResult.Discard);
        Assert.True(await page.CanNavigateAwayAsync());
        Assert.False(task.IsDirty);
    }

    [AvaloniaFact]
    public async Task SaveAnswerWithInvalidInputStaysOnThePage()
    {
        var page = await OpenAsync();
        var task = page.Task(3);
        // ActionAndOk without a note fails validation, so the Save answer cannot save.
        task.DraftStatus = UiTaskStatus.ActionAndOk;
        _answers["AskUnsavedChangesAsync"] = Task.FromResult(UnsavedChangesDialogResult.Save);

        // The failed save keeps the page, shows the task's validation text and the page error, and
        // leaves the backend status at 0.
        Assert.False(await page.CanNavigateAwayAsync());
        Assert.Equal("#517", task.ValidationText);
        Assert.Equal("#577", page.Today.ErrorMessage);
        Assert.Equal(0, _backend.State.MaintenanceTasks.Single(t => t.Id == task.Id).Status);
    }

    [AvaloniaFact]
    public async Task LogoutDropsTheInputWithoutAskingAndClearsTheSession()
    {
        var page = await OpenAsync();
        var task = page.Task(3);
        task.DraftNote = "not saved";

        // PersistedStateReset leaves without asking, even though _answers still holds Cancel, and
        // discards the draft.
        Assert.True(await page.CanNavigateAwayAsync(NavigationLeaveBehavior.PersistedStateReset));

        Assert.False(task.IsDirty);
        // The person is cleared on the page and in the session, so Today is locked again.
        Assert.Null(page.SelectedAssignee);
        Assert.Null(SessionAssigneeId);
        Assert.False(page.Today.CanInteract);
    }
}
