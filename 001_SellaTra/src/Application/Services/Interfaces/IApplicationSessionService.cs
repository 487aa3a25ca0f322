using Microsoft.Extensions.DependencyInjection;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Owns the application's DI scope rebuild. Subscribes to ApplicationSettings
    /// and triggers a scope replacement when a user logs in, out, or changes role.
    /// </summary>
    public interface IApplicationSessionService
    {
        /// <summary>
        /// Points at the services of the active scope, which are replaced whenever the scope is
        /// rebuilt.
        /// </summary>
        IServiceProvider CurrentServices { get; }
        IServiceScope CreateSessionScope();
        /// <summary>
        /// Installs newScope as current and returns the previous scope, which the caller then owns
        /// and must dispose.
        /// </summary>
        IServiceScope ReplaceCurrentScope(IServiceScope newScope);
    }
}
