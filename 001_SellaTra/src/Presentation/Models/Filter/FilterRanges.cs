namespace SellaTra.Presentation.Models.Filter;

/// <summary>
/// One period of a machine expressed three ways: dates, rings (and strokes) and chainage in
/// metres. Filled from whichever of them the user changed.
/// </summary>
public record FilterRanges(
    DateTime FromDate,
    DateTime ToDate,
    int FromRing,
    int ToRing,
    int FromStroke,
    int ToStroke,
    double FromChainage,
    double ToChainage
);
