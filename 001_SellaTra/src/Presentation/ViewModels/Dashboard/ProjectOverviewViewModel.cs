/*
 * Builds the Project page from a shared timeline analysis: four summary cards (production,
 * maintenance, no data, downtime), a percentage bar taken from those same cards, and a title with
 * the selected project, machine and period. LoadDataWithAnalysisAsync is the entry point, and Show
 * builds everything. Show also remembers the analysis, so a language change can rebuild the page
 * with new texts. StartDate and EndDate must be set before the analysis arrives, because Show
 * reads them for the title.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Cards;
using SellaTra.Presentation.Models.Charts;
using SellaTra.Presentation.Models.Dashboard;
using SellaTra.Presentation.Models.Localization;
using SellaTra.Presentation.Models.Timeline;

namespace SellaTra.Presentation.ViewModels.Dashboard;

/// <summary>
/// The Project page: how the analysed period splits into production (advance and ring
/// building), maintenance, no data and downtime, as a percentage bar and four summary cards.
/// DashboardViewModel sets StartDate and EndDate, then hands over the shared analysis.
/// </summary>
public partial class ProjectOverviewViewModel : ViewModelBase
{
    private const string ProductionColor = "#7FA650";
    private const string MaintenanceColor = "#A1B5BF";
    private const string NoDataColor = "#FFA3A3";
    private const string DowntimeColor = "#E0A030";

    private readonly ILanguageService _languageService;
    private readonly IProjectMachineContext _projectMachineContext;
    private readonly ILogger<ProjectOverviewViewModel> _logger;
    /// <summary>
    /// The last analysis Show built. It is compared by reference to skip needless rebuilds and
    /// reused when the language changes.
    /// </summary>
    private TimelineAnalysis? _shownAnalysis;

    [ObservableProperty] private bool _isPageLoading;
    [ObservableProperty] private DateTime _startDate;
    [ObservableProperty] private DateTime _endDate;
    [ObservableProperty] private string _projectTitle = string.Empty;
    [ObservableProperty] private PercentageBarData _projectOverviewData = new();
    [ObservableProperty] private CardsData _cardsData = new();

    public ProjectOverviewViewModel(
        ILanguageService languageService,
        IProjectMachineContext projectMachineContext,
        ILogger<ProjectOverviewViewModel> logger)
    {
        _languageService = languageService;
        _projectMachineContext = projectMachineContext;
        _logger = logger;
        _languageService.LanguageChanged += OnLanguageChanged;
    }

    /// <summary>
    /// Shows the analysis. The analysis already shown is not built again unless forceReload is
    /// set; a null analysis (the load failed) leaves the page as it is.
    /// </summary>
    public Task LoadDataWithAnalysisAsync(TimelineAnalysis analysis, bool forceReload)
    {
        // The check is reference equality only, so a new analysis object is always rebuilt, even
        // if its content matches the one shown.
        if (analysis == null || (!forceReload && ReferenceEquals(analysis, _shownAnalysis)))
            return Task.CompletedTask;

        Show(analysis);
        return Task.CompletedTask;
    }

    private void Show(TimelineAnalysis analysis)
    {
        _shownAnalysis = analysis;

        // Production joins the Advance and RingBuilding mode totals into one card. Downtime
        // gathers the totals of every Severity value, in descending order of the enum's values.
        var cards = new CardsData
        {
            ProductionCard = SummaryCardData.Create(
                _languageService.GetAppText("CardProduction", "Production"), ProductionColor,
                analysis.GetModeTotals(SegmentType.Advance).Concat(analysis.GetModeTotals(SegmentType.RingBuilding)), analysis),
            MaintenanceCard = SummaryCardData.Create(
                _languageService.GetAppText("CardMaintenance", "Maintenance"), MaintenanceColor,
                analysis.GetModeTotals(SegmentType.Maintenance), analysis),
            NoDataCard = SummaryCardData.Create(
                _languageService.GetAppText("CardNoData", "No data"), NoDataColor,
                analysis.GetModeTotals(SegmentType.NoDataAnalyzed), analysis),
            DowntimeCard = SummaryCardData.Create(
                _languageService.GetAppText("CardDowntime", "Downtime"), DowntimeColor,
                Enum.GetValues<Severity>().Reverse().SelectMany(analysis.GetDowntimeTotals), analysis)
        };

        CardsData = cards;
        // The bar items are read from the cards, so bar and cards always agree on title,
        // percentage and colour. The bar order is production, maintenance, no data, downtime.
        ProjectOverviewData = new PercentageBarData
        {
            Items = new[] { cards.ProductionCard, cards.MaintenanceCard, cards.NoDataCard, cards.DowntimeCard }
                .Select(c => new PercentageBarItem(c.Title, c.Percentage, c.Color))
                .ToList()
        };

        var machine = _projectMachineContext.SelectedMachine;
        // With no project or machine selected, the null parts show as empty text. The machine name
        // falls back from DisplayName to MachineCode, and both dates use the current culture's
        // short "g" format.
        ProjectTitle = $"{_projectMachineContext.SelectedProject?.Name} – {machine?.DisplayName ?? machine?.MachineCode}   {StartDate:g} – {EndDate:g}";
        _logger.LogDebug("Project overview shown for {Start:o} - {End:o}", analysis.StartTime, analysis.EndTime);
    }

    private void OnLanguageChanged(object? sender, SupportedLanguage e)
    {
        // The stored analysis is rebuilt so that GetAppText supplies the card titles in the new
        // language; nothing happens before a first Show.
        if (_shownAnalysis != null) Show(_shownAnalysis);
    }

    public override void Dispose()
    {
        // Unsubscribing ends the language service's reference to this view model, so it stops
        // rebuilding after disposal.
        _languageService.LanguageChanged -= OnLanguageChanged;
        base.Dispose();
    }
}
