// Stand-in for the client's HTTP backend: the dashboard paths (DashboardService): configuration, shifts,
// timeline analysis, tag averages and history, average values, production-chart configuration, custom tabs
// with sharing of templates, and the project's users.
using System.Text.Json;
using StubBackend.State;

namespace StubBackend.Endpoints;

public static class DashboardEndpoints
{
    public sealed record TagAveragesBody(List<int>? TagIds);

    public sealed record CustomTabBody(string? Id, string? Title, bool? IsActive, JsonElement Graphs);

    public sealed record ShareBody(List<int>? RecipientUserIds, string? Message);

    /// <summary>The client's DashboardItemType numbers, by name.</summary>
    private static readonly string[] ItemTypes = ["Progress", "RingBuildingTime", "RingsPerDay", "Separator", "TagBasedMetric"];

    public static IEndpointRouteBuilder MapDashboardEndpoints(this IEndpointRouteBuilder app)
    {
        var dashboard = app.MapGroup("api/dashboard");

        dashboard.MapGet("shifts", (BackendState state) =>
            state.Shifts.Select(s => new { s.Id, s.StartTime, s.EndTime, s.DisplayName }));

        dashboard.MapGet("{machineCode}/config", (string machineCode, BackendState state) =>
            state.FindMachine(machineCode) is null
                ? Results.NotFound()
                : Results.Ok(new
                {
                    Tabs = state.Dashboard.Tabs.Select(t => new { Type = t }),
                    AverageValueItems = state.Dashboard.AverageValueItems.Select(i => new { i.Icon, i.Title, i.Unit, i.Type, i.TagId }),
                    state.Dashboard.AllowCustomTabs
                }));

        dashboard.MapGet("{machineCode}/timeline-analysis", (string machineCode, DateTimeOffset startDate, DateTimeOffset endDate, BackendState state) =>
            state.FindMachine(machineCode) is not { } machine
                ? Results.NotFound()
                : Results.Ok(new
                {
                    AverageRingBuildingTimeMinutes = Analysis.RingBuildingMinutes(state, machine, startDate, endDate),
                    RingsPerDay = Analysis.RingsPerDay(state, machine, startDate, endDate)
                }));

        dashboard.MapPost("{machineCode}/tag-averages", (string machineCode, DateTimeOffset startDate, DateTimeOffset endDate, TagAveragesBody body, BackendState state) =>
        {
            if (state.FindMachine(machineCode) is not { } machine) return Results.NotFound();
            var averages = new Dictionary<int, double?>();
            foreach (var tagId in (body.TagIds ?? []).Distinct())
            {
                averages[tagId] = state.Tags.TryGetValue(tagId, out var tag) ? Analysis.Average(state, machine, tag, startDate, endDate) : null;
            }
            return Results.Ok(averages);
        });

        dashboard.MapGet("{machineCode}/tag-history/{tagId:int}", (string machineCode, int tagId, DateTimeOffset startDate, DateTimeOffset endDate,
            long? bucketSizeMs, int? aggregationMode, BackendState state) =>
        {
            if (state.FindMachine(machineCode) is not { } machine || !state.Tags.TryGetValue(tagId, out var tag)) return Results.NotFound();
            var points = Analysis.History(state, machine, tag, startDate, endDate, bucketSizeMs ?? 0, aggregationMode);
            return Results.Ok(points.Select(p => new { Timestamp = p.Time, p.Value }));
        });

        dashboard.MapGet("{machineCode}/average-values", (string machineCode, DateTimeOffset startDate, DateTimeOffset endDate, BackendState state) =>
        {
            if (state.FindMachine(machineCode) is not { } machine) return Results.NotFound();
            var values = state.Dashboard.AverageValueItems
                .Where(i => i.Type != "Separator")
                .Select(i => new
                {
                    ItemType = Array.IndexOf(ItemTypes, i.Type),
                    i.TagId,
                    Value = i.Type switch
                    {
                        "Progress" => Analysis.ProgressPerDay(state, machine, startDate, endDate),
                        "RingsPerDay" => Analysis.RingsPerDay(state, machine, startDate, endDate),
                        "RingBuildingTime" => Analysis.RingBuildingMinutes(state, machine, startDate, endDate),
                        _ => i.TagId is { } id && state.Tags.TryGetValue(id, out var tag) ? Analysis.Average(state, machine, tag, startDate, endDate) : null
                    }
                })
                .ToList();
            return Results.Ok(values);
        });

        app.MapGet("api/configuration/dashboard/{projectId:int}/{machineId:int}/production-charts", (int projectId, int machineId, BackendState state) =>
            state.Machines.Any(m => m.Id == machineId && m.ProjectId == projectId)
                ? Results.Ok(new
                {
                    Chart1 = new { TagIds = state.ProductionCharts.Chart1 },
                    Chart2 = new { TagIds = state.ProductionCharts.Chart2 }
                })
                : Results.NotFound());

        dashboard.MapGet("{machineCode}/project-users", (string machineCode, BackendState state) =>
            state.FindMachine(machineCode) is not { } machine
                ? Results.NotFound()
                : Results.Ok(state.ProjectUsers(machine).Select(u => new { UserId = u.Id, u.DisplayName, u.Email, u.CompanyName })));

        MapCustomTabs(dashboard);
        MapSharedTemplates(dashboard);
        return app;
    }

    private static void MapCustomTabs(RouteGroupBuilder dashboard)
    {
        dashboard.MapGet("{machineCode}/custom-tabs", (string machineCode, HttpContext context, BackendState state) =>
        {
            if (state.FindMachine(machineCode) is not { } machine) return Results.NotFound();
            var user = Caller.User(context, state);
            lock (state.Sync)
            {
                return Results.Ok(state.CustomTabs.Where(t => t.UserId == user.Id && t.MachineCode == machine.MachineCode).Select(TabJson).ToList());
            }
        });

        dashboard.MapPut("{machineCode}/custom-tabs/{id}", (string machineCode, string id, CustomTabBody body, HttpContext context, BackendState state) =>
        {
            if (state.FindMachine(machineCode) is not { } machine) return Results.NotFound();
            var user = Caller.User(context, state);
            lock (state.Sync)
            {
                var tab = state.CustomTabs.FirstOrDefault(t => t.Id == id && t.UserId == user.Id && t.MachineCode == machine.MachineCode);
                if (tab == null)
                {
                    tab = new CustomTab { Id = id, UserId = user.Id, MachineCode = machine.MachineCode };
                    state.CustomTabs.Add(tab);
                }
                tab.Title = body.Title ?? "";
                tab.IsActive = body.IsActive ?? true;
                tab.Graphs = body.Graphs.ValueKind == JsonValueKind.Array ? body.Graphs.Clone() : JsonSerializer.SerializeToElement(Array.Empty<object>());
                return Results.Ok(TabJson(tab));
            }
        });

        dashboard.MapDelete("{machineCode}/custom-tabs/{id}", (string machineCode, string id, HttpContext context, BackendState state) =>
        {
            var user = Caller.User(context, state);
            lock (state.Sync)
            {
                var removed = state.CustomTabs.RemoveAll(t => t.Id == id && t.UserId == user.Id &&
                    string.Equals(t.MachineCode, machineCode, StringComparison.OrdinalIgnoreCase));
                return removed > 0 ? Results.NoContent() : Results.NotFound();
            }
        });

        dashboard.MapPost("{machineCode}/custom-tabs/{id}/share", (string machineCode, string id, ShareBody body, HttpContext context, BackendState state) =>
        {
            if (state.FindMachine(machineCode) is not { } machine) return Results.NotFound();
            var user = Caller.User(context, state);
            var recipients = (body.RecipientUserIds ?? []).Distinct().ToList();
            var projectUserIds = state.ProjectUsers(machine).Select(u => u.Id).ToHashSet();
            if (recipients.Count == 0 || recipients.Any(r => !projectUserIds.Contains(r)))
                return Results.Problem(detail: "Recipients must be users of the machine's project.", statusCode: 400);
            lock (state.Sync)
            {
                var tab = state.CustomTabs.FirstOrDefault(t => t.Id == id && t.UserId == user.Id && t.MachineCode == machine.MachineCode);
                if (tab == null) return Results.NotFound();
                var template = new SharedTemplate
                {
                    Id = state.NextId(),
                    MachineCode = machine.MachineCode,
                    SenderUserId = user.Id,
                    Name = tab.Title,
                    Description = body.Message ?? "",
                    RecipientUserIds = recipients,
                    CreatedAt = state.Now,
                    Tab = new CustomTab { Id = tab.Id, Title = tab.Title, IsActive = tab.IsActive, Graphs = tab.Graphs.Clone(), MachineCode = tab.MachineCode }
                };
                state.SharedTemplates.Add(template);
                var sender = TemplateJson(template, user.Id, state);
                return Results.Ok(new { sender.Id, sender.Name, sender.Description, sender.SenderDisplayName, sender.SenderUserId, sender.IsSender, sender.IsAccepted, sender.CreatedAt });
            }
        });
    }

    private static void MapSharedTemplates(RouteGroupBuilder dashboard)
    {
        dashboard.MapGet("{machineCode}/shared-templates", (string machineCode, HttpContext context, BackendState state) =>
        {
            var user = Caller.User(context, state);
            lock (state.Sync)
            {
                return Results.Ok(Visible(state, machineCode, user.Id).Select(t =>
                {
                    var json = TemplateJson(t, user.Id, state);
                    return new
                    {
                        json.Id, json.Name, json.Description, json.SenderDisplayName, json.SenderUserId, json.IsSender, json.IsAccepted, json.CreatedAt,
                        GraphCount = t.Tab.Graphs.ValueKind == JsonValueKind.Array ? t.Tab.Graphs.GetArrayLength() : 0
                    };
                }).ToList());
            }
        });

        dashboard.MapGet("{machineCode}/shared-templates/{templateId:int}", (string machineCode, int templateId, HttpContext context, BackendState state) =>
        {
            var user = Caller.User(context, state);
            lock (state.Sync)
            {
                var template = Visible(state, machineCode, user.Id).FirstOrDefault(t => t.Id == templateId);
                return template == null ? Results.NotFound() : Results.Ok(TemplateJson(template, user.Id, state));
            }
        });

        // A recipient's accept adds a copy of the template's tab, under a new id, to the recipient's tabs.
        dashboard.MapPost("{machineCode}/shared-templates/{templateId:int}/accept", (string machineCode, int templateId, HttpContext context, BackendState state) =>
        {
            var user = Caller.User(context, state);
            lock (state.Sync)
            {
                var template = Visible(state, machineCode, user.Id).FirstOrDefault(t => t.Id == templateId);
                if (template == null) return Results.NotFound();
                if (!template.RecipientUserIds.Contains(user.Id)) return Results.Problem(detail: "Only a recipient can accept a template.", statusCode: 403);
                if (template.AcceptedBy.Contains(user.Id)) return Results.Problem(detail: "The template is already accepted.", statusCode: 409);
                var tab = new CustomTab
                {
                    Id = Guid.NewGuid().ToString(),
                    UserId = user.Id,
                    MachineCode = template.MachineCode,
                    Title = template.Name,
                    IsActive = template.Tab.IsActive,
                    Graphs = template.Tab.Graphs.Clone()
                };
                state.CustomTabs.Add(tab);
                template.AcceptedBy.Add(user.Id);
                return Results.Ok(TabJson(tab));
            }
        });
    }

    /// <summary>The machine's templates the user sent or received.</summary>
    private static IEnumerable<SharedTemplate> Visible(BackendState state, string machineCode, int userId) =>
        state.SharedTemplates.Where(t => string.Equals(t.MachineCode, machineCode, StringComparison.OrdinalIgnoreCase) &&
                                         (t.SenderUserId == userId || t.RecipientUserIds.Contains(userId)));

    private static object TabJson(CustomTab tab) => new { tab.Id, tab.Title, tab.IsActive, tab.Graphs };

    private sealed record TemplateView(int Id, string Name, string Description, string SenderDisplayName, int SenderUserId,
        List<int> RecipientUserIds, bool IsSender, bool IsAccepted, DateTimeOffset CreatedAt, object TabConfig);

    private static TemplateView TemplateJson(SharedTemplate t, int userId, BackendState state) =>
        new(t.Id, t.Name, t.Description, state.Users.FirstOrDefault(u => u.Id == t.SenderUserId)?.DisplayName ?? "", t.SenderUserId,
            t.RecipientUserIds, t.SenderUserId == userId, t.AcceptedBy.Contains(userId), t.CreatedAt, TabJson(t.Tab));
}
