/*
 * Declares fetching the release data configurations for a given project code and machine code.
 */
using SellaTra.Presentation.Models.Diagnosis;

namespace SellaTra.Application.Services.Interfaces
{
    public interface IReleaseConfigurationService
    {
        Task<List<ReleaseDataConfiguration>> GetReleaseConfigurationAsync(string projectCode, string machineCode);
    }
}
