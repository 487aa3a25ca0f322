using Avalonia.Input;

namespace SellaTra.Presentation.Models.Cockpit;

/// <summary>
/// Drag data of the custom cockpit page editor: a tag id dragged from the tag tree, and a row
/// being reordered (its payload stays in the view; the data only marks the drag).
/// </summary>
public static class CockpitDragFormats
{
    public static readonly DataFormat<string> TagId = DataFormat.CreateStringApplicationFormat("SellaTra.Cockpit.TagId");

    public static readonly DataFormat<string> SensorReorder = DataFormat.CreateStringApplicationFormat("SellaTra.Cockpit.SensorReorder");
}
