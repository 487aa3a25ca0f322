/*
 * Maps a JSON object whose property names match the C# names, pinned by JsonPropertyName so that a
 * serializer naming policy cannot rename them; ListIo starts empty.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SellaTra.Presentation.Models;

public class ReleaseTag
{
    [JsonPropertyName("IdGroup")]
    public int IdGroup { get; set; }

    [JsonPropertyName("IdTag")]
    public int IdTag { get; set; }

    [JsonPropertyName("IdTextOn")]
    public int IdTextOn { get; set; }

    [JsonPropertyName("IdTextOff")]
    public int IdTextOff { get; set; }

    [JsonPropertyName("ListIo")]
    public List<string> ListIo { get; set; } = new();
}
