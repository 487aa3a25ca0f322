using System.Globalization;

namespace SellaTra.Presentation.Models.ServiceResult
{
    /// <summary>
    /// A number from a service call. The parameterless constructor means "no value" (Success
    /// false, Value 0).
    /// </summary>
    public class DoubleServiceResult : IServiceResult
    {
        public DoubleServiceResult()
        {
        }

        public DoubleServiceResult(double value)
        {
            Value = value;
            Success = true;
        }

        public double Value { get; }

        public bool Success { get; }

        /// <summary>
        /// The value in the current culture, or an empty string when there is none.
        /// </summary>
        public string ToStringValue() => Success ? Value.ToString(CultureInfo.CurrentCulture) : string.Empty;
    }
}
