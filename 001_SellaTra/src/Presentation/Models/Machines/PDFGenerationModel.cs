using System;
using static System.Net.Mime.MediaTypeNames;

namespace SellaTra.Presentation.Models.Machines;

/// <summary>
/// Only AverageRingBuildingTimeMinutes is nullable, so that one average may be absent.
/// </summary>
public record AverageValues(
    double RingBuilding,
    double RingsPerDay,
    double? AverageRingBuildingTimeMinutes,
    double AdvanceSpeed,
    double Penetration,
    double ThrustForce,
    double Torque,
    double ChRotation,
    double Pressure
);

public record DateRange(DateTime From, DateTime To);
