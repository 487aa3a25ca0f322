namespace SellaTra.Presentation.Models.State;

/// <summary>
/// Values edited in the settings pane. A null string means "not set": the application default applies.
/// </summary>
public class UserSettings
{
    /// <summary>
    /// Backend address; overrides the configured ApiBaseUrl when it is an absolute http(s) address.
    /// </summary>
    public string? ApiBaseUrl { get; set; }

    /// <summary>
    /// Sign in automatically at start with the stored token.
    /// </summary>
    public bool KeepLoggedIn { get; set; }

    /// <summary>
    /// Velopack update channel; null uses the default channel.
    /// </summary>
    public string? UpdateChannel { get; set; }

    /// <summary>
    /// Theme variant name ("Default", "Light" or "Dark").
    /// </summary>
    public string? Theme { get; set; }

    /// <summary>
    /// Language as a SupportedLanguage name, e.g. "En".
    /// </summary>
    public string? Language { get; set; }

    /// <summary>
    /// Number group separator, e.g. " " or ".".
    /// </summary>
    public string? GroupSeparator { get; set; }

    /// <summary>
    /// Decimal separator, e.g. "." or ",".
    /// </summary>
    public string? DecimalSeparator { get; set; }
}
