namespace SellaTra.Presentation.Models.Api
{
    /// <summary>
    /// Status of a shared template
    /// </summary>
    public enum SharedTemplateStatus
    {
        /// <summary>
        /// Pending until the receiving user accepts or rejects the shared template.
        /// </summary>
        Pending,
        Accepted,
        Rejected
    }
}
