namespace SellaTra.Presentation.Models.Machines;

/// <summary>
/// The dashboard filter bar at one moment. The period starts at DateRange.From.Date +
/// TimeRange.From and ends at DateRange.To.Date + TimeRange.To.
/// </summary>
public record FilterData(
    TBM Machine,
    DateRange DateRange,
    ShiftInfo Shift,
    TimeRange TimeRange,
    int FromRings,
    int ToRings,
    double FromChainage,
    double ToChainage,
    int FromStrokes,
    int ToStrokes
);
