namespace SellaTra.Presentation.Models.Api;

/// <summary>
/// One mode stretch of the backend's timeline. Type names the SegmentType it counts as, or is null
/// for a mode that is none (a standstill); Mode is the mode's display name. Ring and chainage are
/// null where unknown.
/// </summary>
public record TimelineSegmentDto(
    string? Type,
    string? Mode,
    DateTimeOffset Start,
    DateTimeOffset End,
    int? Ring,
    double? StartChainage,
    double? EndChainage);
