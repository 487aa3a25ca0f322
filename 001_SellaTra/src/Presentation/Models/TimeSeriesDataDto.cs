namespace SellaTra.Presentation.Models;

/// <summary>
/// Latest value of one sensor as the backend sends it. DataType ("bool", "int", "double") says
/// which value slot is filled.
/// </summary>
public class TimeSeriesDataDto
{
    public long Id { get; set; }

    public int SensorId { get; set; }

    public string ServerName { get; set; } = string.Empty;

    public string MachineCode { get; set; } = string.Empty;

    public string PlcSource { get; set; } = string.Empty;

    public SensorType SensorType { get; set; }

    public string? DataType { get; set; }

    public double? ValueNumeric { get; set; }

    public bool? ValueBoolean { get; set; }

    public int? ValueInteger { get; set; }

    public DateTimeOffset Timestamp { get; set; }
}
