/*
 * Short-backed enumerations for maintenance task results, observation scopes, attachment states,
 * task sources and frequency kinds; the first three mirror the database enum types named in their
 * summaries.
 */
#nullable enable

using System.Text.Json.Serialization;

namespace SellaTra.Data.DTOs;

/// <summary>メンテナンス結果（DB <c>maintenance_task_status</c>）。</summary>
public enum MaintenanceTaskStatus : short
{
    /// <summary>
    /// Zero is the enum default, so an unset status reads as Open.
    /// </summary>
    Open = 0,
    Ok = 1,
    ActionAndOk = 2,
    Faulty = 3,
}

/// <summary>観察の所属次元（<c>maintenance_observation_scope</c>）。</summary>
public enum MaintenanceObservationScope : short
{
    Assembly = 0,
    Part = 1,
    Task = 2,
}

/// <summary>添付の公開状態（<c>maintenance_attachment_state</c>）。</summary>
public enum MaintenanceAttachmentState : short
{
    /// <summary>
    /// Unset attachments default to PendingUpload.
    /// </summary>
    PendingUpload = 0,
    Active = 1,
}

public enum MaintenanceTaskSourceType : short
{
    Manual = 0,
    Manufacturer = 1,
    SensorGenerated = 2,
    Imported = 3,
    Other = 4
}

/// <summary>
/// Explicit numbers keep each member's value fixed if members are reordered.
/// </summary>
public enum MaintenanceFrequencyType : short
{
    Daily = 0,
    Weekly = 1,
    Monthly = 2,
    ChainageBased = 3,
    OperatingHoursBased = 4,
    SensorBased = 5,
    OneTime = 6,
    Manual = 7
}
