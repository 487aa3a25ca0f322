namespace SellaTra.Presentation.Models.Dashboard
{
    /// <summary>
    /// Represents a Tab on the Dashboard page.
    /// </summary>
    public enum DashboardTab
    {
        /// <summary>
        /// Custom holds user-made tabs; the others are fixed pages.
        /// </summary>
        Project,
        Production,
        Downtime,
        Errors,
        Custom
    }
}
