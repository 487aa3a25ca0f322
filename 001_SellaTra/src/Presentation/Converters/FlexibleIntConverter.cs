using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SellaTra.Presentation.Converters;

/// <summary>
/// Reads an int written either as a JSON number (3, or 3.0) or as a numeric string ("3", " 3 ");
/// anything else, such as "abc", 3.5 or null, is a JsonException. Writes a plain number.
/// </summary>
public class FlexibleIntConverter : JsonConverter<int>
{
    public override int Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.Number:
                if (reader.TryGetInt32(out var number)) return number;
                if (reader.TryGetDouble(out var real) && real == Math.Floor(real) && real >= int.MinValue && real <= int.MaxValue)
                    return (int)real;
                break;

            case JsonTokenType.String:
                var text = reader.GetString();
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed)) return parsed;
                break;
        }

        throw new JsonException($"Cannot read {reader.TokenType} as an integer.");
    }

    public override void Write(Utf8JsonWriter writer, int value, JsonSerializerOptions options)
    {
        writer.WriteNumberValue(value);
    }
}
