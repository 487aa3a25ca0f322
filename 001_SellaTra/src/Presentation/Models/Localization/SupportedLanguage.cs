namespace SellaTra.Presentation.Models.Localization
{
    /// <summary>
    /// Defines all supported languages in the application.
    /// Each language follows ISO 639-1 standard.
    /// </summary>
    public enum SupportedLanguage
    {
        /// <summary>
        /// Lowercase ISO 639-1 codes are the member names.
        /// </summary>
        En,  // English
        It,  // Italian
        De,  // German
        Es,  // Spanish
        Fr,  // French
        No,  // Norwegian
    }
}
