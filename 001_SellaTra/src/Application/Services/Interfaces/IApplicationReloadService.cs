namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Coordinates a full application reload: rebuilds the DI scope, restores services
    /// for the active session, and swaps the MainWindow DataContext.
    /// </summary>
    public interface IApplicationReloadService
    {
        /// <summary>
        /// Awaiting this covers the whole reload, including the scope rebuild and the DataContext
        /// swap.
        /// </summary>
        Task ReloadAsync();
    }
}
