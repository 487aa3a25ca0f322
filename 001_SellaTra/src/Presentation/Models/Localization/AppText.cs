namespace SellaTra.Presentation.Models.Localization
{
    /// <summary>
    /// One application text with all its translations, keyed by ID and optionally by TagName.
    /// An empty translation falls back to English in LanguageService.
    /// </summary>
    public class AppText
    {
        public int ID { get; set; }

        /// <summary>
        /// Semantic key (e.g. "LOGIN_TITLE") for lookups by name; may be absent.
        /// </summary>
        public string? TagName { get; set; }

        public string En { get; set; } = string.Empty;
        public string? It { get; set; }
        public string? De { get; set; }
        public string? Es { get; set; }
        public string? Fr { get; set; }
        public string? No { get; set; }
    }
}
