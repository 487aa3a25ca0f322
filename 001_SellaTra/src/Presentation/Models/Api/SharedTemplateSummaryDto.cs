/*
 * Lighter record than the detail shape: it drops recipients and tab configuration and adds a graph
 * count, while TabTitle and Message mirror Name and Description without being serialized.
 */
using System;
using System.Text.Json.Serialization;

namespace SellaTra.Presentation.Models.Api
{
    /// <summary>
    /// Summary DTO for shared templates visible to the current user.
    /// </summary>
    public sealed record SharedTemplateSummaryDto
    {
        [JsonPropertyName("id")]
        public int Id { get; init; }

        [JsonPropertyName("name")]
        public string Name { get; init; } = string.Empty;

        [JsonPropertyName("description")]
        public string Description { get; init; } = string.Empty;

        [JsonPropertyName("senderDisplayName")]
        public string SenderDisplayName { get; init; } = string.Empty;

        [JsonPropertyName("senderUserId")]
        public int SenderUserId { get; init; }

        [JsonPropertyName("isSender")]
        public bool IsSender { get; init; }

        /// <summary>
        /// The wire name stays isAccepted, matching the other shared-template records, even though
        /// the property is named IsAcceptedByCurrentUser.
        /// </summary>
        [JsonPropertyName("isAccepted")]
        public bool IsAcceptedByCurrentUser { get; init; }

        [JsonPropertyName("createdAt")]
        public DateTimeOffset CreatedAt { get; init; }

        /// <summary>
        /// Read as given from the payload; zero when the JSON omits it.
        /// </summary>
        [JsonPropertyName("graphCount")]
        public int GraphCount { get; init; }

        // Convenience properties
        [JsonIgnore]
        public string TabTitle => Name;
        
        [JsonIgnore]
        public string Message => Description;
    }
}
