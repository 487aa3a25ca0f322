// Stand-in for the client's HTTP backend: the plain model classes of its in-memory state (read from
// Data/seed.json, then changed by the endpoints). Endpoints map them to the JSON shapes the client reads.
using System.Text.Json;

namespace StubBackend.State;

public class Project
{
    public int Id { get; set; }
    public string ProjectCode { get; set; } = "";
    public string Name { get; set; } = "";
    /// <summary>Codes of the project's active features (the client's ApplicationFeature names); all unless the seed says otherwise.</summary>
    public List<string> Features { get; set; } = ["Dashboard", "Cockpit", "Diagnosis", "Maintenance", "RemoteService"];
    public string? Description { get; set; }
    public bool IsActive { get; set; } = true;
}

/// <summary>The fields of the client's MachineConfigDto (its tagConfiguration is sent as an empty object).</summary>
public class Machine
{
    public int Id { get; set; }
    public string MachineCode { get; set; } = "";
    public int Type { get; set; }
    public int ProjectId { get; set; }
    public string? Description { get; set; }
    public string? DisplayName { get; set; }
    public bool IsActive { get; set; }
    public int RingTotal { get; set; }
    public double RingLength { get; set; }
    public double TunnelLength { get; set; }
    public string? MachineTypeName { get; set; }
    /// <summary>Chainage (m) at ring 0 of the simulation.</summary>
    public double StartChainage { get; set; }
    /// <summary>Ring number at the start of the simulated window.</summary>
    public int StartRing { get; set; }
    /// <summary>Feature codes (ApplicationFeature names) this machine does not offer.</summary>
    public List<string> DisabledFeatures { get; set; } = [];
}

public class User
{
    public int Id { get; set; }
    public string Email { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string? CompanyName { get; set; }
    public List<int> ProjectIds { get; set; } = [];
    public bool IsActive { get; set; } = true;
    /// <summary>"Admin" may use the admin API (api/admin/...); everyone else is refused there.</summary>
    public string Role { get; set; } = "User";
    /// <summary>The user's role in each assigned project (ProjectIds); "User" where none is set.</summary>
    public Dictionary<int, string> ProjectRoles { get; set; } = [];
    /// <summary>Per project: the feature codes denied to this user although the project has them active.</summary>
    public Dictionary<int, List<string>> DeniedFeatures { get; set; } = [];
}

/// <summary>One entry of the feature catalog; Code is an ApplicationFeature name of the client.</summary>
public class FeatureDefinition
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Description { get; set; }
}

/// <summary>
/// One tag, the same ids on every machine. Kind: "plc", "io", "alert", "error", "release". DataType: "double",
/// "int", "bool". Signal says how Simulation computes its value: "wave" (Base + Amplitude * sine of PeriodMinutes,
/// zero outside advance when AdvanceOnly), "toggle" (bool flipping every PeriodMinutes), "mode" (machine mode
/// number), "ring" (ring number), "chainage" (m), "threshold" (bool: SourceTagId's value above (IsGreater) or below
/// Threshold).
/// </summary>
public class Tag
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public string Unit { get; set; } = "";
    public string Kind { get; set; } = "plc";
    public string DataType { get; set; } = "double";
    public string PlcSource { get; set; } = "PLC1";
    public string Signal { get; set; } = "wave";
    public double Base { get; set; }
    public double Amplitude { get; set; }
    public double PeriodMinutes { get; set; } = 60;
    public bool AdvanceOnly { get; set; }
    public int? SourceTagId { get; set; }
    public double Threshold { get; set; }
    public bool IsGreater { get; set; } = true;
    public bool IsWarning { get; set; }
    public string? ReferenceId { get; set; }
}

public class Shift
{
    public string Id { get; set; } = "";
    public TimeSpan StartTime { get; set; }
    public TimeSpan EndTime { get; set; }
    public string DisplayName { get; set; } = "";
}

public class AverageValueItem
{
    public string Icon { get; set; } = "";
    public string Title { get; set; } = "";
    public string Unit { get; set; } = "";
    /// <summary>Progress, RingsPerDay, RingBuildingTime, Separator or TagBasedMetric.</summary>
    public string Type { get; set; } = "";
    public int? TagId { get; set; }
}

public class DashboardConfig
{
    public List<string> Tabs { get; set; } = [];
    public List<AverageValueItem> AverageValueItems { get; set; } = [];
    public bool AllowCustomTabs { get; set; }
}

public class ProductionCharts
{
    public List<int> Chart1 { get; set; } = [];
    public List<int> Chart2 { get; set; } = [];
}

/// <summary>A user's custom dashboard tab on one machine; the graphs are kept as the client sent them.</summary>
public class CustomTab
{
    public string Id { get; set; } = "";
    public int UserId { get; set; }
    public string MachineCode { get; set; } = "";
    public string Title { get; set; } = "";
    public bool IsActive { get; set; } = true;
    public JsonElement Graphs { get; set; }
}

public class SharedTemplate
{
    public int Id { get; set; }
    public string MachineCode { get; set; } = "";
    public int SenderUserId { get; set; }
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public List<int> RecipientUserIds { get; set; } = [];
    public HashSet<int> AcceptedBy { get; set; } = [];
    public DateTimeOffset CreatedAt { get; set; }
    /// <summary>Copy of the shared tab at share time.</summary>
    public CustomTab Tab { get; set; } = new();
}

public class MaintenancePerson
{
    public int Id { get; set; }
    public string DisplayName { get; set; } = "";
}

public class MaintenanceTranslation
{
    public int Id { get; set; }
    public string En { get; set; } = "";
    public string? It { get; set; }
    public string? De { get; set; }
    public string? Es { get; set; }
    public string? Fr { get; set; }
    public string? No { get; set; }
}

public class MaintenanceTaskDefinition
{
    public int Id { get; set; }
    public int AssemblyId { get; set; }
    public int AssemblyNameTranslationId { get; set; }
    public int AssemblySortOrder { get; set; }
    public int PartId { get; set; }
    public int PartNameTranslationId { get; set; }
    public int PartSortOrder { get; set; }
    public int SortOrder { get; set; }
    public int InstructionTranslationId { get; set; }
    public bool RequiresMeasuredValue { get; set; }
}

/// <summary>
/// When a task definition falls due. FrequencyType as the client numbers it (0 Daily, 1 Weekly, 2 Monthly,
/// 7 Manual); Day is the weekday (0 = Sunday) for Weekly and the day of the month for Monthly.
/// </summary>
public class MaintenanceSchedule
{
    public int Id { get; set; }
    public int TaskDefinitionId { get; set; }
    public int FrequencyType { get; set; }
    public int Day { get; set; }
}

public class MaintenanceStatusChange
{
    public int Id { get; set; }
    public int Status { get; set; }
    public string? Note { get; set; }
    public decimal? MeasuredValue { get; set; }
    public int PerformedByPersonId { get; set; }
    public DateTime PerformedAt { get; set; }
    public int? ObservationId { get; set; }
    public List<MaintenanceAttachment> Attachments { get; set; } = [];
}

/// <summary>A task instance of one machine; Status and FrequencyType as the client numbers them.</summary>
public class MaintenanceTask
{
    public int Id { get; set; }
    public string MachineCode { get; set; } = "";
    public int ScheduleId { get; set; }
    public int TaskDefinitionId { get; set; }
    public int FrequencyType { get; set; }
    public DateOnly DueDate { get; set; }
    /// <summary>The day the task is on the checklist (its due date, or the day it was pulled forward).</summary>
    public DateOnly ListedOn { get; set; }
    public bool IsPulledForward { get; set; }
    public int Status { get; set; }
    public List<MaintenanceStatusChange> StatusChanges { get; set; } = [];
}

/// <summary>Note and photos of a part (Scope 1) or assembly (Scope 0) change.</summary>
public class MaintenanceObservation
{
    public int Id { get; set; }
    public string MachineCode { get; set; } = "";
    public int Scope { get; set; }
    public int Status { get; set; }
    public string? Note { get; set; }
    public int PerformedByPersonId { get; set; }
    public DateTime PerformedAt { get; set; }
    public List<MaintenanceAttachment> Attachments { get; set; } = [];
}

/// <summary>State 0 PendingUpload until the bytes are PUT and the upload completed, then 1 Active.</summary>
public class MaintenanceAttachment
{
    public int Id { get; set; }
    public string FileName { get; set; } = "";
    public string ContentType { get; set; } = "";
    public long ContentLength { get; set; }
    public int State { get; set; }
    public byte[]? Content { get; set; }
}

/// <summary>
/// One release condition of the machines: the IO it releases (a tag of kind "io") and the chain of conditions
/// above it, each with the tag whose state it reads (levels 1-3, optional second tag TagIdF) and the master
/// condition on top. Logic "negative" means the tag must be off for the condition to hold.
/// </summary>
public class ReleaseCondition
{
    public int IoTagId { get; set; }
    public string DigitalIo { get; set; } = "";
    public string IoLogic { get; set; } = "";
    public string WithDelay { get; set; } = "";
    public bool SafetyCircuit { get; set; }
    public string PlcAddress { get; set; } = "";
    public bool IsBypassed { get; set; }
    public int MasterConditionId { get; set; }
    public string MasterCondition { get; set; } = "";
    /// <summary>Levels 1, 2, 3 in that order (fewer when the chain is shorter).</summary>
    public List<ReleaseLevel> Levels { get; set; } = [];
}

public class ReleaseLevel
{
    public int ConditionId { get; set; }
    public string Condition { get; set; } = "";
    public int TagId { get; set; }
    public string TagLogic { get; set; } = "";
    public string Formula { get; set; } = "";
    public int? TagIdF { get; set; }
}

/// <summary>The content of Data/seed.json.</summary>
public class Seed
{
    public List<Project> Projects { get; set; } = [];
    public List<Machine> Machines { get; set; } = [];
    public List<User> Users { get; set; } = [];
    public List<FeatureDefinition> FeatureCatalog { get; set; } = [];
    public List<Tag> Tags { get; set; } = [];
    public List<Shift> Shifts { get; set; } = [];
    public DashboardConfig Dashboard { get; set; } = new();
    public ProductionCharts ProductionCharts { get; set; } = new();
    public List<MaintenancePerson> MaintenancePersons { get; set; } = [];
    public List<MaintenanceTranslation> MaintenanceTranslations { get; set; } = [];
    public List<MaintenanceTaskDefinition> MaintenanceTaskDefinitions { get; set; } = [];
    public List<MaintenanceSchedule> MaintenanceSchedules { get; set; } = [];
    public List<ReleaseCondition> ReleaseConditions { get; set; } = [];
}
