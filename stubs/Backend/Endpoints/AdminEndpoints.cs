// Stand-in for the client's HTTP backend: the admin paths (AdminApiService) under api/admin/...: projects, machines,
// users, user-project assignments, project features, user feature denials, the overview, the API tools, and the
// cockpit tabs and info pages of a machine (the lists of State/Cockpit.cs that the cockpit paths read). They change the
// same state the rest of the stand-in answers from. Only a signed-in user with Role "Admin" may call them: without a
// token of a known user 401, any other user 403.
using System.Text.Json;
using StubBackend.State;

namespace StubBackend.Endpoints;

public static class AdminEndpoints
{
    public sealed record ProjectBody(string ProjectCode, string Name, string? Description, bool IsActive = true);

    public sealed record MachineBody(string MachineCode, int Type, int ProjectId, string? Description, string? DisplayName,
        int RingTotal, double RingLength, double TunnelLength, bool IsActive = true);

    public sealed record UserBody(string Email, string DisplayName, string? CompanyName, bool IsActive = true);

    public sealed record AssignmentBody(int UserId, int ProjectId, string? Role);

    public sealed record DenyBody(int UserId, int ProjectId, string FeatureCode);

    public sealed record PageBody(string Key, string Title);

    public sealed record ConfigBody(string ConfigJson);

    public sealed record EnabledBody(bool IsEnabled);

    public sealed record ToolRun(string ToolName, Dictionary<string, string>? Arguments);

    private sealed record AssignmentJson(int UserId, int ProjectId, string Role);

    private sealed record Tool(string Name, string Description, string[] Parameters, Func<BackendState, Func<string, string>, string> Run);

    /// <summary>The API tools: operations over the state, each answering a text or failing with a message.</summary>
    private static readonly Tool[] Tools =
    [
        new("machine-status", "Mode, ring and chainage of a machine now", ["machineCode"], MachineStatus),
        new("user-access", "The projects of a user and the features the user has in each", ["email"], UserAccess),
        new("clear-denials", "Removes every feature denial of a user", ["email"], ClearDenials)
    ];

    public static IEndpointRouteBuilder MapAdminEndpoints(this IEndpointRouteBuilder app)
    {
        var admin = app.MapGroup("api/admin").AddEndpointFilter(async (context, next) =>
        {
            var state = context.HttpContext.RequestServices.GetRequiredService<BackendState>();
            if (Caller.SignedIn(context.HttpContext, state) is not { } user)
                return Results.Problem(detail: "Sign in as an administrator to use the admin functions.", statusCode: 401);
            if (user.Role != "Admin")
                return Results.Problem(detail: $"{user.Email} is not an administrator.", statusCode: 403);
            return await next(context);
        });

        MapProjects(admin);
        MapMachines(admin);
        MapUsers(admin);
        MapFeatures(admin);
        MapOverview(admin);
        MapCockpitPages(admin, "cockpit-tabs", "tab", state => state.Cockpit.Tabs);
        MapCockpitPages(admin, "info-pages", "info", state => state.Cockpit.InfoPages);

        admin.MapGet("tools", () => Tools.Select(t => new { t.Name, t.Description, t.Parameters }));

        admin.MapPost("tools/execute", (ToolRun body, BackendState state) =>
        {
            if (Tools.FirstOrDefault(t => t.Name == body.ToolName) is not { } tool)
                return Results.Ok(new { Success = false, Output = (string?)null, ErrorMessage = $"Unknown tool {body.ToolName}." });
            var arguments = body.Arguments ?? [];
            string Argument(string name) => arguments.TryGetValue(name, out var value) && !string.IsNullOrWhiteSpace(value)
                ? value.Trim()
                : throw new ArgumentException($"{name} is required.");
            try
            {
                lock (state.Sync)
                {
                    return Results.Ok(new { Success = true, Output = tool.Run(state, Argument), ErrorMessage = (string?)null });
                }
            }
            catch (ArgumentException ex)
            {
                return Results.Ok(new { Success = false, Output = (string?)null, ErrorMessage = ex.Message });
            }
        });

        return app;
    }

    private static void MapProjects(RouteGroupBuilder admin)
    {
        admin.MapGet("projects", (BackendState state) => Locked(state, () =>
            Results.Ok(state.Projects.Select(p => new { p.Id, p.ProjectCode, p.Name }).ToList())));

        admin.MapGet("projects/{id:int}", (int id, BackendState state) => Locked(state, () =>
            FindProject(state, id) is { } p ? Results.Ok(ProjectJson(p)) : Results.NotFound()));

        admin.MapPost("projects", (ProjectBody body, BackendState state) => Locked(state, () =>
        {
            if (CheckProject(state, body, null) is { } problem) return problem;
            var project = new Project { Id = state.NextId() };
            Apply(project, body with { IsActive = true });
            state.Projects.Add(project);
            return Results.Ok(ProjectJson(project));
        }));

        admin.MapPut("projects/{id:int}", (int id, ProjectBody body, BackendState state) => Locked(state, () =>
        {
            if (FindProject(state, id) is not { } project) return Results.NotFound();
            if (CheckProject(state, body, id) is { } problem) return problem;
            Apply(project, body);
            return Results.Ok(ProjectJson(project));
        }));

        // A deleted project takes its machines and its users' assignments with it.
        admin.MapDelete("projects/{id:int}", (int id, BackendState state) => Locked(state, () =>
        {
            if (FindProject(state, id) is not { } project) return Results.NotFound();
            state.Projects.Remove(project);
            state.Machines.RemoveAll(m => m.ProjectId == id);
            foreach (var user in state.Users) Unassign(user, id);
            return Results.NoContent();
        }));
    }

    private static void MapMachines(RouteGroupBuilder admin)
    {
        admin.MapGet("machines", (int? projectId, BackendState state) => Locked(state, () =>
            Results.Ok(state.Machines.Where(m => projectId is null || m.ProjectId == projectId).Select(MachineConfigJson).ToList())));

        admin.MapGet("projects/{projectId:int}/machines", (int projectId, BackendState state) => Locked(state, () =>
            FindProject(state, projectId) is null
                ? Results.NotFound()
                : Results.Ok(state.Machines.Where(m => m.ProjectId == projectId).Select(MachineConfigJson).ToList())));

        admin.MapGet("machines/{id:int}", (int id, BackendState state) => Locked(state, () =>
            FindMachine(state, id) is { } m ? Results.Ok(MachineJson(m)) : Results.NotFound()));

        // A new machine has no simulated data: it shows "no data" until the stand-in restarts with it in the seed.
        admin.MapPost("machines", (MachineBody body, BackendState state) => Locked(state, () =>
        {
            if (CheckMachine(state, body, null) is { } problem) return problem;
            var machine = new Machine { Id = state.NextId() };
            Apply(machine, body with { IsActive = true });
            state.Machines.Add(machine);
            return Results.Ok(MachineJson(machine));
        }));

        admin.MapPut("machines/{id:int}", (int id, MachineBody body, BackendState state) => Locked(state, () =>
        {
            if (FindMachine(state, id) is not { } machine) return Results.NotFound();
            if (CheckMachine(state, body, id) is { } problem) return problem;
            Apply(machine, body);
            return Results.Ok(MachineJson(machine));
        }));

        admin.MapDelete("machines/{id:int}", (int id, BackendState state) => Locked(state, () =>
            FindMachine(state, id) is { } machine && state.Machines.Remove(machine) ? Results.NoContent() : Results.NotFound()));
    }

    private static void MapUsers(RouteGroupBuilder admin)
    {
        admin.MapGet("users", (BackendState state) => Locked(state, () => Results.Ok(state.Users.Select(UserJson).ToList())));

        admin.MapGet("users/{id:int}", (int id, BackendState state) => Locked(state, () =>
            FindUser(state, id) is { } u ? Results.Ok(UserJson(u)) : Results.NotFound()));

        admin.MapGet("projects/{projectId:int}/users", (int projectId, BackendState state) => Locked(state, () =>
            Results.Ok(state.Users.Where(u => u.ProjectIds.Contains(projectId)).Select(UserJson).ToList())));

        admin.MapPost("users", (UserBody body, BackendState state) => Locked(state, () =>
        {
            if (CheckUser(state, body, null) is { } problem) return problem;
            var user = new User { Id = state.NextId() };
            Apply(user, body with { IsActive = true });
            state.Users.Add(user);
            return Results.Ok(UserJson(user));
        }));

        admin.MapPut("users/{id:int}", (int id, UserBody body, BackendState state) => Locked(state, () =>
        {
            if (FindUser(state, id) is not { } user) return Results.NotFound();
            if (CheckUser(state, body, id) is { } problem) return problem;
            Apply(user, body);
            return Results.Ok(UserJson(user));
        }));

        admin.MapDelete("users/{id:int}", (int id, BackendState state) => Locked(state, () =>
            FindUser(state, id) is { } user && state.Users.Remove(user) ? Results.NoContent() : Results.NotFound()));

        admin.MapGet("users/{userId:int}/assignments", (int userId, BackendState state) => Locked(state, () =>
            FindUser(state, userId) is { } user ? Results.Ok(Assignments(user).ToList()) : Results.NotFound()));

        admin.MapGet("projects/{projectId:int}/assignments", (int projectId, BackendState state) => Locked(state, () =>
            Results.Ok(state.Users.SelectMany(Assignments).Where(a => a.ProjectId == projectId).ToList())));

        admin.MapPost("assignments", (AssignmentBody body, BackendState state) => Locked(state, () =>
        {
            if (FindUser(state, body.UserId) is not { } user || FindProject(state, body.ProjectId) is null) return Results.NotFound();
            if (user.ProjectIds.Contains(body.ProjectId))
                return Results.Problem(detail: "The user is assigned to the project already.", statusCode: 409);
            user.ProjectIds.Add(body.ProjectId);
            user.ProjectRoles[body.ProjectId] = RoleOf(body.Role);
            return Results.Ok(Assignment(user, body.ProjectId));
        }));

        admin.MapPut("assignments/{userId:int}/{projectId:int}", (int userId, int projectId, AssignmentBody body, BackendState state) => Locked(state, () =>
        {
            if (FindUser(state, userId) is not { } user || !user.ProjectIds.Contains(projectId)) return Results.NotFound();
            user.ProjectRoles[projectId] = RoleOf(body.Role);
            return Results.Ok(Assignment(user, projectId));
        }));

        admin.MapDelete("assignments/{userId:int}/{projectId:int}", (int userId, int projectId, BackendState state) => Locked(state, () =>
        {
            if (FindUser(state, userId) is not { } user || !user.ProjectIds.Contains(projectId)) return Results.NotFound();
            Unassign(user, projectId);
            return Results.NoContent();
        }));
    }

    private static void MapFeatures(RouteGroupBuilder admin)
    {
        admin.MapGet("features", (BackendState state) => Locked(state, () =>
            Results.Ok(state.FeatureCatalog.Select(f => new { f.Code, f.Name, f.Description }).ToList())));

        admin.MapGet("projects/{projectId:int}/features", (int projectId, BackendState state) => Locked(state, () =>
            FindProject(state, projectId) is { } p ? Results.Ok(p.Features.ToList()) : Results.NotFound()));

        admin.MapPut("projects/{projectId:int}/features/{code}", (int projectId, string code, BackendState state) => Locked(state, () =>
        {
            if (FindProject(state, projectId) is not { } project || CatalogCode(state, code) is not { } known) return Results.NotFound();
            if (!project.Features.Contains(known)) project.Features.Add(known);
            return Results.NoContent();
        }));

        admin.MapDelete("projects/{projectId:int}/features/{code}", (int projectId, string code, BackendState state) => Locked(state, () =>
            FindProject(state, projectId) is { } project && project.Features.RemoveAll(f => Same(f, code)) > 0
                ? Results.NoContent()
                : Results.NotFound()));

        admin.MapGet("users/{userId:int}/projects/{projectId:int}/denied-features", (int userId, int projectId, BackendState state) => Locked(state, () =>
            FindUser(state, userId) is { } user
                ? Results.Ok(user.DeniedFeatures.GetValueOrDefault(projectId)?.ToList() ?? [])
                : Results.NotFound()));

        admin.MapPost("denied-features", (DenyBody body, BackendState state) => Locked(state, () =>
        {
            if (FindUser(state, body.UserId) is not { } user || FindProject(state, body.ProjectId) is null ||
                CatalogCode(state, body.FeatureCode) is not { } code)
                return Results.NotFound();
            var denied = user.DeniedFeatures.TryGetValue(body.ProjectId, out var list) ? list : user.DeniedFeatures[body.ProjectId] = [];
            if (!denied.Contains(code)) denied.Add(code);
            return Results.NoContent();
        }));

        admin.MapDelete("users/{userId:int}/projects/{projectId:int}/denied-features/{code}", (int userId, int projectId, string code, BackendState state) =>
            Locked(state, () =>
                FindUser(state, userId) is { } user && user.DeniedFeatures.TryGetValue(projectId, out var denied) &&
                denied.RemoveAll(f => Same(f, code)) > 0
                    ? Results.NoContent()
                    : Results.NotFound()));
    }

    private static void MapOverview(RouteGroupBuilder admin)
    {
        var overview = admin.MapGroup("dashboard");

        overview.MapGet("projects", (BackendState state) => Locked(state, () =>
            Results.Ok(state.Projects.Select(p => ProjectDetail(state, p)).ToList())));

        overview.MapGet("projects/{id:int}", (int id, BackendState state) => Locked(state, () =>
            FindProject(state, id) is { } p ? Results.Ok(ProjectDetail(state, p)) : Results.NotFound()));

        overview.MapGet("machines", (BackendState state) => Locked(state, () =>
            Results.Ok(state.Machines.Select(m => MachineDetail(state, m)).ToList())));

        overview.MapGet("machines/{id:int}", (int id, BackendState state) => Locked(state, () =>
            FindMachine(state, id) is { } m ? Results.Ok(MachineDetail(state, m)) : Results.NotFound()));

        overview.MapGet("projects/{id:int}/machines", (int id, BackendState state) => Locked(state, () =>
            Results.Ok(state.Machines.Where(m => m.ProjectId == id).Select(m => MachineDetail(state, m)).ToList())));

        overview.MapGet("projects/{id:int}/features", (int id, BackendState state) => Locked(state, () =>
            FindProject(state, id) is { } p
                ? Results.Ok(state.FeatureCatalog.Select(f => new { f.Code, f.Name, IsActive = p.Features.Any(a => Same(a, f.Code)) }).ToList())
                : Results.NotFound()));
    }

    /// <summary>
    /// A machine's cockpit tabs or info pages under projects/{projectId}/machines/{machineId}/{kind}: list, add, read
    /// and replace the configuration (which must be JSON; each save counts the version up), delete, enable/disable.
    /// </summary>
    private static void MapCockpitPages(RouteGroupBuilder admin, string kind, string idPrefix, Func<BackendState, List<CockpitPage>> pagesOf)
    {
        var pages = admin.MapGroup($"projects/{{projectId:int}}/machines/{{machineId:int}}/{kind}");

        IResult WithPage(BackendState state, int projectId, int machineId, string id, Func<List<CockpitPage>, CockpitPage, IResult> answer) =>
            Locked(state, () => FindMachine(state, machineId) is { } machine && machine.ProjectId == projectId &&
                                pagesOf(state).FirstOrDefault(p => p.Id == id && p.MachineId == machineId) is { } page
                ? answer(pagesOf(state), page)
                : Results.NotFound());

        pages.MapGet("", (int projectId, int machineId, BackendState state) => Locked(state, () =>
            FindMachine(state, machineId) is { } machine && machine.ProjectId == projectId
                ? Results.Ok(pagesOf(state).Where(p => p.MachineId == machineId).Select(PageSummary).ToList())
                : Results.NotFound()));

        pages.MapPost("", (int projectId, int machineId, PageBody body, BackendState state) => Locked(state, () =>
        {
            if (FindMachine(state, machineId) is not { } machine || machine.ProjectId != projectId) return Results.NotFound();
            if (string.IsNullOrWhiteSpace(body.Key) || string.IsNullOrWhiteSpace(body.Title))
                return Results.Problem(detail: "Key and title are required.", statusCode: 400);
            var page = new CockpitPage { Id = $"{idPrefix}-{machineId}-{state.NextId()}", MachineId = machineId, Key = body.Key.Trim(), Title = body.Title.Trim() };
            pagesOf(state).Add(page);
            return Results.Ok(PageSummary(page));
        }));

        pages.MapGet("{id}/config", (int projectId, int machineId, string id, BackendState state) =>
            WithPage(state, projectId, machineId, id, (_, page) => Results.Text(page.ConfigJson, "application/json")));

        pages.MapPut("{id}/config", (int projectId, int machineId, string id, ConfigBody body, BackendState state) =>
            WithPage(state, projectId, machineId, id, (_, page) =>
            {
                try
                {
                    using var parsed = JsonDocument.Parse(body.ConfigJson ?? "");
                }
                catch (JsonException ex)
                {
                    return Results.Problem(detail: $"The configuration is not valid JSON: {ex.Message}", statusCode: 400);
                }
                page.ConfigJson = body.ConfigJson!;
                page.Version++;
                return Results.Ok(PageSummary(page));
            }));

        pages.MapDelete("{id}", (int projectId, int machineId, string id, BackendState state) =>
            WithPage(state, projectId, machineId, id, (list, page) =>
            {
                list.Remove(page);
                return Results.NoContent();
            }));

        pages.MapPut("{id}/enabled", (int projectId, int machineId, string id, EnabledBody body, BackendState state) =>
            WithPage(state, projectId, machineId, id, (_, page) =>
            {
                page.IsActive = body.IsEnabled;
                return Results.NoContent();
            }));
    }

    private static object PageSummary(CockpitPage page) => new { page.Id, page.Key, page.Title, page.Version, page.IsActive };

    private static IResult Locked(BackendState state, Func<IResult> answer)
    {
        lock (state.Sync) return answer();
    }

    private static bool Same(string? a, string? b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

    private static Project? FindProject(BackendState state, int id) => state.Projects.FirstOrDefault(p => p.Id == id);
    private static Machine? FindMachine(BackendState state, int id) => state.Machines.FirstOrDefault(m => m.Id == id);
    private static User? FindUser(BackendState state, int id) => state.Users.FirstOrDefault(u => u.Id == id);

    /// <summary>The catalog's spelling of a feature code, or null for a code the catalog does not hold.</summary>
    private static string? CatalogCode(BackendState state, string code) => state.FeatureCatalog.FirstOrDefault(f => Same(f.Code, code))?.Code;

    private static string RoleOf(string? role) => string.IsNullOrWhiteSpace(role) ? "User" : role.Trim();

    private static void Apply(Project project, ProjectBody body)
    {
        project.ProjectCode = body.ProjectCode.Trim();
        project.Name = body.Name.Trim();
        project.Description = body.Description;
        project.IsActive = body.IsActive;
    }

    /// <summary>The simulation keys a machine's data by its code, so a renamed machine shows no data.</summary>
    private static void Apply(Machine machine, MachineBody body)
    {
        machine.MachineCode = body.MachineCode.Trim();
        machine.Type = body.Type;
        machine.ProjectId = body.ProjectId;
        machine.Description = body.Description;
        machine.DisplayName = body.DisplayName;
        machine.IsActive = body.IsActive;
        machine.RingTotal = body.RingTotal;
        machine.RingLength = body.RingLength;
        machine.TunnelLength = body.TunnelLength;
    }

    private static void Apply(User user, UserBody body)
    {
        user.Email = body.Email.Trim();
        user.DisplayName = body.DisplayName.Trim();
        user.CompanyName = body.CompanyName;
        user.IsActive = body.IsActive;
    }

    /// <summary>Projects are found by code: code and name are required and the code must be unique.</summary>
    private static IResult? CheckProject(BackendState state, ProjectBody body, int? id)
    {
        if (string.IsNullOrWhiteSpace(body.ProjectCode) || string.IsNullOrWhiteSpace(body.Name))
            return Results.Problem(detail: "Project code and name are required.", statusCode: 400);
        return state.Projects.Any(p => p.Id != id && Same(p.ProjectCode, body.ProjectCode))
            ? Results.Problem(detail: $"Project {body.ProjectCode} exists already.", statusCode: 409)
            : null;
    }

    /// <summary>Machines are found by code (live data, sign-in selection): the code must be unique and the project known.</summary>
    private static IResult? CheckMachine(BackendState state, MachineBody body, int? id)
    {
        if (string.IsNullOrWhiteSpace(body.MachineCode)) return Results.Problem(detail: "The machine code is required.", statusCode: 400);
        if (FindProject(state, body.ProjectId) is null) return Results.Problem(detail: $"There is no project {body.ProjectId}.", statusCode: 400);
        return state.Machines.Any(m => m.Id != id && Same(m.MachineCode, body.MachineCode))
            ? Results.Problem(detail: $"Machine {body.MachineCode} exists already.", statusCode: 409)
            : null;
    }

    /// <summary>Users are found by e-mail (the sign-in token names it): it must be unique.</summary>
    private static IResult? CheckUser(BackendState state, UserBody body, int? id)
    {
        if (string.IsNullOrWhiteSpace(body.Email) || string.IsNullOrWhiteSpace(body.DisplayName))
            return Results.Problem(detail: "E-mail and display name are required.", statusCode: 400);
        return state.Users.Any(u => u.Id != id && Same(u.Email, body.Email))
            ? Results.Problem(detail: $"A user with {body.Email} exists already.", statusCode: 409)
            : null;
    }

    private static void Unassign(User user, int projectId)
    {
        user.ProjectIds.Remove(projectId);
        user.ProjectRoles.Remove(projectId);
        user.DeniedFeatures.Remove(projectId);
    }

    private static AssignmentJson Assignment(User user, int projectId) =>
        new(user.Id, projectId, user.ProjectRoles.GetValueOrDefault(projectId) ?? "User");

    private static IEnumerable<AssignmentJson> Assignments(User user) => user.ProjectIds.Select(p => Assignment(user, p));

    private static object ProjectJson(Project p) => new { p.Id, p.ProjectCode, p.Name, p.Description, p.IsActive };

    private static object UserJson(User u) => new { u.Id, u.Email, u.DisplayName, u.CompanyName, u.IsActive };

    private static object MachineJson(Machine m) => new
    {
        m.Id, m.MachineCode, m.Type, m.ProjectId, m.Description, m.DisplayName, m.IsActive, m.RingTotal, m.RingLength, m.TunnelLength
    };

    private static object MachineConfigJson(Machine m) => new
    {
        m.Id, m.MachineCode, m.Type, m.ProjectId, m.Description, m.DisplayName, m.IsActive,
        m.RingTotal, m.RingLength, m.TunnelLength, TagConfiguration = new { }, m.MachineTypeName
    };

    private static object ProjectDetail(BackendState state, Project p) => new
    {
        p.Id, p.ProjectCode, p.Name, p.Description, p.IsActive,
        MachineCount = state.Machines.Count(m => m.ProjectId == p.Id),
        UserCount = state.Users.Count(u => u.ProjectIds.Contains(p.Id))
    };

    private static object MachineDetail(BackendState state, Machine m) => new
    {
        m.Id, m.MachineCode, m.DisplayName, m.ProjectId, ProjectName = FindProject(state, m.ProjectId)?.Name ?? "",
        m.Type, m.MachineTypeName, m.IsActive, m.RingTotal, m.RingLength, m.TunnelLength
    };

    private static string MachineStatus(BackendState state, Func<string, string> argument)
    {
        var code = argument("machineCode");
        var machine = state.FindMachine(code) ?? throw new ArgumentException($"There is no machine {code}.");
        var now = state.Now;
        if (state.Simulation.Segments(machine, now, now.AddTicks(1)) is not [var segment, ..] || segment.Mode == MachineMode.NoData)
            return $"{machine.MachineCode}: no data at {now:yyyy-MM-dd HH:mm} UTC";
        return $"{machine.MachineCode}: {segment.Mode} at {now:yyyy-MM-dd HH:mm} UTC, ring {segment.Ring}, chainage {segment.StartChainage:F2} m";
    }

    private static User FindUser(BackendState state, Func<string, string> argument)
    {
        var email = argument("email");
        return state.Users.FirstOrDefault(u => Same(u.Email, email)) ?? throw new ArgumentException($"There is no user {email}.");
    }

    private static string UserAccess(BackendState state, Func<string, string> argument)
    {
        var user = FindUser(state, argument);
        var lines = new List<string> { $"{user.DisplayName} <{user.Email}>{(user.IsActive ? "" : " (inactive)")}, role {user.Role}" };
        foreach (var project in state.Projects.Where(p => user.ProjectIds.Contains(p.Id)))
        {
            var denied = user.DeniedFeatures.GetValueOrDefault(project.Id) ?? [];
            var features = project.Features.Where(f => !denied.Any(d => Same(d, f)));
            lines.Add($"{project.ProjectCode} {project.Name} ({user.ProjectRoles.GetValueOrDefault(project.Id) ?? "User"}): {string.Join(", ", features)}"
                      + (denied.Count > 0 ? $"; denied: {string.Join(", ", denied)}" : ""));
        }
        if (lines.Count == 1) lines.Add("no projects");
        return string.Join(Environment.NewLine, lines);
    }

    private static string ClearDenials(BackendState state, Func<string, string> argument)
    {
        var user = FindUser(state, argument);
        var count = user.DeniedFeatures.Values.Sum(d => d.Count);
        user.DeniedFeatures.Clear();
        return $"{count} denial(s) of {user.Email} removed";
    }
}
