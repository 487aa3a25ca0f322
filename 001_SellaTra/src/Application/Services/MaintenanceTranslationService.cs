using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Data.DTOs;
using SellaTra.Presentation.Models.Localization;

namespace SellaTra.Application.Services;

/// <summary>
/// The maintenance texts (assembly and part names, task instructions) of the selected machine, read
/// through <see cref="IMaintenanceApiService.GetTranslationsAsync"/> and looked up in the current
/// language of <see cref="ILanguageService"/>; an empty translation falls back to English. Reloads
/// when another machine is selected.
/// </summary>
public sealed class MaintenanceTranslationService : IMaintenanceTranslationService
{
    private readonly IMaintenanceApiService _maintenanceApiService;
    private readonly ILanguageService _languageService;
    private readonly ILogger<MaintenanceTranslationService> _logger;
    private Dictionary<int, MaintenanceTranslationDto> _translations = new();

    public MaintenanceTranslationService(
        IMaintenanceApiService maintenanceApiService,
        ILanguageService languageService,
        IProjectMachineContext projectMachineContext,
        ILogger<MaintenanceTranslationService> logger)
    {
        _maintenanceApiService = maintenanceApiService;
        _languageService = languageService;
        _logger = logger;
        projectMachineContext.MachineChanged += OnMachineChanged;
    }

    public async Task LoadAsync(string machineCode, CancellationToken cancellationToken = default)
    {
        var translations = await _maintenanceApiService.GetTranslationsAsync(machineCode, cancellationToken);
        // Replaced whole, so a lookup during a load sees the old or the new set.
        _translations = translations.GroupBy(t => t.Id).ToDictionary(g => g.Key, g => g.Last());
    }

    public string GetText(int translationId)
    {
        if (!_translations.TryGetValue(translationId, out var translation))
            return string.Empty;

        var text = _languageService.CurrentLanguage switch
        {
            SupportedLanguage.It => translation.It,
            SupportedLanguage.De => translation.De,
            SupportedLanguage.Es => translation.Es,
            SupportedLanguage.Fr => translation.Fr,
            SupportedLanguage.No => translation.No,
            _ => translation.En
        };
        return string.IsNullOrEmpty(text) ? translation.En : text;
    }

    private async void OnMachineChanged(object? sender, MachineChangedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.NewMachine?.Code))
        {
            _translations = new();
            return;
        }

        try
        {
            await LoadAsync(e.NewMachine.Code);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Loading the maintenance translations of {MachineCode} failed", e.NewMachine.Code);
        }
    }
}
