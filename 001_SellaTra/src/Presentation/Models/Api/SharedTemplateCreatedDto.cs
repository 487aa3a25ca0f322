/*
 * Immutable record holding the JSON fields for one shared template; JsonPropertyName attributes
 * fix the camelCase wire names, so renaming a C# property leaves the format unchanged.
 */
using System;
using System.Text.Json.Serialization;

namespace SellaTra.Presentation.Models.Api
{
    /// <summary>
    /// Simple DTO describing a shared template.
    /// </summary>
    public sealed record SharedTemplateCreatedDto
    {
        [JsonPropertyName("id")]
        public int Id { get; init; }

        [JsonPropertyName("name")]
        public string Name { get; init; } = string.Empty;

        /// <summary>
        /// String properties default to empty, so a payload that omits them deserializes to an
        /// empty string rather than null.
        /// </summary>
        [JsonPropertyName("description")]
        public string Description { get; init; } = string.Empty;

        [JsonPropertyName("senderDisplayName")]
        public string SenderDisplayName { get; init; } = string.Empty;

        [JsonPropertyName("senderUserId")]
        public int SenderUserId { get; init; }

        [JsonPropertyName("isSender")]
        public bool IsSender { get; init; }

        [JsonPropertyName("isAccepted")]
        public bool IsAccepted { get; init; }

        [JsonPropertyName("createdAt")]
        public DateTimeOffset CreatedAt { get; init; }
    }
}
