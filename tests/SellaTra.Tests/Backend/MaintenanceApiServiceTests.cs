/*
 * Runs MaintenanceApiService against the in-process backend. A status change on one of today's
 * tasks is stored and read back, and a photo uploaded for a status change shows up in that task's
 * change history. The two tests work on different machines, TBM-01 and TBM-02.
 */
using Avalonia.Headless.XUnit;
using SellaTra.Application.Services.NewBE;
using SellaTra.Data.DTOs;

namespace SellaTra.Tests.Backend;

public class MaintenanceApiServiceTests : IClassFixture<BackendFixture>
{
    private readonly MaintenanceApiService _service;

    public MaintenanceApiServiceTests(BackendFixture backend) => _service = new MaintenanceApiService(backend.HttpClientFactory);

    [AvaloniaFact]
    public async Task StatusChangeOfATodayTaskPersists()
    {
        var today = await _service.GetTodayTasksAsync("TBM-01");
        // Picks a task whose definition needs no measured value, since the request below sends
        // none.
        var task = today.First(t => !t.TaskDefinition.RequiresMeasuredValue);

        var changed = await _service.ChangeTaskStatusAsync("TBM-01", task.Id, new() { PerformedByPersonId = 1, Status = MaintenanceTaskStatus.Ok });

        // The today list was read before the change, so every task in it still shows Open; the
        // fresh read below shows that the change persisted.
        Assert.All(today, t => Assert.Equal(MaintenanceTaskStatus.Open, t.Status));
        Assert.Equal(MaintenanceTaskStatus.Ok, changed.Status);
        Assert.Equal(MaintenanceTaskStatus.Ok, (await _service.GetTodayTasksAsync("TBM-01")).Single(t => t.Id == task.Id).Status);
    }

    [AvaloniaFact]
    public async Task PhotoOfAStatusChangeIsUploadedAndListed()
    {
        var task = (await _service.GetTodayTasksAsync("TBM-02")).First();
        var changed = await _service.ChangeTaskStatusAsync("TBM-02", task.Id,
            new() { PerformedByPersonId = 2, Status = MaintenanceTaskStatus.Faulty, Note = "cracked", MeasuredValue = 1.2m });

        // The upload is tied to the status change just made through its LastStatusChangeId.
        var attachment = await _service.UploadAttachmentAsync("TBM-02", task.Id, changed.LastStatusChangeId!.Value, 2, "crack.jpg", "image/jpeg", [1, 2, 3]);

        Assert.Equal(MaintenanceAttachmentState.Active, attachment.State);
        var history = Assert.Single(await _service.GetStatusChangeHistoryAsync("TBM-02", task.Id));
        Assert.Equal("crack.jpg", Assert.Single(history.Attachments).FileName);
    }
}
