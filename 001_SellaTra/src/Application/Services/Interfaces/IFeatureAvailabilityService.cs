using SellaTra.Presentation.Models;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Tells whether a feature can be used for a machine.
    /// </summary>
    public interface IFeatureAvailabilityService
    {
        /// <summary>
        /// Get feature availability for a specific feature in the current machine context
        /// </summary>
        Task<FeatureAvailability> GetAvailabilityAsync(ApplicationFeature feature);

        /// <summary>
        /// Get feature availability for a specific feature with explicit machine context
        /// This is more efficient when the machine is already known (e.g., in a ViewModel)
        /// </summary>
        FeatureAvailability GetAvailability(ApplicationFeature feature, TBM machine);
    }
}
