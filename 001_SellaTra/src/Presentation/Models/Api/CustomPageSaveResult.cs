namespace SellaTra.Presentation.Models.Api
{
    /// <summary>
    /// Outcome of saving a custom page
    /// </summary>
    public enum CustomPageSaveResult
    {
        /// <summary>
        /// Save outcome; Conflict and Forbidden are kept apart from a general failure.
        /// </summary>
        Success,
        Conflict,
        Forbidden,
        Failed
    }
}
