/*
 * Two enums record whether advance data is valid and, if not, the reason. Both are stored in JSON
 * by member name.
 */
using System.Text.Json;

namespace SellaTra.Presentation.Models.Cockpit;

/// <summary>
/// Members are written and read by name, so renaming one changes the JSON text, while reordering
/// members leaves it unchanged.
/// </summary>
[System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
public enum AdvanceDataQualityStatus
{
    Valid,
    NoCorrectData
}

[System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
public enum AdvanceDataQualityReason
{
    MissingRingNumber,
    AffectedByMissingRingNumber,
    NonSequentialRingNumber,
    RingNumberDecreased,
    MissingReset,
    IncompleteReset,
    ResetSpreadExceeded,
    DuplicateReset,
    AmbiguousReset,
    MissingStrokeSamples,
    InvalidStrokeValue,
    MissingAdvanceActiveData,
    ResetBeforeMinimumLength,
    MissingRingLength,
    InvalidRingLength,
    MissingMaterialDensity,
    InvalidMaterialDensity,
    MissingCounterSamples
}
