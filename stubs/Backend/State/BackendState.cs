// Stand-in for the client's HTTP backend: its whole in-memory state. Seeded from Data/seed.json (embedded in
// the assembly) plus the Simulation; endpoints read it and change it under Sync, and changes last for the life
// of the process.
using System.Text.Json;

namespace StubBackend.State;

public sealed class BackendState
{
    private int _lastId = 1000;

    private BackendState(Seed seed, DateTimeOffset now, Func<DateTimeOffset> clock)
    {
        Clock = clock;
        Projects = seed.Projects;
        Machines = seed.Machines;
        Users = seed.Users;
        FeatureCatalog = seed.FeatureCatalog;
        Tags = seed.Tags.ToDictionary(t => t.Id);
        Shifts = seed.Shifts;
        Dashboard = seed.Dashboard;
        ProductionCharts = seed.ProductionCharts;
        MaintenancePersons = seed.MaintenancePersons;
        MaintenanceTranslations = seed.MaintenanceTranslations;
        MaintenanceTaskDefinitions = seed.MaintenanceTaskDefinitions.ToDictionary(d => d.Id);
        MaintenanceSchedules = seed.MaintenanceSchedules;
        ReleaseConditions = seed.ReleaseConditions;
        Cockpit = CockpitState.Load(Machines, Tags);
        Simulation = new Simulation(Machines, Tags, now);
    }

    /// <summary>Taken around every read of a mutable list and every change.</summary>
    public object Sync { get; } = new();

    public Func<DateTimeOffset> Clock { get; }

    public DateTimeOffset Now => Clock();

    public Simulation Simulation { get; }

    /// <summary>Cockpit tabs, info pages, home gauges, tag tree and custom pages (State/Cockpit.cs).</summary>
    public CockpitState Cockpit { get; }

    public List<Project> Projects { get; }
    public List<Machine> Machines { get; }
    public List<User> Users { get; }
    public List<FeatureDefinition> FeatureCatalog { get; }
    public Dictionary<int, Tag> Tags { get; }
    public List<Shift> Shifts { get; }
    public DashboardConfig Dashboard { get; }
    public ProductionCharts ProductionCharts { get; }

    public List<CustomTab> CustomTabs { get; } = [];
    public List<SharedTemplate> SharedTemplates { get; } = [];

    public List<MaintenancePerson> MaintenancePersons { get; }
    public List<MaintenanceTranslation> MaintenanceTranslations { get; }
    public Dictionary<int, MaintenanceTaskDefinition> MaintenanceTaskDefinitions { get; }
    public List<MaintenanceSchedule> MaintenanceSchedules { get; }
    public List<ReleaseCondition> ReleaseConditions { get; }
    public List<MaintenanceTask> MaintenanceTasks { get; } = [];
    public List<MaintenanceObservation> MaintenanceObservations { get; } = [];
    public Dictionary<int, MaintenanceAttachment> MaintenanceAttachments { get; } = [];

    /// <summary>A new id, unique across everything the stand-in creates.</summary>
    public int NextId() => Interlocked.Increment(ref _lastId);

    public Machine? FindMachine(string? machineCode) =>
        Machines.FirstOrDefault(m => string.Equals(m.MachineCode, machineCode, StringComparison.OrdinalIgnoreCase));

    /// <summary>The machine's project users, i.e. the users of the project the machine belongs to.</summary>
    public IEnumerable<User> ProjectUsers(Machine machine) => Users.Where(u => u.ProjectIds.Contains(machine.ProjectId));

    /// <summary>State from the embedded seed file, with the simulation ending at <paramref name="now"/>.</summary>
    public static BackendState CreateSeeded(DateTimeOffset now, Func<DateTimeOffset>? clock = null) =>
        new(LoadSeed(), now, clock ?? (() => DateTimeOffset.UtcNow));

    public static Seed LoadSeed()
    {
        using var stream = typeof(BackendState).Assembly.GetManifestResourceStream("StubBackend.seed.json")
            ?? throw new InvalidOperationException("seed.json is not embedded");
        return JsonSerializer.Deserialize<Seed>(stream, new JsonSerializerOptions(JsonSerializerDefaults.Web))
            ?? throw new InvalidOperationException("seed.json is empty");
    }
}
