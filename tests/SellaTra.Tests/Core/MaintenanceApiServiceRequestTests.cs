/*
 * Checks the HTTP requests MaintenanceApiService builds and how it turns error responses into
 * exceptions, using RecordingHttp, which returns a fixed status and body and keeps every request
 * it receives.
 */
using Avalonia.Headless.XUnit;
using System.Net;
using SellaTra.Application.Services.NewBE;
using SellaTra.Data.DTOs;

namespace SellaTra.Tests.Core;

public class MaintenanceApiServiceRequestTests
{
    [AvaloniaFact]
    public async Task PreviewPathCarriesTheFrequencyNumberAndEscapesTheMachineCode()
    {
        var http = new RecordingHttp(HttpStatusCode.OK, "[]");

        await new MaintenanceApiService(http).GetPreviewTasksAsync("A/1", MaintenanceFrequencyType.Monthly);

        // The machine code A/1 is escaped to A%2F1 in the path, and the frequency is sent as its
        // numeric enum value.
        Assert.Equal($"/api/machines/A%2F1/maintenance/tasks/preview/{(int)MaintenanceFrequencyType.Monthly}", http.Requests.Single().RequestUri!.AbsolutePath);
    }

    [AvaloniaFact]
    public async Task PreviewOtherThanWeeklyOrMonthlyIsRefusedWithoutRequest()
    {
        var http = new RecordingHttp(HttpStatusCode.OK, "[]");
        // Any frequency other than Weekly or Monthly must throw before anything is sent, so no
        // request is recorded.
        var other = Enum.GetValues<MaintenanceFrequencyType>().First(f => f is not (MaintenanceFrequencyType.Weekly or MaintenanceFrequencyType.Monthly));

        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => new MaintenanceApiService(http).GetPreviewTasksAsync("M1", other));
        Assert.Empty(http.Requests);
    }

    [AvaloniaFact]
    public async Task ProblemDetailBecomesTheExceptionMessage()
    {
        var http = new RecordingHttp(HttpStatusCode.Conflict, """{ "title": "Conflict", "detail": "Task already done" }""");

        // The problem body's detail field becomes the exception message, and the Conflict status
        // stays on the exception.
        var ex = await Assert.ThrowsAsync<HttpRequestException>(() => new MaintenanceApiService(http).GetTodayTasksAsync("M1"));

        Assert.Equal("Task already done", ex.Message);
        Assert.Equal(HttpStatusCode.Conflict, ex.StatusCode);
    }
}
