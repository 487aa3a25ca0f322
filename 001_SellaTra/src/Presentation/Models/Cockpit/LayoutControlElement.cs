using System.Text.Json;
using System.Text.Json.Serialization;

namespace SellaTra.Presentation.Models.Cockpit;

/// <summary>
/// A control of a layout: one field (static text, live value or status indicator) in the cell
/// GridPosition of its parent layout.
/// </summary>
public class LayoutControlElement : ILayoutElement
{
    public string Id { get; set; } = string.Empty;
    public ElementType Type { get; set; } = ElementType.Control;
    public GridPosition GridPosition { get; set; } = new();
    public FieldDefinition Field { get; set; } = new();
}

/// <summary>
/// Reads a layout element by its "type": "Control" gives a <see cref="LayoutControlElement"/>,
/// anything else a nested <see cref="LayoutDefinition"/>. Writes the element as its own type.
/// </summary>
public sealed class LayoutElementJsonConverter : JsonConverter<ILayoutElement>
{
    public override ILayoutElement? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using var document = JsonDocument.ParseValue(ref reader);
        var isControl = document.RootElement.EnumerateObject()
            .Any(p => string.Equals(p.Name, "type", StringComparison.OrdinalIgnoreCase)
                      && p.Value.ValueKind == JsonValueKind.String
                      && string.Equals(p.Value.GetString(), nameof(ElementType.Control), StringComparison.OrdinalIgnoreCase));
        return isControl
            ? document.RootElement.Deserialize<LayoutControlElement>(options)
            : document.RootElement.Deserialize<LayoutDefinition>(options);
    }

    public override void Write(Utf8JsonWriter writer, ILayoutElement value, JsonSerializerOptions options) =>
        JsonSerializer.Serialize(writer, value, value.GetType(), options);
}

/// <summary>The JSON of a layout (an info page's configuration): web names, enums by name.</summary>
public static class LayoutJson
{
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() }
    };

    public static LayoutDefinition? Parse(string json) => JsonSerializer.Deserialize<LayoutDefinition>(json, Options);

    public static string Write(LayoutDefinition layout) => JsonSerializer.Serialize(layout, Options);

    /// <summary>Every control of the layout and its nested layouts, in document order.</summary>
    public static IEnumerable<LayoutControlElement> Controls(LayoutDefinition layout) =>
        layout.Children.SelectMany(c => c switch
        {
            LayoutControlElement control => [control],
            LayoutDefinition nested => Controls(nested),
            _ => Enumerable.Empty<LayoutControlElement>()
        });

    /// <summary>The sensors the layout's live fields read.</summary>
    public static IReadOnlyList<int> SensorIds(LayoutDefinition layout) =>
        Controls(layout).Where(c => c.Field.ItemType != SensorItemType.StaticText).Select(c => c.Field.SensorId).Distinct().ToList();

    /// <summary>A number of the layout's Metadata, or null when it is missing or not a number.</summary>
    public static double? Number(LayoutDefinition layout, string key) =>
        layout.Metadata?.TryGetValue(key, out var value) == true
            ? value switch
            {
                JsonElement { ValueKind: JsonValueKind.Number } e => e.GetDouble(),
                double d => d,
                _ => null
            }
            : null;
}
