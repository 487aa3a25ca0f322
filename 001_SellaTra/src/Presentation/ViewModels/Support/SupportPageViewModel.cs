/*
 * Reads the support contacts from the "Support" configuration section once, at construction, and
 * exposes them as fixed texts. The call and WhatsApp commands strip the stored numbers down to
 * digits for tel: and wa.me links and hand them to the external launcher. When the launcher cannot
 * open a link, the command logs a warning.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Utilities;

namespace SellaTra.Presentation.ViewModels.Support;

/// <summary>
/// The Support page: the support line's phone and WhatsApp contacts and the WhatsApp group, read
/// from the configuration section "Support". Call opens a tel: link, WhatsApp a chat link for the
/// WhatsApp number.
/// </summary>
public partial class SupportPageViewModel : ViewModelBase
{
    private readonly ILogger<SupportPageViewModel> _logger;
    private readonly string _phoneNumber;
    private readonly string _whatsAppNumber;

    public SupportPageViewModel(ILogger<SupportPageViewModel> logger, IConfiguration configuration)
    {
        _logger = logger;
        var support = configuration.GetSection("Support");
        // Missing keys become empty strings, so the texts are never null and Digits always
        // receives a string.
        _phoneNumber = support["PhoneNumber"] ?? string.Empty;
        _whatsAppNumber = support["WhatsAppNumber"] ?? string.Empty;
        PhoneNumberText = _phoneNumber;
        WhatsAppNumberText = _whatsAppNumber;
        WhatsAppQrCodeCaption = support["WhatsAppQrCodeCaption"] ?? string.Empty;
        WhatsAppGroupTitle = support["WhatsAppGroupTitle"] ?? string.Empty;
        WhatsAppGroupQrCodeCaption = support["WhatsAppGroupQrCodeCaption"] ?? string.Empty;
    }

    public string Logo => "/Presentation/Assets/logo_norbetix.png";
    public string PhoneNumberText { get; }
    public string WhatsAppNumberText { get; }
    public string WhatsAppQrCode => "/Presentation/Assets/whatsapp_qr.png";
    public string WhatsAppQrCodeCaption { get; }
    public string WhatsAppGroupTitle { get; }
    public string WhatsAppGroupQrCode => "/Presentation/Assets/whatsapp_group_qr.png";
    public string WhatsAppGroupQrCodeCaption { get; }

    /// <summary>tel:+41441234567 for "+41 44 123 45 67".</summary>
    public Uri PhoneUri => new("tel:" + Digits(_phoneNumber, keepPlus: true));

    /// <summary>https://wa.me/41791234567 for "+41 79 123 45 67".</summary>
    public Uri WhatsAppUri => new("https://wa.me/" + Digits(_whatsAppNumber, keepPlus: false));

    [RelayCommand]
    private Task CallPhone() => OpenAsync(PhoneUri);

    [RelayCommand]
    private Task OpenWhatsApp() => OpenAsync(WhatsAppUri);

    private async Task OpenAsync(Uri uri)
    {
        // A link that cannot be opened is only logged; the command itself completes normally.
        if (!await ExternalLauncher.OpenUriAsync(uri))
            _logger.LogWarning("Could not open {Uri}", uri);
    }

    /// <summary>
    /// Keeps characters that char.IsDigit accepts, including non-ASCII digits, plus a '+' only at
    /// index 0 when keepPlus is set. A '+' after a leading space is dropped, so " +41 44" becomes
    /// "4144".
    /// </summary>
    private static string Digits(string number, bool keepPlus)
        => new(number.Where((c, i) => char.IsDigit(c) || (keepPlus && c == '+' && i == 0)).ToArray());
}
