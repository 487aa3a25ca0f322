using LiveChartsCore.Kernel;

namespace SellaTra.Presentation.Models.Charts;

/// <summary>
/// A chart point carrying the machine state at its time for tooltips. It maps itself for
/// LiveCharts: X is DateTime.Ticks, Y is Value; a null Value is an empty coordinate, so a series
/// with null splitting leaves a gap there.
/// </summary>
public class CustomDataPoint : IChartEntity
{
    public CustomDataPoint(DateTime dateTime, double? value, int ringNumber, double tunnelmeter, string currentMode)
    {
        DateTime = dateTime;
        Value = value;
        RingNumber = ringNumber;
        Tunnelmeter = tunnelmeter;
        CurrentMode = currentMode;
        MetaData = new ChartEntityMetaData();
        Coordinate = value is null ? Coordinate.Empty : new Coordinate(dateTime.Ticks, value.Value);
    }

    public DateTime DateTime { get; }

    public double? Value { get; }

    /// <summary>
    /// 0 when unknown.
    /// </summary>
    public int RingNumber { get; }

    /// <summary>
    /// Chainage in metres; 0 when unknown.
    /// </summary>
    public double Tunnelmeter { get; }

    public string CurrentMode { get; }

    /// <inheritdoc/>
    public ChartEntityMetaData? MetaData { get; set; }

    /// <inheritdoc/>
    public Coordinate Coordinate { get; set; }
}
