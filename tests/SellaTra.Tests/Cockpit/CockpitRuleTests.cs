/*
 * Unit checks of cockpit rules that need no backend. They cover which brush a gauge value gets
 * against its warning and alarm limits, how rows move within and between custom sections, how
 * LayoutJson reads and writes nested layouts, and how ExcavationHistory groups samples into rings
 * and flags data problems.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using SellaTra.Presentation.Models.Cockpit;

namespace SellaTra.Tests.Cockpit;

/// <summary>Gauge limit colours, section row moves, the layout JSON and the excavation data checks.</summary>
public class CockpitRuleTests
{
    /// <summary>
    /// 70 gives a warning, so reaching the max warning limit counts. 86 passes 85 for an alarm. 1.7
    /// is under the min warning of 1.8 only, while 1.5 is also under the min alarm of 1.6, and 50
    /// keeps the normal ValueColor.
    /// </summary>
    [Theory]
    [InlineData(50, "value")]
    [InlineData(70, "warning")]
    [InlineData(86, "alarm")]
    [InlineData(1.7, "warning")]
    [InlineData(1.5, "alarm")]
    public void AGaugeValueTakesTheColourOfTheLimitItPasses(double value, string expected)
    {
        var gauge = new GaugeState { Minimum = 0, Maximum = 100, MinAlarmValue = 1.6, MinWarningValue = 1.8, MaxWarningValue = 70, MaxAlarmValue = 85, Value = value };
        // The brushes are compared by reference, so the expected brush must be the same shared
        // instance.
        var brush = expected switch { "alarm" => GaugeState.AlarmBrush, "warning" => GaugeState.WarningBrush, _ => gauge.ValueColor };
        Assert.Same(brush, gauge.ValueBrush);
    }

    [AvaloniaFact]
    public void LimitsLeftAtZeroAreOffAndTheValueBrushNotifies()
    {
        // With every limit left at 0 no limit applies, so 0 and 99 both keep ValueColor, yet
        // setting Value must still raise PropertyChanged for ValueBrush.
        var gauge = new GaugeState { Minimum = 0, Maximum = 100 };
        var changed = new List<string?>();
        gauge.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        gauge.Value = 0;
        gauge.Value = 99;
        Assert.Same(gauge.ValueColor, gauge.ValueBrush);
        Assert.Contains(nameof(GaugeState.ValueBrush), changed);
    }

    /// <summary>
    /// Builds a section of numeric rows for the given tags and keeps the original item list, so
    /// rows can still be addressed after they move.
    /// </summary>
    private static (CustomSectionVm Section, List<SensorItemVm> Items) Section(params int[] tags)
    {
        var section = new CustomSectionVm();
        foreach (var tag in tags) section.Items.Add(new NumericSensorItemVm(tag, $"Tag {tag}", ""));
        return (section, section.Items.ToList());
    }

    [AvaloniaFact]
    public void MovingARowCountsTheInsertPositionBeforeItLeavesItsPlace()
    {
        var (section, items) = Section(1, 2, 3, 4);
        // The target index counts positions before the row leaves its place: tag 1 moved from 0 to
        // 3 lands before tag 4, giving 2, 3, 1, 4.
        section.MoveItem(items[0], 3);
        Assert.Equal([2, 3, 1, 4], section.Items.Select(i => i.TagId));
        // An index equal to Count moves the row to the end.
        section.MoveItem(items[0], section.Items.Count);
        Assert.Equal([2, 3, 4, 1], section.Items.Select(i => i.TagId));
        // Up on the first row and down on the last row change nothing.
        section.MoveItemUpCommand.Execute(items[1]);
        section.MoveItemDownCommand.Execute(items[0]);
        Assert.Equal([2, 3, 4, 1], section.Items.Select(i => i.TagId));
        // Moving tag 4 up gives 2, 4, 3, 1, and then moving tag 2 down gives 4, 2, 3, 1.
        section.MoveItemUpCommand.Execute(items[3]);
        section.MoveItemDownCommand.Execute(items[1]);
        Assert.Equal([4, 2, 3, 1], section.Items.Select(i => i.TagId));
    }

    [AvaloniaFact]
    public void ARowMovedToAnotherSectionTakesItAsParentAndFirstAndLastFollow()
    {
        var (from, items) = Section(1, 2);
        var (to, _) = Section(3);
        // A plain Remove and Insert on the collections must still update ParentSection, IsFirst
        // and IsLast in both sections.
        from.Items.Remove(items[1]);
        to.Items.Insert(0, items[1]);
        Assert.Same(to, items[1].ParentSection);
        Assert.True(items[1].IsFirst && !items[1].IsLast && !to.Items[1].IsFirst && to.Items[1].IsLast);
        Assert.True(items[0].IsFirst && items[0].IsLast);
    }

    [AvaloniaFact]
    public void ALayoutReadsNestedLayoutsAndControlsByTheirTypeAndWritesBackTheSame()
    {
        // Controls sit at two depths, one control has no itemType, and only the root carries
        // metadata.
        const string json = """
            { "id": "root", "type": "Layout", "layoutType": "Grid", "metadata": { "rollMaximum": 20 },
              "children": [
                { "id": "label", "type": "Control", "field": { "itemType": "StaticText", "staticText": "Roll" } },
                { "id": "inner", "type": "Layout", "layoutType": "Horizontal", "gridPosition": { "row": 1 },
                  "children": [ { "id": "Roll", "type": "Control", "field": { "sensorId": 80, "unit": "mm/m" } },
                                { "id": "pump", "type": "Control", "field": { "itemType": "StatusIndicator", "sensorId": 200 } } ] } ] }
            """;
        var layout = LayoutJson.Parse(json)!;
        var inner = Assert.IsType<LayoutDefinition>(layout.Children[1]);
        Assert.Equal((LayoutType.Horizontal, 1), (inner.LayoutType, inner.GridPosition.Row));
        Assert.Equal(SensorItemType.StaticText, Assert.IsType<LayoutControlElement>(layout.Children[0]).Field.ItemType);
        // SensorIds collects IDs in document order through the nested layout, 80 then 200; the
        // static text has none.
        Assert.Equal([80, 200], LayoutJson.SensorIds(layout));
        Assert.Equal(20, LayoutJson.Number(layout, "rollMaximum"));
        // A metadata key that is absent gives null, not 0.
        Assert.Null(LayoutJson.Number(layout, "rollMinimum"));

        // The round trip of writing and parsing again keeps the control order and the field
        // values.
        var again = LayoutJson.Parse(LayoutJson.Write(layout))!;
        Assert.Equal(["label", "Roll", "pump"], LayoutJson.Controls(again).Select(c => c.Id));
        Assert.Equal("mm/m", LayoutJson.Controls(again).Single(c => c.Id == "Roll").Field.Unit);
    }

    /// <summary>
    /// A sample at the given minute, with an optional ring number, stroke and counter; the last
    /// field is always null here.
    /// </summary>
    private static ExcavationHistory.Sample S(int minute, int? ring, double? stroke, double? counter) =>
        new(new DateTime(2025, 1, 1).AddMinutes(minute), ring, stroke, counter, null);

    [AvaloniaFact]
    public void RingsAreCheckedForRingNumbersStrokesAndCounters()
    {
        // In ring 10 the counter climbs from 0 to 45, giving volume 45, and the stroke runs from
        // 150 to 1650, giving start 150 and length 1500. The ring-less sample at minute 3 flags
        // ring 10 and affects ring 11. Ring 13 skips 12 and has no stroke, and ring 12 then goes
        // backwards and has no counter.
        var rings = ExcavationHistory.Rings(
        [
            S(0, 10, 150, 0), S(1, 10, 900, 20), S(2, 10, 1650, 45),
            S(3, null, 150, 0), S(4, 11, 600, 15),
            S(5, 13, null, 2),
            S(6, 12, 150, null)
        ]);

        Assert.Equal([10, 11, 13, 12], rings.Select(r => r.Ring));
        Assert.Equal((45.0, 150.0, 1500.0), (rings[0].Volume, rings[0].StrokeStart!.Value, rings[0].StrokeLength!.Value));
        Assert.Equal([AdvanceDataQualityReason.MissingRingNumber], rings[0].Reasons);
        Assert.Equal([AdvanceDataQualityReason.AffectedByMissingRingNumber], rings[1].Reasons);
        Assert.Equal([AdvanceDataQualityReason.NonSequentialRingNumber, AdvanceDataQualityReason.MissingStrokeSamples], rings[2].Reasons);
        Assert.Equal([AdvanceDataQualityReason.RingNumberDecreased, AdvanceDataQualityReason.MissingCounterSamples], rings[3].Reasons);
        // Missing counter samples leave ring 12 with status NoCorrectData.
        Assert.Equal(AdvanceDataQualityStatus.NoCorrectData, rings[3].Status);
    }
}
