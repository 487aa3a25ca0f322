namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Service for loading and providing maintenance step translations from the backend.
    /// Loads translations when a machine is selected in the cockpit.
    /// Translations are stored per translation ID and can be reloaded when the machine changes.
    /// </summary>
    public interface IMaintenanceTranslationService
    {
        /// <summary>
        /// Loads maintenance translations from the backend for the specified machine.
        /// Clears existing translations and stores new ones.
        /// </summary>
        Task LoadAsync(string machineCode, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the translated text for a specific maintenance step by translation ID.
        /// Returns empty string if the ID is not found in the loaded translations.
        /// </summary>
        string GetText(int translationId);
    }
}
