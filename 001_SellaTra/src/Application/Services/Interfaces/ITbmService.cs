using SellaTra.Presentation.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// TBM machine lookups.
    /// </summary>
    public interface ITbmService
    {
        /// <summary>Machines for a project id.</summary>
        Task<List<TBM>> GetMachinesForProjectAsync(string projectId);

        /// <summary>Machines for the user's currently selected project.</summary>
        Task<List<TBM>> GetCurrentMachines();

        /// <summary>The user's currently selected machine.</summary>
        Task<TBM> GetSelectedMachineAsync();
    }
}
