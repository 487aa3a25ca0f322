using System.Text.Json.Serialization;


namespace SellaTra.Presentation.Models.Cockpit
{
    /// <summary>
    /// Defines the underlying data type of the sensor
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum SensorDataType
    {
        /// <summary>
        /// Serialized by name, so renaming a member breaks saved layouts.
        /// </summary>
        Boolean,
        Integer,
        Double,
        String
    }
}
