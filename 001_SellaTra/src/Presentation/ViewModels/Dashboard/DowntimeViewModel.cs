using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Cards;
using SellaTra.Presentation.Models.Charts;
using SellaTra.Presentation.Models.Localization;
using SellaTra.Presentation.Models.Timeline;

namespace SellaTra.Presentation.ViewModels.Dashboard;

/// <summary>
/// The Downtime page: the analysis' downtime parts, overlaps resolved, as one card per severity
/// (errors, warnings, other standstills) with a row per reason, and a bar of their shares of the
/// period. DashboardViewModel sets StartDate and EndDate, then hands over the shared analysis.
/// </summary>
public partial class DowntimeViewModel : ViewModelBase
{
    private static readonly (Severity Severity, string TextKey, string Fallback, string Color)[] SeverityCards =
    {
        (Severity.Error, "DowntimeErrors", "Errors", "#D9534F"),
        (Severity.Warning, "DowntimeWarnings", "Warnings", "#F0AD4E"),
        (Severity.Info, "DowntimeStandstill", "Standstill", "#B0BEC5")
    };

    private readonly ILanguageService _languageService;
    private readonly ILogger<DowntimeViewModel> _logger;
    private TimelineAnalysis? _shownAnalysis;

    [ObservableProperty] private bool _isPageLoading;
    [ObservableProperty] private DateTime _startDate;
    [ObservableProperty] private DateTime _endDate;
    [ObservableProperty] private string _downtimeTitle = string.Empty;
    [ObservableProperty] private PercentageBarData _downtimeData = new();
    [ObservableProperty] private ObservableCollection<SummaryCardData> _cards = new();

    public DowntimeViewModel(ILanguageService languageService, ILogger<DowntimeViewModel> logger)
    {
        _languageService = languageService;
        _logger = logger;
        _languageService.LanguageChanged += OnLanguageChanged;
    }

    /// <summary>
    /// Shows the analysis. The analysis already shown is not built again unless forceReload is
    /// set; a null analysis (the load failed) leaves the page as it is.
    /// </summary>
    public Task LoadDataWithAnalysisAsync(TimelineAnalysis analysis, bool forceReload)
    {
        if (analysis == null || (!forceReload && ReferenceEquals(analysis, _shownAnalysis)))
            return Task.CompletedTask;

        Show(analysis);
        return Task.CompletedTask;
    }

    private void Show(TimelineAnalysis analysis)
    {
        _shownAnalysis = analysis;

        var cards = SeverityCards
            .Select(c => SummaryCardData.Create(_languageService.GetAppText(c.TextKey, c.Fallback), c.Color, analysis.GetDowntimeTotals(c.Severity), analysis))
            .ToList();

        Cards = new ObservableCollection<SummaryCardData>(cards);
        DowntimeData = new PercentageBarData
        {
            Items = cards.Select(c => new PercentageBarItem(c.Title, c.Percentage, c.Color)).ToList()
        };

        var downtime = analysis.GetDowntimeDuration();
        DowntimeTitle = string.Format(CultureInfo.CurrentCulture, "{0} {1:N1} h ({2:N1} %)   {3:g} – {4:g}",
            _languageService.GetAppText("CardDowntime", "Downtime"), downtime.TotalHours, analysis.GetPercentage(downtime), StartDate, EndDate);
        _logger.LogDebug("Downtime shown for {Start:o} - {End:o}: {Hours:N1} h", analysis.StartTime, analysis.EndTime, downtime.TotalHours);
    }

    private void OnLanguageChanged(object? sender, SupportedLanguage e)
    {
        if (_shownAnalysis != null) Show(_shownAnalysis);
    }

    public override void Dispose()
    {
        _languageService.LanguageChanged -= OnLanguageChanged;
        base.Dispose();
    }
}
