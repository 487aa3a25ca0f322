// Stand-in for the client's HTTP backend: the cockpit part of its in-memory state. Seeded from Data/cockpit.json
// (embedded): each machine gets the seed's cockpit tabs, info pages (their configuration JSON; an info page's is a
// LayoutDefinition), home gauges and tag tree; the seed's extra tags join the state's tags. Custom pages are made
// by users at run time. The excavation samples (stroke, belt scale and grout counters of each ring) follow from the
// simulation's segments.
using System.Text.Json;

namespace StubBackend.State;

/// <summary>A cockpit tab or info page of a machine; Key names its kind, ConfigJson is kept as the admin wrote it.</summary>
public class CockpitPage
{
    public string Id { get; set; } = "";
    public int MachineId { get; set; }
    public string Key { get; set; } = "";
    public string Title { get; set; } = "";
    public int Version { get; set; } = 1;
    public bool IsActive { get; set; } = true;
    public string ConfigJson { get; set; } = "{}";
}

/// <summary>One gauge of the cockpit home page (the client's GaugeState fields); gauges of one Slot share a place.</summary>
public class HomeGauge
{
    public int MachineId { get; set; }
    public int Slot { get; set; }
    public string Id { get; set; } = "";
    public int SensorId { get; set; }
    public int Label { get; set; }
    public double Minimum { get; set; }
    public double Maximum { get; set; } = 100;
    public string Unit { get; set; } = "";
    public string Format { get; set; } = "F1";
    public bool WarningEnabled { get; set; }
    public double NominalValue { get; set; }
    public double WarningValue { get; set; }
    public bool IsLevelGauge { get; set; }
    public double MinWarningValue { get; set; }
    public double MinAlarmValue { get; set; }
    public double MaxWarningValue { get; set; }
    public double MaxAlarmValue { get; set; }
}

/// <summary>A group of the custom pages' tag tree (the client's TreeConfiguration).</summary>
public class TagTreeGroup
{
    public int Id { get; set; }
    public int TextApp { get; set; }
    public string Description { get; set; } = "";
    public List<int> TagIds { get; set; } = [];
}

/// <summary>A user's custom cockpit page on one machine; Version grows with each save.</summary>
public class CockpitCustomPage
{
    public string Id { get; set; } = "";
    public int UserId { get; set; }
    public string MachineCode { get; set; } = "";
    public string Name { get; set; } = "";
    public int Version { get; set; } = 1;
    public List<CustomPageSection> Sections { get; set; } = [];
}

public class CustomPageSection
{
    public string Title { get; set; } = "";
    public bool Visible { get; set; } = true;
    public int GridRow { get; set; }
    public int GridColumn { get; set; }
    public int GridRowSpan { get; set; } = 1;
    public List<CustomPageItem> Items { get; set; } = [];
}

public class CustomPageItem
{
    public int TagId { get; set; }
}

/// <summary>What the machines' excavation is measured against: shield and segment diameters (m).</summary>
public class ExcavationSetup
{
    public double ShieldDiameter { get; set; }
    public double SegmentDiameter { get; set; }
    /// <summary>Stroke (mm) the thrust cylinders stand at after their reset.</summary>
    public double StrokeStart { get; set; }
}

/// <summary>The content of Data/cockpit.json.</summary>
public class CockpitSeed
{
    public List<Tag> Tags { get; set; } = [];
    public List<CockpitPageSeed> Tabs { get; set; } = [];
    public List<CockpitPageSeed> InfoPages { get; set; } = [];
    public List<HomeGauge> Gauges { get; set; } = [];
    public List<TagTreeGroup> TagTree { get; set; } = [];
    public ExcavationSetup Excavation { get; set; } = new();
}

public class CockpitPageSeed
{
    public string Key { get; set; } = "";
    public string Title { get; set; } = "";
    public JsonElement Config { get; set; }
}

/// <summary>One minute of a ring's excavation: ring, thrust cylinder stroke (mm), a counter (m³) and the theoretical value.</summary>
public sealed record ExcavationSample(DateTimeOffset Time, int Ring, double StrokeAbsolute, double Volume, double Theoretical);

public sealed class CockpitState
{
    private CockpitState(CockpitSeed seed, IEnumerable<Machine> machines)
    {
        Excavation = seed.Excavation;
        foreach (var machine in machines)
        {
            Tabs.AddRange(seed.Tabs.Select((t, i) => Page(machine, "tab", i, t)));
            InfoPages.AddRange(seed.InfoPages.Select((p, i) => Page(machine, "info", i, p)));
            Gauges.AddRange(seed.Gauges.Select(g => Copy(g, machine.Id)));
            TagTree[machine.Id] = seed.TagTree;
        }
    }

    public List<CockpitPage> Tabs { get; } = [];
    public List<CockpitPage> InfoPages { get; } = [];
    public List<HomeGauge> Gauges { get; } = [];
    /// <summary>The tag tree by machine id.</summary>
    public Dictionary<int, List<TagTreeGroup>> TagTree { get; } = [];
    public List<CockpitCustomPage> CustomPages { get; } = [];
    public ExcavationSetup Excavation { get; }

    /// <summary>Reads Data/cockpit.json and adds its tags to <paramref name="tags"/>.</summary>
    public static CockpitState Load(IEnumerable<Machine> machines, Dictionary<int, Tag> tags)
    {
        using var stream = typeof(CockpitState).Assembly.GetManifestResourceStream("StubBackend.cockpit.json")
            ?? throw new InvalidOperationException("cockpit.json is not embedded");
        var seed = JsonSerializer.Deserialize<CockpitSeed>(stream, new JsonSerializerOptions(JsonSerializerDefaults.Web))
            ?? throw new InvalidOperationException("cockpit.json is empty");
        foreach (var tag in seed.Tags) tags[tag.Id] = tag;
        return new CockpitState(seed, machines);
    }

    private static CockpitPage Page(Machine machine, string kind, int index, CockpitPageSeed seed) => new()
    {
        Id = $"{kind}-{machine.Id}-{index + 1}",
        MachineId = machine.Id,
        Key = seed.Key,
        Title = seed.Title,
        ConfigJson = seed.Config.ValueKind == JsonValueKind.Undefined ? "{}" : seed.Config.GetRawText()
    };

    private static HomeGauge Copy(HomeGauge g, int machineId)
    {
        var copy = JsonSerializer.Deserialize<HomeGauge>(JsonSerializer.Serialize(g))!;
        copy.MachineId = machineId;
        return copy;
    }

    /// <summary>Theoretical excavation (m³) of one ring: the shield's cross-section times the ring length.</summary>
    public double RingVolume(Machine machine) => Math.PI / 4 * Excavation.ShieldDiameter * Excavation.ShieldDiameter * machine.RingLength;

    /// <summary>Theoretical grout (m³) of one ring: the annular gap between shield and segments times the ring length.</summary>
    public double RingGroutVolume(Machine machine) =>
        Math.PI / 4 * (Excavation.ShieldDiameter * Excavation.ShieldDiameter - Excavation.SegmentDiameter * Excavation.SegmentDiameter) * machine.RingLength;

    /// <summary>
    /// The minute samples of the last <paramref name="rings"/> rings up to now (the current one included). The
    /// counter is belt scale 1 or 2 (m³ of muck) or, for <paramref name="counter"/> "grout", the injected grout;
    /// it starts at 0 with each ring and grows with the advance by a factor that differs per ring and counter.
    /// While the ring is built the cylinders stand reset at StrokeStart.
    /// </summary>
    public List<ExcavationSample> Samples(Simulation simulation, Machine machine, DateTimeOffset now, int rings, string counter)
    {
        var result = new List<ExcavationSample>();
        if (simulation.SegmentAt(machine, now) is not { } current) return result;
        var firstRing = current.Ring - rings + 1;
        var from = now;
        while (from > simulation.Start && simulation.SegmentAt(machine, from - Simulation.Step) is { } s && s.Ring >= firstRing) from = s.Start;

        var full = counter == "grout" ? RingGroutVolume(machine) : RingVolume(machine);
        foreach (var time in simulation.SampleTimes(from, now.AddTicks(1)))
        {
            if (simulation.SegmentAt(machine, time) is not { Mode: not MachineMode.NoData } segment) continue;
            var ringStart = machine.StartChainage + (segment.Ring - machine.StartRing) * machine.RingLength;
            var chainage = segment.EndChainage > segment.StartChainage && segment.End > segment.Start
                ? segment.StartChainage + (segment.EndChainage - segment.StartChainage) * ((time - segment.Start) / (segment.End - segment.Start))
                : segment.StartChainage;
            var share = machine.RingLength > 0 ? Math.Clamp((chainage - ringStart) / machine.RingLength, 0, 1) : 0;
            var stroke = segment.Mode == MachineMode.RingBuilding ? Excavation.StrokeStart : Excavation.StrokeStart + share * machine.RingLength * 1000;
            result.Add(new ExcavationSample(time, segment.Ring, Math.Round(stroke, 1),
                Math.Round(full * share * Factor(machine, segment.Ring, counter), 3), Math.Round(full * share, 3)));
        }
        return result;
    }

    /// <summary>How much a counter reads over the theoretical value in one ring: between 0.9 and 1.14.</summary>
    private static double Factor(Machine machine, int ring, string counter)
    {
        var seed = ring * 31 + machine.Id * 17 + counter.Length * 7 + (counter == "belt2" ? 5 : 0);
        return 0.9 + (seed * 2654435761L % 1000 + 1000) % 1000 / 1000.0 * 0.24;
    }
}
