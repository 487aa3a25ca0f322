/*
 * Combines conditions with And or Or, serialized by member name.
 */
using System.Text.Json.Serialization;

namespace SellaTra.Presentation.Models.Cockpit
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum LogicalOperator
    {
        And, // &&
        Or   // ||
    }
}
