using SellaTra.Presentation.Models.Localization;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Service for managing application language and localization
    /// Translations are loaded from backend database (APP_LANGUAGE table)
    /// </summary>
    public interface ILanguageService
    {
        /// <summary>
        /// Gets or sets the current active language
        /// Setting this will notify all subscribers and trigger translation reload
        /// </summary>
        SupportedLanguage CurrentLanguage { get; set; }

        /// <summary>
        /// Initializes the language service and loads translations from backend
        /// Should be called after user login
        /// </summary>
        Task InitializeAsync();

        /// <summary>
        /// Gets app text translation for current language
        /// </summary>
        string GetAppText(int id);

        /// <summary>
        /// Gets custom app text translation (IDs 4000+)
        /// Falls back to regular app text, then returns [id] if not found
        /// </summary>
        string GetCustomAppText(int id);

        /// <summary>
        /// Gets an app text translation by TAG_ID, or null if no translation exists.
        /// Used by chart axis components to fall back to TAG_DESCRIPTION.
        /// </summary>
        string? GetAppTextOrNull(int id);

        /// <summary>
        /// Gets app text translation for specific language
        /// </summary>
        string GetAppText(int id, SupportedLanguage language);

        /// <summary>
        /// Gets app text by STRING_KEY (semantic lookup, e.g. "LOGIN_TITLE").
        /// Used for new UI labels that don't have an Oracle TAG_ID yet.
        /// Returns [STRING_KEY] if not found.
        /// </summary>
        string GetAppText(string tagName, string fallback = null);

        /// <summary>
        /// Gets an app text translation by STRING_KEY, or null if no translation exists.
        /// </summary>
        string? GetAppTextOrNull(string tagName);

        /// <summary>
        /// Gets PLC text translation for current language
        /// </summary>
        string GetPlcText(int id);

        /// <summary>
        /// Gets a PLC text translation by TAG_ID, or null if no translation exists.
        /// </summary>
        string? GetPlcTextOrNull(int id);

        /// <summary>
        /// Gets PLC text translation for specific language
        /// </summary>
        string GetPlcText(int id, SupportedLanguage language);

        /// <summary>
        /// Gets IO text translation for current language
        /// </summary>
        string GetIoText(int id);

        /// <summary>
        /// Gets IO text translation for specific language
        /// </summary>
        string GetIoText(int id, SupportedLanguage language);

        /// <summary>
        /// Gets unit text translation for current language
        /// </summary>
        string GetUnitText(int id);

        /// <summary>
        /// Gets unit text translation for specific language
        /// </summary>
        string GetUnitText(int id, SupportedLanguage language);

        /// <summary>
        /// Gets OPC text translation for current language
        /// </summary>
        string GetOPCText(int id);

        /// <summary>
        /// Gets an OPC text translation by TAG_ID, or null if no translation exists.
        /// </summary>
        string? GetOPCTextOrNull(int id);

        /// <summary>
        /// Gets OPC text translation for specific language
        /// </summary>
        string GetOPCText(int id, SupportedLanguage language);

        /// <summary>
        /// Gets error text translation for current language
        /// </summary>
        string GetErrorText(int id);

        /// <summary>
        /// Gets error text translation for specific language
        /// </summary>
        string GetErrorText(int id, SupportedLanguage language);

        /// <summary>
        /// Gets alert text translation for current language
        /// </summary>
        string GetAlertText(int id);

        /// <summary>
        /// Gets an alert text translation by TAG_ID, or null if no translation exists.
        /// </summary>
        string? GetAlertTextOrNull(int id);

        /// <summary>
        /// Gets alert text translation for specific language
        /// </summary>
        string GetAlertText(int id, SupportedLanguage language);

        /// <summary>
        /// Gets list of available languages
        /// </summary>
        IEnumerable<SupportedLanguage> GetAvailableLanguages();

        /// <summary>
        /// Reloads translations from backend for current language
        /// </summary>
        Task ReloadAsync();

        /// <summary>
        /// Event raised when language changes
        /// </summary>
        event EventHandler<SupportedLanguage> LanguageChanged;

        /// <summary>
        /// Event raised after new translations are loaded from the backend.
        /// Subscribers should re-read their per-tag properties so live-data
        /// pages reflect the latest translations (OPC, error, alert, etc).
        /// </summary>
        event EventHandler DataReloaded;
    }
}
