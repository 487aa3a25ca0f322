/*
 * Seven arithmetic operators, stored in JSON by member name, so renaming a member breaks
 * previously saved text.
 */
using System.Text.Json.Serialization;

namespace SellaTra.Presentation.Models.Cockpit
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum MathOperator
    {
        Sum,    // +
        Sub,    // -
        Mul,    // *
        Div,    // /
        Mod,    // %
        Pow,    // ^
        Sqrt,   // math.sqrt(x)
    }
}
