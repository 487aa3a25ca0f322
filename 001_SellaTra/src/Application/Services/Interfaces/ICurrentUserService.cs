/*
 * Declares loading, reading and clearing the current backend user, which may be null.
 */
using SellaTra.Presentation.Models.Auth;

namespace SellaTra.Application.Services.Interfaces
{
    public interface ICurrentUserService
    {
        CurrentBackendUser? CurrentUser { get; }

        Task<CurrentBackendUser?> LoadCurrentUserAsync();

        void Clear();
    }
}
