/*
 * Record carrying a shared template's full payload: the same sender, acceptance and timestamp
 * fields as the created record, plus the recipient id list and the tab configuration.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SellaTra.Presentation.Models.Api
{
    /// <summary>
    /// Shared template details as displayed to recipients and senders.
    /// Contains the complete template configuration.
    /// </summary>
    public sealed record SharedTemplateDetailDto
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

        /// <summary>
        /// Defaults to an empty list, but record equality compares this list by reference, so two
        /// instances holding equal ids in separate lists are not equal.
        /// </summary>
        [JsonPropertyName("recipientUserIds")]
        public List<int> RecipientUserIds { get; init; } = new();

        [JsonPropertyName("isSender")]
        public bool IsSender { get; init; }

        [JsonPropertyName("isAccepted")]
        public bool IsAccepted { get; init; }

        [JsonPropertyName("createdAt")]
        public DateTimeOffset CreatedAt { get; init; }

        /// <summary>
        /// Initialized to null behind the null-forgiving operator, so it stays null when the JSON
        /// has no tabConfig.
        /// </summary>
        [JsonPropertyName("tabConfig")]
        public CustomTabConfigDto TabConfig { get; init; } = null!;

        // Convenience properties
        [JsonIgnore]
        public string TabTitle => Name;
        
        /// <summary>
        /// JsonIgnore keeps this alias out of serialized output; it just returns Description.
        /// </summary>
        [JsonIgnore]
        public string Message => Description;
    }
}
