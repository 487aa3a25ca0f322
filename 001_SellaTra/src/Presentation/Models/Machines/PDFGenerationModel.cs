using System;
using static System.Net.Mime.MediaTypeNames;

namespace SellaTra.Presentation.Models.Machines;

/// <summary>
/// Only RingBuildingTime is nullable, so that one average may be absent.
/// </summary>
public record AverageValues(
    double ProgressPerDay,
    double Rings,
    double? RingBuildingTime,
    double AdvanceSpeed,
    double Penetration,
    double ThrustForce,
    double Torque,
    double ChRotation,
    double Pressure
);

public record DateRange(DateTime From, DateTime To);
