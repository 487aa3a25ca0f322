/*
 * Keeps the group and decimal separators in use: they start as the current culture's and are then
 * replaced from the user state. LoadAsync runs without being awaited, at construction and after a
 * SettingsChanged for either separator. It raises NumberFormatChanged only when a value differs,
 * and it logs failures instead of throwing. GetNumberFormatInfo clones the culture format and
 * writes the two separators in, so every other field stays the culture's.
 */
using System.Globalization;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.State;

namespace SellaTra.Application.Services;

/// <summary>
/// Number separators from the user state (UserSettings.GroupSeparator/DecimalSeparator); an unset
/// separator is the current culture's. Read at construction and again when a saved user state
/// changes either separator.
/// </summary>
public class NumberFormatService : INumberFormatService
{
    private readonly IConfigurationService _configurationService;
    private readonly ILogger<NumberFormatService> _logger;
    /// <summary>
    /// Captured once at construction; a later change of the current culture is not picked up.
    /// </summary>
    private readonly NumberFormatInfo _cultureFormat = CultureInfo.CurrentCulture.NumberFormat;

    public NumberFormatService(IConfigurationService configurationService, ILogger<NumberFormatService> logger)
    {
        _configurationService = configurationService;
        _logger = logger;
        GroupSeparator = _cultureFormat.NumberGroupSeparator;
        DecimalSeparator = _cultureFormat.NumberDecimalSeparator;

        _configurationService.SettingsChanged += OnSettingsChanged;
        _ = LoadAsync();
    }

    public IReadOnlyList<string> GroupSeparators { get; } = new[] { " ", ".", ",", "'" };

    public IReadOnlyList<string> DecimalSeparators { get; } = new[] { ".", "," };

    public string GroupSeparator { get; private set; }

    public string DecimalSeparator { get; private set; }

    public event EventHandler? NumberFormatChanged;

    public NumberFormatInfo GetNumberFormatInfo()
    {
        // Cloning gives a separate writable copy, so neither these assignments nor a caller's
        // changes reach the culture's own format.
        var format = (NumberFormatInfo)_cultureFormat.Clone();
        format.NumberGroupSeparator = GroupSeparator;
        format.NumberDecimalSeparator = DecimalSeparator;
        return format;
    }

    private void OnSettingsChanged(object? sender, SettingsChangedEventArgs e)
    {
        if (e.SettingName is nameof(UserSettings.GroupSeparator) or nameof(UserSettings.DecimalSeparator))
        {
            _ = LoadAsync();
        }
    }

    private async Task LoadAsync()
    {
        try
        {
            var settings = (await _configurationService.GetUserStateAsync()).UserPreferences.Settings;
            // The two separators fall back differently. A null group separator falls back to the
            // culture, but an empty one is kept and groups are joined with nothing. An empty or
            // null decimal separator falls back to the culture.
            var group = settings.GroupSeparator ?? _cultureFormat.NumberGroupSeparator;
            var decimalSeparator = string.IsNullOrEmpty(settings.DecimalSeparator) ? _cultureFormat.NumberDecimalSeparator : settings.DecimalSeparator;
            if (group == GroupSeparator && decimalSeparator == DecimalSeparator) return;

            GroupSeparator = group;
            DecimalSeparator = decimalSeparator;
            NumberFormatChanged?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Reading the number separators from the user state failed");
        }
    }
}
