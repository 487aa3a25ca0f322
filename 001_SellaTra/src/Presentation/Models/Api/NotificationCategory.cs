namespace SellaTra.Presentation.Models.Api
{
    /// <summary>
    /// Category of a notification
    /// </summary>
    public enum NotificationCategory
    {
        /// <summary>
        /// Category used to group notifications and decide how they are shown.
        /// </summary>
        Information,
        Warning,
        Alert,
        System
    }
}
