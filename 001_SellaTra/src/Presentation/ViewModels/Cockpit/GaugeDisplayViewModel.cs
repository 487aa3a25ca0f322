using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Cockpit;

namespace SellaTra.Presentation.ViewModels.Cockpit;

/// <summary>
/// One gauge place of the cockpit home page. It holds the gauges configured for its slot and
/// shows one of them; the exchange button steps to the next.
/// </summary>
public partial class GaugeDisplayViewModel : ViewModelBase
{
    private readonly IReadOnlyList<GaugeState> _gauges;
    private readonly ILiveDataService _liveDataService;
    private readonly Func<int, string> _titleOf;
    private int _index;

    [ObservableProperty]
    private GaugeState _gauge;

    [ObservableProperty]
    private string _title = string.Empty;

    /// <param name="titleOf">The gauge's title from its Label text id (current language).</param>
    public GaugeDisplayViewModel(IReadOnlyList<GaugeState> gauges, ILiveDataService liveDataService, Func<int, string> titleOf)
    {
        _gauges = gauges;
        _liveDataService = liveDataService;
        _titleOf = titleOf;
        _gauge = gauges[0];
        _title = titleOf(_gauge.Label);
    }

    public bool CanSwitchGauge => _gauges.Count > 1;

    /// <summary>Shows the next gauge of the slot (after the last, the first again).</summary>
    [RelayCommand]
    private void SwitchGauge()
    {
        _index = (_index + 1) % _gauges.Count;
        Gauge = _gauges[_index];
        Title = _titleOf(Gauge.Label);
    }

    /// <summary>
    /// Reads the latest values of all gauges of the slot, so a switch shows a current value at
    /// once, and renews the title (the language may have changed). Gauges without a reading keep
    /// their value.
    /// </summary>
    public async Task RefreshValuesAsync(string machineCode)
    {
        var readings = (await _liveDataService.GetSensorDataAsync(_gauges.Select(g => g.SensorId).Distinct(), machineCode)).ToList();
        foreach (var gauge in _gauges)
        {
            var reading = readings.Where(r => r.SensorId == gauge.SensorId).MaxBy(r => r.Timestamp);
            if ((reading?.ValueNumeric ?? reading?.ValueInteger) is { } value) gauge.Value = value;
        }
        Title = _titleOf(Gauge.Label);
    }
}
