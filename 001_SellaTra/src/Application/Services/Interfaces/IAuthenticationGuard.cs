namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Guards access to database-gated features (synoptic, BriririaPricipale, archive, etc.)
    /// when the user is not authenticated.
    /// </summary>
    public interface IAuthenticationGuard
    {
        /// <summary>
        /// Both CheckDatabaseAccess and RequireAuthentication gate on this flag.
        /// </summary>
        bool IsAuthenticated { get; }

        /// <summary>
        /// Returns true if authenticated; otherwise shows a warning and returns false.
        /// </summary>
        bool CheckDatabaseAccess(string context, bool showNotification = false);

        /// <summary>
        /// Throws <see cref="UnauthorizedAccessException"/> if not authenticated.
        /// </summary>
        void RequireAuthentication(string context);
    }
}
