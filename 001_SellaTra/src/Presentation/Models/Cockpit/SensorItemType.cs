namespace SellaTra.Presentation.Models.Cockpit
{
    /// <summary>
    /// Defines how a sensor value should be displayed
    /// </summary>
    public enum SensorItemType
    {
        /// <summary>
        /// StaticText needs no live tag value; the other two do.
        /// </summary>
        StaticText,
        DynamicValue,
        StatusIndicator
    }
}
