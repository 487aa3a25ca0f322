/*
 * Copies chart series and their points, and looks up data points by time. CloneSeries handles
 * step-line and line series of CustomDataPoint, copies their styling and visibility, turns
 * animation off, and gives each clone its own list of copied points through ClonePoint.
 * FindLastStep and FindStepIndex binary-search a time-ordered list for the last point at or before
 * a given time, while FindNearest scans for the closest time. CreateTbmFromDto maps a machine
 * configuration DTO into a TBM.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using SellaTra.Presentation.Models.Charts; // CustomDataPoint
using SellaTra.Presentation.Models.Api;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using SkiaSharp;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.Measure;
using CommunityToolkit.Mvvm.Input;
using SellaTra.Presentation.Models.Configuration;
using SellaTra.Presentation.Models;

namespace SellaTra.Presentation.ViewModels.Dashboard;

/// <summary>
/// Dashboard for Production measurements
/// </summary>
public partial class ProductionViewModel : ViewModelBase
{
    private static ISeries CloneSeries(ISeries source)
    {
        if (source is StepLineSeries<CustomDataPoint> step)
        {
            // Stroke, fill and formatter values are assigned by reference, so the clone shares
            // those objects with the source series.
            var clone = new StepLineSeries<CustomDataPoint>
            {
                Name = step.Name,
                Stroke = step.Stroke,
                Fill = step.Fill,
                ScalesYAt = step.ScalesYAt,
                GeometrySize = step.GeometrySize,
                GeometryFill = step.GeometryFill,
                GeometryStroke = step.GeometryStroke,
                EnableNullSplitting = step.EnableNullSplitting,
                AnimationsSpeed = TimeSpan.Zero,
                IsVisible = step.IsVisible,
                XToolTipLabelFormatter = step.XToolTipLabelFormatter,
                YToolTipLabelFormatter = step.YToolTipLabelFormatter,
            };
            // A null Values becomes an empty list, and each point is rebuilt so that changing the
            // clone's points leaves the source points alone.
            clone.Values = step.Values?.Select(ClonePoint).ToList() ?? new List<CustomDataPoint>();
            return clone;
        }
        if (source is LineSeries<CustomDataPoint> line)
        {
            var clone = new LineSeries<CustomDataPoint>
            {
                Name = line.Name,
                Stroke = line.Stroke,
                Fill = line.Fill,
                ScalesYAt = line.ScalesYAt,
                GeometrySize = line.GeometrySize,
                GeometryFill = line.GeometryFill,
                GeometryStroke = line.GeometryStroke,
                EnableNullSplitting = line.EnableNullSplitting,
                AnimationsSpeed = TimeSpan.Zero,
                IsVisible = line.IsVisible,
                XToolTipLabelFormatter = line.XToolTipLabelFormatter,
                YToolTipLabelFormatter = line.YToolTipLabelFormatter,
            };
            clone.Values = line.Values?.Select(ClonePoint).ToList() ?? new List<CustomDataPoint>();
            return clone;
        }
        // Any series other than the two handled kinds stops the copy with NotSupportedException.
        throw new NotSupportedException($"Series type {source.GetType().Name} is not supported for Production popout.");
    }

    private static CustomDataPoint ClonePoint(CustomDataPoint p)
    {
        return new CustomDataPoint(p.DateTime, p.Value, p.RingNumber, p.Tunnelmeter, p.CurrentMode);
    }

    private CustomDataPoint FindLastStep(IEnumerable<CustomDataPoint> vals, DateTime t)
    {
        // A list that is already an IList is searched as given and is not sorted, so callers must
        // pass it ordered by DateTime; any other sequence is sorted into a new list first.
        IList<CustomDataPoint> valueList = vals is IList<CustomDataPoint> list
            ? list
            : vals.OrderBy(x => x.DateTime).ToList();
        var index = FindStepIndex(valueList, t);
        // A negative index means the list is empty or every point is later than t.
        if (index < 0)
        {
            return null;
        }

        return valueList[index];
    }

    private int FindStepIndex(IList<CustomDataPoint> values, DateTime t)
    {
        // For an empty list hi starts at -1, the loop never runs, and -1 is returned.
        int lo = 0, hi = values.Count - 1;
        long targetTicks = t.Ticks;
        // Example with times 10, 20, 30 and t = 25: mid 1 (20 < 25) sets lo to 2, mid 2 (30 > 25)
        // sets hi to 1, and index 1 (time 20) is returned.
        while (lo <= hi)
        {
            // Computing mid this way keeps lo + hi from overflowing int.
            int mid = lo + (hi - lo) / 2;
            long midTicks = values[mid].DateTime.Ticks;
            if (midTicks == targetTicks)
            {
                return mid;
            }
            if (midTicks < targetTicks)
            {
                lo = mid + 1;
            }
            else
            {
                hi = mid - 1;
            }
        }
        // Return last index with value <= target (hi)
        return hi;
    }

    /// <summary>
    /// A linear scan that accepts unsorted input; the strict comparison keeps the first point found
    /// on a tie, and an empty sequence returns null.
    /// </summary>
    private CustomDataPoint FindNearest(IEnumerable<CustomDataPoint> vals, DateTime t)
    {
        long target = t.Ticks;
        CustomDataPoint best = null;
        long bestDist = long.MaxValue;

        foreach (var v in vals)
        {
            long d = Math.Abs(v.DateTime.Ticks - target);
            if (d < bestDist)
            {
                bestDist = d;
                best = v;
            }
        }
        return best;
    }

    // Build TBM from MachineConfigDto
    private static TBM CreateTbmFromDto(MachineConfigDto dto)
    {
        // Name and DisplayName fall back to MachineCode and then to an empty string, and a missing
        // TagConfiguration becomes a new default instance.
        return new TBM
        {
            Id = dto.Id.ToString(),
            Name = dto.DisplayName ?? dto.MachineCode ?? string.Empty,
            Code = dto.MachineCode ?? string.Empty,
            Type = dto.Type,
            ProjectId = dto.ProjectId.ToString(),
            Description = dto.Description ?? string.Empty,
            DisplayName = dto.DisplayName ?? dto.MachineCode ?? string.Empty,
            IsActive = dto.IsActive,
            RingTotal = dto.RingTotal,
            RingLength = dto.RingLength,
            TunnelLength = dto.TunnelLength,
            MachineTypeName = dto.MachineTypeName,
            TagConfiguration = dto.TagConfiguration ?? new TagConfiguration()
        };
    }
}
