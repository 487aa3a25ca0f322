/*
 * Plain mutable data holders: three raw sample types each carry a timestamp, an optional ring and
 * optional measured values, while the point result holds a required ring with optional stroke and
 * volume readings.
 */
namespace SellaTra.Presentation.Models.Cockpit;

public class CurrentAdvanceRawSample
{
    public System.DateTime TagTime { get; set; }

    public int? Ring { get; set; }

    public double? StrokeAbsolute { get; set; }

    public double? ActualVolume { get; set; }
}

public class CurrentAdvancePointResult
{
    /// <summary>
    /// Unlike the raw samples, Ring here is not nullable, so it reads 0 when never set.
    /// </summary>
    public int Ring { get; set; }

    public double? Stroke { get; set; }

    public double? ActualVolume { get; set; }

    public double? StrokeAbsolute { get; set; }

    public double? StrokeStart { get; set; }
}

public class ExcavationHistoryRawSample
{
    public System.DateTime TagTime { get; set; }

    public int? Ring { get; set; }

    public double? ActualVolume { get; set; }

    public double? StrokeAbsolute { get; set; }
}

public class GroutHistoryRawSample
{
    public System.DateTime TagTime { get; set; }

    public int? Ring { get; set; }

    public double? ActualVolume { get; set; }

    public double? TheoreticalVolume { get; set; }
}
