namespace SellaTra.Presentation.Models.Timeline
{
    /// <summary>
    /// Severity levels for downtime parts
    /// </summary>
    public enum Severity
    {
        /// <summary>
        /// Higher value means more severe; the overlap strategy picks the highest.
        /// </summary>
        Info = 0,
        Warning = 1,
        Error = 2
    }
}
