// Stand-in for the client's HTTP backend: the cockpit paths (CockpitService) under /api/machines/{machineCode}/:
// the machine's cockpit tabs and info pages with their configuration JSON, the home gauges, the tag tree, the
// caller's custom pages (create, read, save with a version check, delete) and the excavation samples of the last
// rings (thrust cylinder stroke, belt scale 1 and 2, grout), all from the state (State/Cockpit.cs).
using StubBackend.State;

namespace StubBackend.Endpoints;

public static class CockpitEndpoints
{
    public sealed record SectionBody(string? Title, bool Visible, int GridRow, int GridColumn, int GridRowSpan, List<CustomPageItem>? Items);

    public sealed record CustomPageBody(string? Name, int Version, List<SectionBody>? Sections);

    public static IEndpointRouteBuilder MapCockpitEndpoints(this IEndpointRouteBuilder app)
    {
        var cockpit = app.MapGroup("api/machines/{machineCode}/cockpit");

        cockpit.MapGet("tabs", (string machineCode, BackendState state) =>
            WithMachine(state, machineCode, m => Results.Ok(state.Cockpit.Tabs.Where(t => t.MachineId == m.Id).Select(Summary).ToList())));

        cockpit.MapGet("tabs/{tabId}/config", (string machineCode, string tabId, BackendState state) =>
            WithMachine(state, machineCode, m => Config(state.Cockpit.Tabs, m, tabId)));

        cockpit.MapGet("info-pages", (string machineCode, BackendState state) =>
            WithMachine(state, machineCode, m => Results.Ok(state.Cockpit.InfoPages.Where(p => p.MachineId == m.Id).Select(Summary).ToList())));

        cockpit.MapGet("info-pages/{pageId}/config", (string machineCode, string pageId, BackendState state) =>
            WithMachine(state, machineCode, m => Config(state.Cockpit.InfoPages, m, pageId)));

        cockpit.MapGet("gauges", (string machineCode, BackendState state) =>
            WithMachine(state, machineCode, m => Results.Ok(state.Cockpit.Gauges.Where(g => g.MachineId == m.Id).OrderBy(g => g.Slot).ToList())));

        cockpit.MapGet("tag-tree", (string machineCode, BackendState state) =>
            WithMachine(state, machineCode, m => Results.Ok(state.Cockpit.TagTree.GetValueOrDefault(m.Id) ?? [])));

        cockpit.MapGet("custom-pages", (string machineCode, HttpContext context, BackendState state) =>
        {
            var user = Caller.User(context, state);
            return WithMachine(state, machineCode, m => Results.Ok(state.Cockpit.CustomPages
                .Where(p => p.UserId == user.Id && p.MachineCode == m.MachineCode)
                .Select(p => new { p.Id, p.Name, p.Version }).ToList()));
        });

        cockpit.MapGet("custom-pages/{pageId}", (string machineCode, string pageId, HttpContext context, BackendState state) =>
        {
            var user = Caller.User(context, state);
            return WithMachine(state, machineCode, m => state.Cockpit.CustomPages.FirstOrDefault(p => p.Id == pageId && p.MachineCode == m.MachineCode) switch
            {
                null => Results.NotFound(),
                { } page when page.UserId != user.Id => Results.StatusCode(StatusCodes.Status403Forbidden),
                { } page => Results.Ok(page)
            });
        });

        cockpit.MapPost("custom-pages", (string machineCode, CustomPageBody body, HttpContext context, BackendState state) =>
        {
            var user = Caller.User(context, state);
            return WithMachine(state, machineCode, m =>
            {
                var page = new CockpitCustomPage
                {
                    Id = $"cp-{state.NextId()}",
                    UserId = user.Id,
                    MachineCode = m.MachineCode,
                    Name = body.Name ?? "",
                    Sections = Sections(body)
                };
                state.Cockpit.CustomPages.Add(page);
                return Results.Created($"api/machines/{m.MachineCode}/cockpit/custom-pages/{page.Id}", page);
            });
        });

        cockpit.MapPut("custom-pages/{pageId}", (string machineCode, string pageId, CustomPageBody body, HttpContext context, BackendState state) =>
        {
            var user = Caller.User(context, state);
            return WithMachine(state, machineCode, m =>
            {
                if (state.Cockpit.CustomPages.FirstOrDefault(p => p.Id == pageId && p.MachineCode == m.MachineCode) is not { } page) return Results.NotFound();
                if (page.UserId != user.Id) return Results.StatusCode(StatusCodes.Status403Forbidden);
                if (page.Version != body.Version) return Results.Conflict();
                page.Name = body.Name ?? page.Name;
                page.Sections = Sections(body);
                page.Version++;
                return Results.Ok(page);
            });
        });

        cockpit.MapDelete("custom-pages/{pageId}", (string machineCode, string pageId, HttpContext context, BackendState state) =>
        {
            var user = Caller.User(context, state);
            return WithMachine(state, machineCode, m =>
            {
                if (state.Cockpit.CustomPages.FirstOrDefault(p => p.Id == pageId && p.MachineCode == m.MachineCode) is not { } page) return Results.NotFound();
                if (page.UserId != user.Id) return Results.StatusCode(StatusCodes.Status403Forbidden);
                state.Cockpit.CustomPages.Remove(page);
                return Results.NoContent();
            });
        });

        var excavation = app.MapGroup("api/machines/{machineCode}/excavation");

        excavation.MapGet("current-advance", (string machineCode, BackendState state) =>
            WithMachine(state, machineCode, m => Results.Ok(state.Cockpit.Samples(state.Simulation, m, state.Now, 1, "belt1")
                .Select(s => new { TagTime = s.Time.UtcDateTime, s.Ring, s.StrokeAbsolute, ActualVolume = s.Volume }).ToList())));

        excavation.MapGet("history", (string machineCode, int? beltScale, int? rings, BackendState state) =>
            WithMachine(state, machineCode, m => beltScale is 1 or 2 or null
                ? Results.Ok(state.Cockpit.Samples(state.Simulation, m, state.Now, Math.Clamp(rings ?? 15, 1, 50), $"belt{beltScale ?? 1}")
                    .Select(s => new { TagTime = s.Time.UtcDateTime, s.Ring, ActualVolume = s.Volume, s.StrokeAbsolute }).ToList())
                : Results.BadRequest()));

        excavation.MapGet("grout-history", (string machineCode, int? rings, BackendState state) =>
            WithMachine(state, machineCode, m => Results.Ok(state.Cockpit.Samples(state.Simulation, m, state.Now, Math.Clamp(rings ?? 15, 1, 50), "grout")
                .Select(s => new { TagTime = s.Time.UtcDateTime, s.Ring, ActualVolume = s.Volume, TheoreticalVolume = s.Theoretical }).ToList())));

        return app;
    }

    private static IResult WithMachine(BackendState state, string machineCode, Func<Machine, IResult> answer)
    {
        lock (state.Sync)
        {
            return state.FindMachine(machineCode) is { } machine ? answer(machine) : Results.NotFound();
        }
    }

    private static object Summary(CockpitPage page) => new { page.Id, page.Key, page.Title, page.Version, page.IsActive };

    /// <summary>The page's configuration JSON as stored.</summary>
    private static IResult Config(List<CockpitPage> pages, Machine machine, string id) =>
        pages.FirstOrDefault(p => p.Id == id && p.MachineId == machine.Id) is { } page
            ? Results.Text(page.ConfigJson, "application/json")
            : Results.NotFound();

    private static List<CustomPageSection> Sections(CustomPageBody body) => (body.Sections ?? []).Select(s => new CustomPageSection
    {
        Title = s.Title ?? "",
        Visible = s.Visible,
        GridRow = s.GridRow,
        GridColumn = s.GridColumn,
        GridRowSpan = Math.Max(1, s.GridRowSpan),
        Items = s.Items ?? []
    }).ToList();
}
