// Stand-in for the client's HTTP backend: the maintenance paths (MaintenanceApiService) under
// /api/machines/{machineCode}/maintenance/: translations, persons, today's checklist (made from the schedules
// due today), weekly/monthly previews, pull-forward, manual activation, status changes of a task, a part or an
// assembly, observations, status history, and photo attachments (create, PUT the bytes to the returned upload
// URL on this server, complete). Errors are RFC 7807 problem details.
using StubBackend.State;

namespace StubBackend.Endpoints;

public static class MaintenanceEndpoints
{
    public sealed record PersonBody(int PerformedByPersonId);

    public sealed record StatusBody(int PerformedByPersonId, int Status, string? Note, decimal? MeasuredValue);

    public sealed record CreateAttachmentBody(int PerformedByPersonId, string? FileName, string? ContentType, long ContentLength);

    private const int Open = 0, ActionAndOk = 2, Faulty = 3;
    private const int Daily = 0, Weekly = 1, Monthly = 2, Manual = 7;
    private const int AssemblyScope = 0, PartScope = 1;
    private const int PendingUpload = 0, Active = 1;

    public static IEndpointRouteBuilder MapMaintenanceEndpoints(this IEndpointRouteBuilder app)
    {
        var m = app.MapGroup("/api/machines/{machineCode}/maintenance");

        m.MapGet("translations", (string machineCode, BackendState state) =>
            WithMachine(state, machineCode, _ => Results.Ok(state.MaintenanceTranslations)));

        m.MapGet("persons", (string machineCode, BackendState state) =>
            WithMachine(state, machineCode, _ => Results.Ok(state.MaintenancePersons)));

        m.MapGet("tasks/today", (string machineCode, BackendState state) =>
            WithMachine(state, machineCode, machine => Results.Ok(TodayTasks(state, machine).Select(t => TaskJson(state, t)).ToList())));

        m.MapGet("tasks/preview/{frequencyType:int}", (string machineCode, int frequencyType, BackendState state) =>
            WithMachine(state, machineCode, machine => frequencyType is not (Weekly or Monthly)
                ? Problem(400, "Preview is only available for weekly and monthly schedules.")
                : Results.Ok(Preview(state, machine, frequencyType))));

        m.MapPost("schedules/{scheduleId:int}/pull-forward", (string machineCode, int scheduleId, PersonBody body, BackendState state) =>
            WithMachine(state, machineCode, machine =>
            {
                if (state.MaintenanceSchedules.FirstOrDefault(s => s.Id == scheduleId) is not { } schedule) return Problem(404, $"Schedule {scheduleId} not found.");
                if (!PersonExists(state, body.PerformedByPersonId)) return Problem(400, "Unknown person.");
                var today = Today(state);
                var listed = TodayTasks(state, machine).Where(t => t.ScheduleId == scheduleId).ToList();
                if (listed.Any(t => t.Status == Open)) return Problem(409, "The task is already on today's list.");
                var due = NextDue(schedule, today, DoneDates(state, machine, scheduleId)) ?? today;
                var task = AddTask(state, machine, schedule, due, today);
                task.IsPulledForward = due > today;
                return Results.Ok(TaskJson(state, task));
            }));

        m.MapPost("tasks/manual/activate", (string machineCode, BackendState state) =>
            WithMachine(state, machineCode, machine =>
            {
                var today = Today(state);
                var open = TodayTasks(state, machine).Where(t => t.Status == Open).Select(t => t.ScheduleId).ToHashSet();
                var activated = state.MaintenanceSchedules
                    .Where(s => s.FrequencyType == Manual && !open.Contains(s.Id))
                    .Select(s => AddTask(state, machine, s, today, today))
                    .ToList();
                return Results.Ok(activated.Select(t => TaskJson(state, t)).ToList());
            }));

        m.MapPost("tasks/{taskId:int}/change-status", (string machineCode, int taskId, StatusBody body, BackendState state) =>
            WithMachine(state, machineCode, machine =>
            {
                if (FindTask(state, machine, taskId) is not { } task) return Problem(404, $"Task {taskId} not found.");
                if (Invalid(state, body.PerformedByPersonId, body.Status, body.Note) is { } problem) return problem;
                if (body.Status != Open && body.MeasuredValue == null && state.MaintenanceTaskDefinitions[task.TaskDefinitionId].RequiresMeasuredValue)
                    return Problem(400, "This task needs a measured value.");
                Change(state, task, body.PerformedByPersonId, body.Status, body.Note, body.MeasuredValue, null);
                return Results.Ok(TaskJson(state, task));
            }));

        m.MapPost("subgroups/{partId:int}/change-status", (string machineCode, int partId, StatusBody body, BackendState state) =>
            WithMachine(state, machineCode, machine => ChangeGroup(state, machine, PartScope, d => d.PartId == partId, body)));

        m.MapPost("assemblies/{assemblyId:int}/change-status", (string machineCode, int assemblyId, StatusBody body, BackendState state) =>
            WithMachine(state, machineCode, machine => ChangeGroup(state, machine, AssemblyScope, d => d.AssemblyId == assemblyId, body)));

        m.MapGet("observations/{observationId:int}", (string machineCode, int observationId, BackendState state) =>
            WithMachine(state, machineCode, machine => FindObservation(state, machine, observationId) is { } o
                ? Results.Ok(ObservationJson(o))
                : Problem(404, $"Observation {observationId} not found.")));

        m.MapGet("tasks/{taskId:int}/status-changes", (string machineCode, int taskId, BackendState state) =>
            WithMachine(state, machineCode, machine => FindTask(state, machine, taskId) is { } task
                ? Results.Ok(task.StatusChanges.Select(ChangeJson).ToList())
                : Problem(404, $"Task {taskId} not found.")));

        MapAttachments(app, m);
        return app;
    }

    private static void MapAttachments(IEndpointRouteBuilder app, RouteGroupBuilder m)
    {
        m.MapPost("observations/{observationId:int}/attachments", (string machineCode, int observationId, CreateAttachmentBody body, HttpRequest request, BackendState state) =>
            WithMachine(state, machineCode, machine => FindObservation(state, machine, observationId) is { } o
                ? CreateAttachment(state, request, o.Attachments, body)
                : Problem(404, $"Observation {observationId} not found.")));

        m.MapPost("tasks/{taskId:int}/status-changes/{changeId:int}/attachments", (string machineCode, int taskId, int changeId, CreateAttachmentBody body, HttpRequest request, BackendState state) =>
            WithMachine(state, machineCode, machine => FindChange(state, machine, taskId, changeId) is { } change
                ? CreateAttachment(state, request, change.Attachments, body)
                : Problem(404, $"Status change {changeId} of task {taskId} not found.")));

        m.MapPost("observations/{observationId:int}/attachments/{attachmentId:int}/complete", (string machineCode, int observationId, int attachmentId, PersonBody body, BackendState state) =>
            WithMachine(state, machineCode, machine => Complete(state, FindObservation(state, machine, observationId)?.Attachments, attachmentId, body)));

        m.MapPost("tasks/{taskId:int}/status-changes/{changeId:int}/attachments/{attachmentId:int}/complete", (string machineCode, int taskId, int changeId, int attachmentId, PersonBody body, BackendState state) =>
            WithMachine(state, machineCode, machine => Complete(state, FindChange(state, machine, taskId, changeId)?.Attachments, attachmentId, body)));

        // The upload URL handed out by the create calls: takes the raw bytes of a pending attachment.
        app.MapPut("/uploads/maintenance-attachments/{attachmentId:int}", async (int attachmentId, HttpRequest request, BackendState state) =>
        {
            using var buffer = new MemoryStream();
            await request.Body.CopyToAsync(buffer);
            lock (state.Sync)
            {
                if (!state.MaintenanceAttachments.TryGetValue(attachmentId, out var attachment)) return Problem(404, "Unknown upload.");
                if (attachment.State != PendingUpload) return Problem(409, "The attachment is already complete.");
                if (buffer.Length != attachment.ContentLength) return Problem(400, $"Expected {attachment.ContentLength} bytes, got {buffer.Length}.");
                attachment.Content = buffer.ToArray();
                return Results.Ok();
            }
        });
    }

    private static IResult WithMachine(BackendState state, string machineCode, Func<Machine, IResult> handle)
    {
        if (state.FindMachine(machineCode) is not { } machine) return Problem(404, $"Machine {machineCode} not found.");
        lock (state.Sync) return handle(machine);
    }

    private static IResult Problem(int status, string detail) => Results.Problem(detail: detail, statusCode: status);

    private static DateOnly Today(BackendState state) => DateOnly.FromDateTime(state.Now.LocalDateTime);

    private static bool PersonExists(BackendState state, int personId) => state.MaintenancePersons.Any(p => p.Id == personId);

    private static IResult? Invalid(BackendState state, int personId, int status, string? note)
    {
        if (!PersonExists(state, personId)) return Problem(400, "Unknown person.");
        if (status is < Open or > Faulty) return Problem(400, $"Unknown status {status}.");
        if (status == ActionAndOk && string.IsNullOrWhiteSpace(note)) return Problem(400, "A note is required for 'action and ok'.");
        return null;
    }

    /// <summary>Whether a schedule falls due on a date (a monthly day past the month's end means its last day).</summary>
    private static bool DueOn(MaintenanceSchedule schedule, DateOnly date) => schedule.FrequencyType switch
    {
        Daily => true,
        Weekly => (int)date.DayOfWeek == schedule.Day,
        Monthly => date.Day == Math.Min(schedule.Day, DateTime.DaysInMonth(date.Year, date.Month)),
        _ => false
    };

    /// <summary>
    /// The first due date on or after <paramref name="from"/> that no done task covers; null for schedules without a calendar.
    /// </summary>
    private static DateOnly? NextDue(MaintenanceSchedule schedule, DateOnly from, ISet<DateOnly>? done = null)
    {
        if (schedule.FrequencyType is not (Daily or Weekly or Monthly)) return null;
        var date = from;
        while (!DueOn(schedule, date) || done?.Contains(date) == true) date = date.AddDays(1);
        return date;
    }

    /// <summary>The due dates of a schedule's tasks on a machine that are done (no longer open).</summary>
    private static HashSet<DateOnly> DoneDates(BackendState state, Machine machine, int scheduleId) =>
        state.MaintenanceTasks.Where(t => t.MachineCode == machine.MachineCode && t.ScheduleId == scheduleId && t.Status != Open)
            .Select(t => t.DueDate).ToHashSet();

    /// <summary>Today's checklist of a machine; first puts on it every calendar schedule due today.</summary>
    private static List<MaintenanceTask> TodayTasks(BackendState state, Machine machine)
    {
        var today = Today(state);
        foreach (var schedule in state.MaintenanceSchedules.Where(s => DueOn(s, today)))
        {
            if (!state.MaintenanceTasks.Any(t => t.MachineCode == machine.MachineCode && t.ScheduleId == schedule.Id && t.DueDate == today))
                AddTask(state, machine, schedule, today, today);
        }
        return state.MaintenanceTasks
            .Where(t => t.MachineCode == machine.MachineCode && t.ListedOn == today)
            .OrderBy(t => Definition(state, t).AssemblySortOrder).ThenBy(t => Definition(state, t).PartSortOrder).ThenBy(t => Definition(state, t).SortOrder)
            .ToList();
    }

    private static MaintenanceTask AddTask(BackendState state, Machine machine, MaintenanceSchedule schedule, DateOnly due, DateOnly listedOn)
    {
        var task = new MaintenanceTask
        {
            Id = state.NextId(),
            MachineCode = machine.MachineCode,
            ScheduleId = schedule.Id,
            TaskDefinitionId = schedule.TaskDefinitionId,
            FrequencyType = schedule.FrequencyType,
            DueDate = due,
            ListedOn = listedOn,
            Status = Open
        };
        state.MaintenanceTasks.Add(task);
        return task;
    }

    private static List<object> Preview(BackendState state, Machine machine, int frequencyType)
    {
        var today = Today(state);
        var listedToday = TodayTasks(state, machine);
        // A due date a done task covers (today's or a pulled-forward one) is past: the next one, as a pull-forward takes it.
        return state.MaintenanceSchedules.Where(s => s.FrequencyType == frequencyType)
            .Select(s => (s, Due: NextDue(s, today, DoneDates(state, machine, s.Id))!.Value)).OrderBy(x => x.Due).Select(x =>
        {
            var (s, due) = x;
            var performed = state.MaintenanceTasks
                .Where(t => t.MachineCode == machine.MachineCode && t.ScheduleId == s.Id)
                .SelectMany(t => t.StatusChanges).Where(c => c.Status != Open)
                .Select(c => (DateTime?)c.PerformedAt).Max();
            return (object)new
            {
                ScheduleDefinitionId = s.Id,
                DueDate = due,
                LastPerformedAt = performed,
                IsActive = listedToday.Any(t => t.ScheduleId == s.Id && t.Status == Open),
                TaskDefinition = state.MaintenanceTaskDefinitions[s.TaskDefinitionId]
            };
        }).ToList();
    }

    private static MaintenanceStatusChange Change(BackendState state, MaintenanceTask task, int personId, int status, string? note, decimal? measuredValue, int? observationId)
    {
        var change = new MaintenanceStatusChange
        {
            Id = state.NextId(),
            Status = status,
            Note = note,
            MeasuredValue = measuredValue,
            PerformedByPersonId = personId,
            PerformedAt = state.Now.UtcDateTime,
            ObservationId = observationId
        };
        task.StatusChanges.Add(change);
        task.Status = status;
        return change;
    }

    /// <summary>
    /// Sets the daily tasks of today's list in one part or assembly, except those that need a measured value
    /// and faulty ones; the note goes to a new observation.
    /// </summary>
    private static IResult ChangeGroup(BackendState state, Machine machine, int scope, Func<MaintenanceTaskDefinition, bool> inGroup, StatusBody body)
    {
        if (Invalid(state, body.PerformedByPersonId, body.Status, body.Note) is { } problem) return problem;
        var tasks = TodayTasks(state, machine).Where(t => inGroup(Definition(state, t)) && t.FrequencyType == Daily
            && !Definition(state, t).RequiresMeasuredValue && t.Status != Faulty).ToList();
        if (tasks.Count == 0) return Problem(404, "No daily task of today's list in this group can be changed together.");
        var observation = new MaintenanceObservation
        {
            Id = state.NextId(),
            MachineCode = machine.MachineCode,
            Scope = scope,
            Status = body.Status,
            Note = body.Note,
            PerformedByPersonId = body.PerformedByPersonId,
            PerformedAt = state.Now.UtcDateTime
        };
        state.MaintenanceObservations.Add(observation);
        foreach (var task in tasks) Change(state, task, body.PerformedByPersonId, body.Status, null, null, observation.Id);
        return Results.Ok(new { ObservationId = observation.Id, Tasks = tasks.Select(t => TaskJson(state, t)).ToList() });
    }

    private static IResult CreateAttachment(BackendState state, HttpRequest request, List<MaintenanceAttachment> owner, CreateAttachmentBody body)
    {
        if (!PersonExists(state, body.PerformedByPersonId)) return Problem(400, "Unknown person.");
        if (string.IsNullOrWhiteSpace(body.FileName) || body.ContentLength <= 0) return Problem(400, "A file name and a content length are required.");
        var attachment = new MaintenanceAttachment
        {
            Id = state.NextId(),
            FileName = body.FileName,
            ContentType = body.ContentType ?? "application/octet-stream",
            ContentLength = body.ContentLength,
            State = PendingUpload
        };
        owner.Add(attachment);
        state.MaintenanceAttachments[attachment.Id] = attachment;
        return Results.Ok(new { AttachmentId = attachment.Id, UploadUrl = $"{request.Scheme}://{request.Host}/uploads/maintenance-attachments/{attachment.Id}" });
    }

    private static IResult Complete(BackendState state, List<MaintenanceAttachment>? owner, int attachmentId, PersonBody body)
    {
        if (owner?.FirstOrDefault(a => a.Id == attachmentId) is not { } attachment) return Problem(404, $"Attachment {attachmentId} not found.");
        if (!PersonExists(state, body.PerformedByPersonId)) return Problem(400, "Unknown person.");
        if (attachment.Content == null) return Problem(409, "The picture has not been uploaded yet.");
        attachment.State = Active;
        return Results.Ok(AttachmentJson(attachment));
    }

    private static MaintenanceTaskDefinition Definition(BackendState state, MaintenanceTask task) => state.MaintenanceTaskDefinitions[task.TaskDefinitionId];

    private static MaintenanceTask? FindTask(BackendState state, Machine machine, int taskId) =>
        state.MaintenanceTasks.FirstOrDefault(t => t.Id == taskId && t.MachineCode == machine.MachineCode);

    private static MaintenanceStatusChange? FindChange(BackendState state, Machine machine, int taskId, int changeId) =>
        FindTask(state, machine, taskId)?.StatusChanges.FirstOrDefault(c => c.Id == changeId);

    private static MaintenanceObservation? FindObservation(BackendState state, Machine machine, int observationId) =>
        state.MaintenanceObservations.FirstOrDefault(o => o.Id == observationId && o.MachineCode == machine.MachineCode);

    private static object TaskJson(BackendState state, MaintenanceTask task) => new
    {
        task.Id,
        TaskDefinition = Definition(state, task),
        task.FrequencyType,
        task.DueDate,
        task.IsPulledForward,
        task.Status,
        LastStatusChangeId = task.StatusChanges.Count == 0 ? (int?)null : task.StatusChanges[^1].Id
    };

    /// <summary>Only completed uploads are shown.</summary>
    private static IEnumerable<object> ActiveAttachments(List<MaintenanceAttachment> attachments) =>
        attachments.Where(a => a.State == Active).Select(AttachmentJson);

    private static object AttachmentJson(MaintenanceAttachment a) => new { a.Id, a.FileName, a.ContentType, a.ContentLength, a.State };

    private static object ChangeJson(MaintenanceStatusChange c) => new
    {
        c.Id, c.Status, c.Note, c.MeasuredValue, c.PerformedByPersonId, c.PerformedAt, c.ObservationId,
        Attachments = ActiveAttachments(c.Attachments).ToList()
    };

    private static object ObservationJson(MaintenanceObservation o) => new
    {
        o.Id, o.Scope, o.Status, o.Note, o.PerformedByPersonId, o.PerformedAt,
        Attachments = ActiveAttachments(o.Attachments).ToList()
    };
}
