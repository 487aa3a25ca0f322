/*
 * Exercises GraphViewModel rules on a graph of two tags: thrust force in kN on the left axis, and
 * advance speed in mm/min mapped to the right axis. Reference lines become chart sections, Y axes
 * take their names from tag units until given a custom name, and CsvExportService merges several
 * loaded graphs into one semicolon-separated file keyed by timestamp. Each test builds its own
 * graphs, so no graph state is shared between tests.
 */
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.Logging.Abstractions;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Charts;
using SellaTra.Presentation.Models.Dashboard;
using SellaTra.Presentation.Models.Tags;
using SellaTra.Presentation.ViewModels.Dashboard;

namespace SellaTra.Tests.Dashboard;

/// <summary>
/// How a custom graph draws its reference lines and Y axes, and how its series go to CSV.
/// </summary>
public class CustomTabGraphRuleTests
{
    /// <summary>
    /// Tag lookup handed to every graph; an id not in it resolves to null through
    /// GetValueOrDefault.
    /// </summary>
    private static readonly Dictionary<int, SelectablePlcDataTag> Tags = new()
    {
        [7859] = new SelectablePlcDataTag(new PlcDataTag { TagID = 7859, TagUnit = "kN" }, "Thrust force"),
        [4638] = new SelectablePlcDataTag(new PlcDataTag { TagID = 4638, TagUnit = "mm/min" }, "Advance speed"),
    };

    /// <summary>
    /// Only tag 4638 is mapped to the axis id "right", so tag 7859 is expected on the first axis,
    /// which is named kN.
    /// </summary>
    private static GraphViewModel Graph() => new(
        new GraphConfiguration { TagIds = [7859, 4638], TagAxisIds = { [4638] = "right" } },
        Fake<IDashboardService>.With(new()),
        id => Tags.GetValueOrDefault(id),
        NullLogger.Instance);

    [AvaloniaFact]
    public void AReferenceLineIsDrawnAtItsValueOnItsAxisWhileEnabled()
    {
        var graph = Graph();
        graph.AddReferenceLine();
        var line = graph.ReferenceLines[0];

        line.Axis = "right";
        line.Value = 12;
        var section = Assert.Single(graph.Sections);
        // ScalesYAt 1 is the index of the right axis. Yi and Yj both equal the value, so the
        // section is a line rather than a band.
        Assert.Equal((1, 12d, 12d), (section.ScalesYAt, section.Yi!.Value, section.Yj!.Value));

        // Disabling the line drops its section. Re-enabling it before removal shows that removing
        // the line also drops the section of an enabled line.
        line.IsEnabled = false;
        Assert.Empty(graph.Sections);
        line.IsEnabled = true;
        graph.RemoveReferenceLineCommand.Execute(line);
        Assert.Empty(graph.Sections);
    }

    [AvaloniaFact]
    public void YAxesAreNamedAfterTheirTagsUnitsUnlessNamedAndTakeTheirLimitsAtOnce()
    {
        var graph = Graph();
        Assert.Equal(["kN", "mm/min"], graph.ChartYAxes.Select(a => a.Name));

        var right = graph.YAxes.Single(a => a.Id == "right");
        // MaxLimit reaches the chart axis at once, while the custom name only shows after
        // ApplySettings.
        right.MaxLimit = 50;
        right.CustomName = "Speed";
        Assert.Equal(50, graph.ChartYAxes[1].MaxLimit);
        graph.ApplySettings();
        Assert.Equal("Speed", graph.ChartYAxes[1].Name);

        // StoreSettings writes the axis back into the configuration, where the right axis is
        // recorded with position End.
        graph.StoreSettings();
        var stored = graph.Configuration.AxisConfigurations.Single(a => a.Id == "right");
        Assert.Equal(("End", 50d, "Speed"), (stored.Position, stored.MaxLimit!.Value, stored.CustomName));
    }

    [AvaloniaFact]
    public async Task TheCsvExportMergesTheSeriesOfTheGraphsByTimestamp()
    {
        var start = new DateTime(2026, 3, 2, 8, 0, 0);
        async Task<GraphViewModel> Loaded(int tagId, params (int Minute, double Value)[] points)
        {
            var history = points.Select(p => new ChartDataPoint(new DateTimeOffset(start.AddMinutes(p.Minute)), p.Value));
            var graph = new GraphViewModel(new GraphConfiguration { TagIds = [tagId] },
                Fake<IDashboardService>.With(new() { ["GetTagHistoryWithAdaptiveLODAsync"] = Task.FromResult(history) }),
                id => Tags.GetValueOrDefault(id), NullLogger.Instance);
            // The hour-long shared range covers all three minutes of points.
            graph.ApplySharedDateRange(start, start.AddHours(1));
            await graph.LoadDataAsync();
            return graph;
        }

        var path = Path.GetTempFileName();
        await new CsvExportService(NullLogger<CsvExportService>.Instance)
            .ExportCustomTabGraphsAsync([await Loaded(7859, (0, 1.5), (1, 2)), await Loaded(4638, (1, 40), (2, 42))], path);

        // Worked merge: minute 0 has only thrust, so the speed field is blank after 1.5. Minute 1
        // has both values, 2 and 40. Minute 2 has only speed, so its thrust field is empty before
        // 42. Columns follow the order of the graphs passed in.
        Assert.Equal(
            ["Datetime;Thrust force;Advance speed", "2026-03-02 08:00:00;1.5;", "2026-03-02 08:01:00;2;40", "2026-03-02 08:02:00;;42"],
            File.ReadAllLines(path));
    }
}
