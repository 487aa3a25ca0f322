namespace SellaTra.Presentation.Models.ServiceResult
{
    /// <summary>
    /// Interface for service results.
    /// </summary>
    public interface IServiceResult
    {
        /// <summary>
        /// Gives a text form of the result alongside its success flag.
        /// </summary>
        string ToStringValue();
        bool Success { get; }
    }
}
