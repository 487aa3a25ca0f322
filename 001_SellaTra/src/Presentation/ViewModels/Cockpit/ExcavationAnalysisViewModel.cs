/*
 * Shows an excavation analysis built from cockpit service data and the tab's configuration.
 * StartAsync parses the configuration, starts a timer and runs RefreshAsync. RefreshAsync reduces
 * the current advance samples to points and applies them. When the ring number differs from the
 * one the histories were read for, it reads the belt scale and grout histories and rebuilds both
 * charts. The chart collections are refilled in place, so the column series made in the
 * constructor stay bound to them, while reference lines and axes are replaced. The popup builders
 * index the same ring lists that give the chart columns their order. A language change rebuilds
 * the texts and both charts.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Text.Json;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Cockpit;
using SellaTra.Presentation.Models.Localization;
using SkiaSharp;

namespace SellaTra.Presentation.ViewModels.Cockpit;

/// <summary>
/// The excavation analysis page: the current advance (ring, stroke, excavated against theoretical
/// volume), the excavated volume of the last rings by belt scale 1 and 2 against the theoretical
/// volume with its warning and alarm bands, and the grout volume of the last rings against the
/// theoretical one. The theoretical volume of a ring is the excavation cross-section (tab
/// configuration) times the machine's ring length. The current advance is read every cockpit
/// interval; the histories again when a new ring starts.
/// </summary>
public partial class ExcavationAnalysisViewModel : ViewModelBase
{
    /// <summary>
    /// Belt1Color also draws the grout chart's actual average line.
    /// </summary>
    private static readonly SKColor Belt1Color = SKColor.Parse("#2E86DE");
    private static readonly SKColor Belt2Color = SKColor.Parse("#27AE60");
    private static readonly SKColor GroutColor = SKColor.Parse("#3D6E91");
    private static readonly SKColor TheoreticalColor = SKColor.Parse("#FBD73B");
    private static readonly SKColor WarningColor = SKColor.Parse("#F39C12");
    private static readonly SKColor AlarmColor = SKColor.Parse("#E74C3C");
    private static readonly SKColor AxisColor = SKColor.Parse("#9A9A9A");

    private readonly ICockpitService _cockpitService;
    private readonly ILanguageService _languageService;
    private readonly IProjectMachineContext _projectMachineContext;
    private readonly IRefreshIntervalProvider _refreshIntervalProvider;
    private readonly ILogger<ExcavationAnalysisViewModel> _logger;
    /// <summary>
    /// Holds the defaults until StartAsync reads the tab's configuration.
    /// </summary>
    private ExcavationAnalysisConfig _config = new();
    /// <summary>
    /// Ring counters from the last history read of belt scale 1; belt scale 2 and grout follow
    /// below.
    /// </summary>
    private IReadOnlyList<RingCounter> _belt1 = [];
    private IReadOnlyList<RingCounter> _belt2 = [];
    private IReadOnlyList<RingCounter> _grout = [];
    /// <summary>
    /// Ring numbers of the excavation chart's columns; index i is column i, and the excavation
    /// popup uses the same index.
    /// </summary>
    private List<int> _excavationRings = [];
    /// <summary>
    /// Ring numbers of the grout chart's columns, in the order of _grout.
    /// </summary>
    private List<int> _groutRings = [];
    /// <summary>
    /// The ring for which the histories were last read; null makes the next refresh read them.
    /// </summary>
    private int? _historyRing;
    private IDisposable? _timerSubscription;

    [ObservableProperty] private ExcavationAnalysisLocalizedTexts _texts = new();
    [ObservableProperty] private string _excavationHistoryStatusText = string.Empty;
    [ObservableProperty] private bool _isExcavationHistoryTooltipOpen;
    [ObservableProperty] private bool _isGroutHistoryTooltipOpen;
    [ObservableProperty] private string _excavationHistoryTooltipText = string.Empty;
    [ObservableProperty] private string _groutHistoryTooltipText = string.Empty;
    [ObservableProperty] private IEnumerable<ISeries> _excavationReferenceSeries = [];
    [ObservableProperty] private IEnumerable<ISeries> _groutReferenceSeries = [];
    [ObservableProperty] private Axis[] _excavationXAxes = [];
    [ObservableProperty] private Axis[] _excavationYAxes = [];
    [ObservableProperty] private Axis[] _groutXAxes = [];
    [ObservableProperty] private Axis[] _groutYAxes = [];

    /// <summary>Theoretical excavation of a whole ring (m³); null without a diameter or ring length.</summary>
    [ObservableProperty] private double? _theoreticalRingVolume;
    /// <summary>
    /// Averages over the grout chart's rings; both are 0 when there is no data.
    /// </summary>
    [ObservableProperty] private double _groutActualAverage;
    [ObservableProperty] private double _groutTheoreticalAverage;

    [ObservableProperty] private int? _currentRing;
    [ObservableProperty] private double? _currentStroke;
    [ObservableProperty] private double? _expectedStroke;
    [ObservableProperty] private double? _currentActualVolume;
    [ObservableProperty] private double? _currentTheoreticalVolume;
    /// <summary>
    /// Positive when more was excavated than the theoretical volume for the stroke so far.
    /// </summary>
    [ObservableProperty] private double? _currentDeviationPercent;
    [ObservableProperty] private string _currentAdvanceReasonsText = string.Empty;

    public ExcavationAnalysisViewModel(
        ICockpitService cockpitService,
        ILanguageService languageService,
        IProjectMachineContext projectMachineContext,
        IRefreshIntervalProvider refreshIntervalProvider,
        ILogger<ExcavationAnalysisViewModel> logger)
    {
        _cockpitService = cockpitService;
        _languageService = languageService;
        _projectMachineContext = projectMachineContext;
        _refreshIntervalProvider = refreshIntervalProvider;
        _logger = logger;

        // Each series holds one of the observable collections. Fill clears and re-adds values, so
        // these series never need to be replaced.
        ExcavationSeries =
        [
            new ColumnSeries<double> { Values = ExcavationBeltScale1Values, Fill = new SolidColorPaint(Belt1Color), Stroke = null, IsHoverable = false },
            new ColumnSeries<double> { Values = ExcavationBeltScale2Values, Fill = new SolidColorPaint(Belt2Color), Stroke = null, IsHoverable = false }
        ];
        GroutSeries = [new ColumnSeries<double> { Values = GroutChartValues, Fill = new SolidColorPaint(GroutColor), Stroke = null, IsHoverable = false }];

        _languageService.LanguageChanged += OnLanguageChanged;
        SetTexts();
        // A chart needs an axis on each side from the start: the empty charts until the data is read.
        BuildExcavationChart();
        BuildGroutChart();
    }

    /// <summary>Excavated volume per ring (m³) by belt scale 1, oldest ring first.</summary>
    public ObservableCollection<double> ExcavationBeltScale1Values { get; } = new();

    public ObservableCollection<double> ExcavationBeltScale2Values { get; } = new();

    /// <summary>Grout volume per ring (m³), oldest ring first.</summary>
    public ObservableCollection<double> GroutChartValues { get; } = new();

    /// <summary>The measured series (belt scale 1 and 2); the view adds the reference lines after them.</summary>
    public ISeries[] ExcavationSeries { get; }

    public ISeries[] GroutSeries { get; }

    /// <summary>Takes the tab's configuration, reads the data and keeps the current advance up to date.</summary>
    public async Task StartAsync(string? configJson)
    {
        try
        {
            // A blank configuration or the JSON literal null gives the defaults. Web defaults
            // match camelCase property names without regard to case.
            _config = string.IsNullOrWhiteSpace(configJson)
                ? new ExcavationAnalysisConfig()
                : JsonSerializer.Deserialize<ExcavationAnalysisConfig>(configJson, new JsonSerializerOptions(JsonSerializerDefaults.Web)) ?? new ExcavationAnalysisConfig();
        }
        catch (JsonException ex)
        {
            // Invalid JSON falls back to the defaults instead of stopping the page.
            _logger.LogWarning(ex, "The excavation analysis configuration is not valid");
            _config = new ExcavationAnalysisConfig();
        }

        // Makes the first refresh read the histories.
        _historyRing = null;
        // Runs again because the LastAdvances text includes the configured number of rings.
        SetTexts();
        // The timer starts before the first read, so a page left during that read stops it.
        _timerSubscription?.Dispose();
        _timerSubscription = System.Reactive.Linq.Observable.Interval(_refreshIntervalProvider.CockpitInterval)
            .Subscribe(_ => Dispatcher.UIThread.Post(async () => await RefreshAsync()));
        // The first read runs at once, before the timer's first tick.
        await RefreshAsync();
    }

    public void Stop()
    {
        _timerSubscription?.Dispose();
        _timerSubscription = null;
    }

    /// <summary>Reads the current advance, and the histories when the ring changed since they were read.</summary>
    public async Task RefreshAsync()
    {
        try
        {
            // ExcavationHistory turns the raw samples into the points of the current advance.
            var points = ExcavationHistory.CurrentAdvance(await _cockpitService.GetCurrentAdvanceSamplesAsync());
            ApplyCurrentAdvance(points);
            // Histories are read on the first refresh and whenever the ring number changes, for
            // example from 412 to 413. While no ring is known, they are read on each refresh.
            if (_historyRing is null || CurrentRing != _historyRing)
            {
                await LoadHistoryAsync();
                // Recorded only after a successful read; a failed read leaves it, so the next tick
                // tries again.
                _historyRing = CurrentRing;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Reading the excavation analysis failed");
        }
    }

    private async Task LoadHistoryAsync()
    {
        // Shows the loading text while no rings are shown yet, and the updating text afterwards.
        ExcavationHistoryStatusText = _excavationRings.Count == 0 ? Texts.LoadingExcavationHistory : Texts.UpdatingExcavationHistory;
        try
        {
            // Asks for at least one ring; a configured 0 becomes 1.
            var rings = Math.Max(1, _config.HistoryRings);
            // The three reads run one after another. If one throws, the charts are not rebuilt and
            // the finally block still clears the status text.
            _belt1 = ExcavationHistory.Rings(await _cockpitService.GetExcavationHistorySamplesAsync(1, rings));
            _belt2 = ExcavationHistory.Rings(await _cockpitService.GetExcavationHistorySamplesAsync(2, rings));
            _grout = ExcavationHistory.Rings(await _cockpitService.GetGroutHistorySamplesAsync(rings));
            BuildExcavationChart();
            BuildGroutChart();
        }
        finally
        {
            ExcavationHistoryStatusText = string.Empty;
        }
    }

    /// <summary>
    /// Ring length (m) of the selected machine, with the reason when it cannot be used.
    /// </summary>
    private (double? Length, AdvanceDataQualityReason? Reason) RingLength() =>
        _projectMachineContext.SelectedMachine?.RingLength switch
        {
            null => (null, AdvanceDataQualityReason.MissingRingLength),
            <= 0 => (null, AdvanceDataQualityReason.InvalidRingLength),
            var length => (length, null)
        };

    /// <summary>Excavation cross-section (m²) from the configured diameter; null without one.</summary>
    private double? Area => _config.ExcavationDiameter > 0 ? Math.PI / 4 * _config.ExcavationDiameter * _config.ExcavationDiameter : null;

    private void ApplyCurrentAdvance(IReadOnlyList<CurrentAdvancePointResult> points)
    {
        // The last point carries the current ring.
        var last = points.LastOrDefault();
        var (ringLength, ringLengthReason) = RingLength();
        CurrentRing = last?.Ring;
        // The stroke made in the ring so far: while the ring is built the cylinders stand reset again.
        CurrentStroke = points.Max(p => p.Stroke);
        CurrentActualVolume = points.LastOrDefault(p => p.ActualVolume is not null)?.ActualVolume;
        // Converts the ring length from m to mm, for example 1.5 m to 1500 mm; without a ring
        // length it stays null.
        ExpectedStroke = ringLength * 1000;
        // Area in m² times stroke in mm, divided by 1000, gives m³; for example 78.54 × 750 / 1000
        // ≈ 58.9 m³.
        CurrentTheoreticalVolume = Area * CurrentStroke / 1000;
        // For example, 62 m³ actual against 58.9 m³ theoretical gives (62 − 58.9) / 58.9 × 100 ≈
        // 5.3 %. It is null without a positive theoretical volume or without an actual volume.
        CurrentDeviationPercent = CurrentTheoreticalVolume is > 0 && CurrentActualVolume is { } actual
            ? (actual - CurrentTheoreticalVolume.Value) / CurrentTheoreticalVolume.Value * 100
            : null;

        // Collects the reasons why the shown values may be incomplete, in a fixed order, and joins
        // their texts with commas.
        var reasons = new List<AdvanceDataQualityReason>();
        if (ringLengthReason is { } r) reasons.Add(r);
        // Also applies when there are no points at all.
        if (last is null || points.All(p => p.StrokeAbsolute is null)) reasons.Add(AdvanceDataQualityReason.MissingStrokeSamples);
        // A null StrokeAbsolute compares as false, so only real negative values count.
        if (points.Any(p => p.StrokeAbsolute < 0)) reasons.Add(AdvanceDataQualityReason.InvalidStrokeValue);
        if (CurrentActualVolume is null) reasons.Add(AdvanceDataQualityReason.MissingCounterSamples);
        CurrentAdvanceReasonsText = string.Join(", ", reasons.Select(ReasonText));
    }

    private void BuildExcavationChart()
    {
        var (ringLength, _) = RingLength();
        // For example, 78.54 m² × 1.5 m ≈ 117.8 m³; it is null when the area or the ring length is
        // missing.
        TheoreticalRingVolume = Area * ringLength;

        // All rings of either belt scale, sorted; a ring that only one scale recorded gets 0 in
        // the other series.
        _excavationRings = _belt1.Select(r => r.Ring).Union(_belt2.Select(r => r.Ring)).OrderBy(r => r).ToList();
        Fill(ExcavationBeltScale1Values, _excavationRings.Select(r => Find(_belt1, r)?.Volume ?? 0));
        Fill(ExcavationBeltScale2Values, _excavationRings.Select(r => Find(_belt2, r)?.Volume ?? 0));

        var count = _excavationRings.Count;
        var lines = new List<ISeries>();
        // DefaultIfEmpty makes the top 0 when there are no rings.
        var top = ExcavationBeltScale1Values.Concat(ExcavationBeltScale2Values).DefaultIfEmpty().Max();
        if (TheoreticalRingVolume is { } theoretical && count > 0)
        {
            lines.Add(Line(Texts.TheoreticalVolume, theoretical, count, TheoreticalColor, false));
            // Warning and alarm each add a dashed line above and below the theoretical volume. For
            // example, 117.8 m³ with 10 % gives 129.6 and 106.0.
            foreach (var (percent, color, name) in new[] { (_config.WarningPercent, WarningColor, Texts.Warning), (_config.AlarmPercent, AlarmColor, Texts.Alarm) })
            {
                // A percentage of zero or less draws no band.
                if (percent <= 0) continue;
                lines.Add(Line(name, theoretical * (1 + percent / 100), count, color, true));
                lines.Add(Line(name, theoretical * (1 - percent / 100), count, color, true));
            }
            // Raises the top to the widest band; for example, an alarm of 20 % on 117.8 m³ gives
            // 141.4.
            top = Math.Max(top, theoretical * (1 + Math.Max(_config.WarningPercent, _config.AlarmPercent) / 100));
        }
        ExcavationReferenceSeries = lines;
        ExcavationXAxes = [XAxis(Texts.Ring, _excavationRings)];
        ExcavationYAxes = [YAxis(Texts.ExcavationVolume + " (m³)", top)];
    }

    private void BuildGroutChart()
    {
        // Unlike the excavation rings, these keep the order in which ExcavationHistory returned
        // them.
        _groutRings = _grout.Select(r => r.Ring).ToList();
        Fill(GroutChartValues, _grout.Select(r => r.Volume));
        // DefaultIfEmpty makes the average 0 instead of throwing on an empty chart.
        GroutActualAverage = GroutChartValues.DefaultIfEmpty().Average();
        // Averages only rings that have a theoretical volume; with none it is 0.
        GroutTheoreticalAverage = _grout.Where(r => r.Theoretical is not null).Select(r => r.Theoretical!.Value).DefaultIfEmpty().Average();

        var count = _groutRings.Count;
        // The theoretical average is drawn solid and the actual average dashed; with no rings
        // there are no lines.
        GroutReferenceSeries = count == 0
            ? []
            : [Line(Texts.TheoreticalAverage, GroutTheoreticalAverage, count, TheoreticalColor, false), Line(Texts.ActualAverage, GroutActualAverage, count, Belt1Color, true)];
        GroutXAxes = [XAxis(Texts.Ring, _groutRings)];
        // The top covers both the highest column and the theoretical average.
        GroutYAxes = [YAxis(Texts.GroutVolume + " (m³)", Math.Max(GroutChartValues.DefaultIfEmpty().Max(), GroutTheoreticalAverage))];
    }

    /// <summary>The text of the excavation chart's popup for the ring at <paramref name="index"/>; empty outside.</summary>
    public string BuildExcavationHistoryTooltipText(int index)
    {
        // Indexes outside the columns, such as a pointer beyond the first or last ring, give no
        // popup.
        if (index < 0 || index >= _excavationRings.Count) return string.Empty;
        var ring = _excavationRings[index];
        var belt1 = Find(_belt1, ring);
        var belt2 = Find(_belt2, ring);
        var text = new StringBuilder().AppendLine($"{Texts.Ring} {ring}");
        AppendVolume(text, Texts.BeltScale1, belt1);
        AppendVolume(text, Texts.BeltScale2, belt2);
        if (TheoreticalRingVolume is { } theoretical) text.AppendLine($"{Texts.TheoreticalVolume}: {Format(theoretical)} m³");
        // Takes the stroke from belt scale 1, else from belt scale 2. The expected stroke reads
        // "unknown" without a usable ring length.
        if ((belt1 ?? belt2)?.StrokeLength is { } stroke)
            text.AppendLine($"{Texts.StrokeLength}: {stroke.ToString("F0", CultureInfo.CurrentCulture)} mm ({Texts.ExpectedStroke}: {(RingLength().Length * 1000)?.ToString("F0", CultureInfo.CurrentCulture) ?? Texts.Unknown} mm)");
        // Merges both scales' reasons without duplicates; a ring length problem is put first.
        var reasons = (belt1?.Reasons ?? []).Concat(belt2?.Reasons ?? []).Distinct().ToList();
        if (RingLength().Reason is { } lengthReason) reasons.Insert(0, lengthReason);
        if (reasons.Count > 0) text.AppendLine($"{Texts.Reasons}: {string.Join(", ", reasons.Select(ReasonText))}");
        // TrimEnd removes the newline after the last line.
        return text.ToString().TrimEnd();
    }

    /// <summary>The text of the grout chart's popup for the ring at <paramref name="index"/>; empty outside.</summary>
    public string BuildGroutHistoryTooltipText(int index)
    {
        // The index is a grout column, which is the same position in _grout.
        if (index < 0 || index >= _grout.Count) return string.Empty;
        var ring = _grout[index];
        var text = new StringBuilder().AppendLine($"{Texts.Ring} {ring.Ring}");
        text.AppendLine($"{Texts.ActualVolume}: {Format(ring.Volume)} m³");
        if (ring.Theoretical is { } theoretical)
        {
            text.AppendLine($"{Texts.TheoreticalVolume}: {Format(theoretical)} m³");
            // For example, 5.2 m³ against 4.8 m³ theoretical gives 108 %.
            if (theoretical > 0) text.AppendLine($"{Texts.Quantity}: {(ring.Volume / theoretical * 100).ToString("F0", CultureInfo.CurrentCulture)} %");
        }
        if (ring.Reasons.Count > 0) text.AppendLine($"{Texts.Reasons}: {string.Join(", ", ring.Reasons.Select(ReasonText))}");
        return text.ToString().TrimEnd();
    }

    private void AppendVolume(StringBuilder text, string name, RingCounter? ring)
    {
        if (ring is null)
        {
            text.AppendLine($"{name}: {Texts.NoData}");
            return;
        }
        // Compares the volume with the theoretical volume for the ring's own stroke. For example,
        // 78.54 m² × 1500 mm / 1000 ≈ 117.8 m³, so 120 m³ shows "+1.9 %". The format always shows
        // the sign.
        var deviation = TheoreticalRingVolume is > 0 && ring.StrokeLength is > 0 && Area is { } area
            ? $" ({((ring.Volume / (area * ring.StrokeLength.Value / 1000) - 1) * 100).ToString("+0.0;-0.0;0.0", CultureInfo.CurrentCulture)} %)"
            : string.Empty;
        text.AppendLine($"{name}: {Format(ring.Volume)} m³{deviation}");
    }

    /// <summary>
    /// One decimal in the user's culture.
    /// </summary>
    private static string Format(double value) => value.ToString("F1", CultureInfo.CurrentCulture);

    /// <summary>
    /// If a ring appears more than once, the last entry wins.
    /// </summary>
    private static RingCounter? Find(IReadOnlyList<RingCounter> rings, int ring) => rings.LastOrDefault(r => r.Ring == ring);

    /// <summary>
    /// Refills the collection in place so that the series bound to it keep it.
    /// </summary>
    private static void Fill(ObservableCollection<double> target, IEnumerable<double> values)
    {
        target.Clear();
        foreach (var value in values) target.Add(value);
    }

    /// <summary>
    /// A flat line with one point per column, so it spans the same width as the columns.
    /// </summary>
    private static LineSeries<double> Line(string name, double value, int count, SKColor color, bool dashed) => new()
    {
        Name = name,
        Values = Enumerable.Repeat(value, count).ToArray(),
        Fill = null,
        GeometrySize = 0,
        GeometryFill = null,
        GeometryStroke = null,
        LineSmoothness = 0,
        IsHoverable = false,
        Stroke = new SolidColorPaint(color, 2) { PathEffect = dashed ? new DashEffect([6, 4]) : null }
    };

    /// <summary>Ring numbers as labels; limits half a ring beyond the first and last (the popup maps the pointer with them).</summary>
    private static Axis XAxis(string name, List<int> rings) => new()
    {
        Name = name,
        Labels = rings.Select(r => r.ToString(CultureInfo.CurrentCulture)).ToArray(),
        MinLimit = -0.5,
        MaxLimit = Math.Max(rings.Count, 1) - 0.5,
        NamePaint = new SolidColorPaint(AxisColor),
        LabelsPaint = new SolidColorPaint(AxisColor),
        TextSize = 11,
        NameTextSize = 12
    };

    private static Axis YAxis(string name, double top) => new()
    {
        Name = name,
        MinLimit = 0,
        MaxLimit = top > 0 ? top * 1.1 : 1,
        NamePaint = new SolidColorPaint(AxisColor),
        LabelsPaint = new SolidColorPaint(AxisColor),
        SeparatorsPaint = new SolidColorPaint(AxisColor.WithAlpha(60)),
        TextSize = 11,
        NameTextSize = 12
    };

    private string ReasonText(AdvanceDataQualityReason reason) =>
        _languageService.GetAppText($"AdvanceQuality{reason}", reason.ToString());

    private void SetTexts()
    {
        string T(string key, string fallback) => _languageService.GetAppText(key, fallback);
        Texts = new ExcavationAnalysisLocalizedTexts
        {
            CurrentAdvance = T("CurrentAdvance", "Current advance"),
            Advance = T("SegmentAdvance", "Advance"),
            Alarm = T("Alarm", "Alarm"),
            TheoreticalVolume = T("TheoreticalVolume", "Theoretical volume"),
            BeltScale1 = T("BeltScale1", "Belt scale 1"),
            BeltScale2 = T("BeltScale2", "Belt scale 2"),
            Warning = T("Warning", "Warning"),
            ExcavationVolume = T("ExcavationVolume", "Excavation volume"),
            LoadingExcavationHistory = T("LoadingExcavationHistory", "Loading excavation history..."),
            UpdatingExcavationHistory = T("UpdatingExcavationHistory", "Updating excavation history..."),
            Average = T("Average", "Average"),
            LastAdvances = string.Format(CultureInfo.CurrentCulture, T("LastAdvances", "Last {0} advances"), _config.HistoryRings),
            CurrentRing = T("CurrentRing", "Current ring"),
            GroutVolume = T("GroutVolume", "Grout volume"),
            Ring = T("Ring", "Ring"),
            ActualVolume = T("ActualVolume", "Actual volume"),
            Stroke = T("Stroke", "Stroke"),
            Excavation = T("Excavation", "Excavation"),
            Theoretical = T("Theoretical", "Theoretical"),
            TheoreticalAverage = T("TheoreticalAverage", "Theoretical average"),
            ActualAverage = T("ActualAverage", "Actual average"),
            Quantity = T("Quantity", "Quantity"),
            Unknown = T("Unknown", "unknown"),
            NoData = T("SegmentNoData", "No data"),
            Reasons = T("Reasons", "Reasons"),
            ExpectedStroke = T("ExpectedStroke", "Expected stroke"),
            Grout = T("Grout", "Grout"),
            ActualExcavationVolume = T("ActualExcavationVolume", "Actual excavation volume"),
            StrokeLength = T("StrokeLength", "Stroke length")
        };
    }

    private void OnLanguageChanged(object? sender, SupportedLanguage language)
    {
        SetTexts();
        // The chart lines and axes take their names from Texts, so they are rebuilt with the new
        // language.
        BuildExcavationChart();
        BuildGroutChart();
    }

    public override void Dispose()
    {
        // Ends the timer before unsubscribing, so no refresh is posted after disposal.
        Stop();
        _languageService.LanguageChanged -= OnLanguageChanged;
        base.Dispose();
    }
}
