/*
 * Immutable record pairing a Mode string with a DateTimeOffset Since timestamp.
 */
using System;

namespace SellaTra.Presentation.Models.Api;

public record MachineStatusDto(string Mode, DateTimeOffset Since);
