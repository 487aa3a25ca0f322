/*
 * Turns one read of a machine's latest samples into a ProjectTags snapshot kept in
 * CurrentProjectTags, and raises ProjectTagsRefreshed when a read replaced it. The background loop
 * runs PollAsync, which calls RefreshNowAsync, which calls GetProjectTagsAsync. _pollingCts and
 * _pollingTask are the state that start and stop share, and a start always stops the previous loop
 * first.
 */
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models;
using SellaTra.Presentation.Models.Cockpit;
using SellaTra.Presentation.Models.IoTag;
using SellaTra.Presentation.Models.ProjectTags;

namespace SellaTra.Application.Services;

/// <summary>
/// Snapshot of a machine's live tags, built from one read of all its latest samples
/// (<see cref="ILiveDataService.GetLatestAllSensorDataAsync"/>): every sample as SensorData, and
/// the IO samples also as IoTagData by tag id. Background polling runs at the diagnosis refresh
/// interval.
/// </summary>
public class ProjectTagsService : IProjectTagsService, IDisposable
{
    private readonly ILiveDataService _liveDataService;
    private readonly IRefreshIntervalProvider _refreshIntervalProvider;
    private readonly ILogger<ProjectTagsService> _logger;
    private CancellationTokenSource? _pollingCts;
    private Task? _pollingTask;

    public ProjectTagsService(ILiveDataService liveDataService, IRefreshIntervalProvider refreshIntervalProvider, ILogger<ProjectTagsService> logger)
    {
        _liveDataService = liveDataService;
        _refreshIntervalProvider = refreshIntervalProvider;
        _logger = logger;
    }

    public ProjectTags? CurrentProjectTags { get; private set; }

    public event EventHandler<ProjectTags>? ProjectTagsRefreshed;

    public async Task<ProjectTags> GetProjectTagsAsync(string machineCode, CancellationToken cancellationToken = default)
    {
        var samples = await _liveDataService.GetLatestAllSensorDataAsync(machineCode, cancellationToken);
        var tags = new ProjectTags();
        // An empty read (also a backend out of reach) keeps the last snapshot.
        if (samples.Count == 0) return CurrentProjectTags ?? tags;
        foreach (var sample in samples)
        {
            // Every sample goes into SensorData, duplicates included. DataType is compared
            // lowercased, so "BOOL" maps to Boolean and "integer" to Integer, while null or any
            // other text maps to Double.
            tags.SensorData.Add(new SensorData
            {
                Id = sample.Id,
                SensorId = sample.SensorId,
                ServerName = sample.ServerName,
                MachineCode = sample.MachineCode,
                PlcSource = sample.PlcSource,
                SensorType = sample.SensorType,
                DataType = sample.DataType?.ToLowerInvariant() switch
                {
                    "bool" or "boolean" => SensorDataType.Boolean,
                    "int" or "integer" => SensorDataType.Integer,
                    _ => SensorDataType.Double
                },
                ValueNumeric = sample.ValueNumeric,
                ValueBoolean = sample.ValueBoolean,
                ValueInteger = sample.ValueInteger,
                Timestamp = sample.Timestamp.DateTime
            });

            // Only IO samples also fill AllIoTagData, keyed by SensorId; a later sample with the
            // same id overwrites the earlier one.
            if (sample.SensorType == SensorType.IO)
            {
                // ValueInteger is used first, then ValueBoolean as 1 or 0, then ValueNumeric
                // rounded to even, or 0 when all three are null. For example, 0.6 gives 1 and
                // active, while 0.5 gives 0 and inactive.
                var value = sample.ValueInteger ?? (sample.ValueBoolean is { } on ? (on ? 1 : 0) : (int)Math.Round(sample.ValueNumeric ?? 0));
                tags.AllIoTagData[sample.SensorId] = new IoTagData { TagValueAsInt = value, IsActive = value != 0 };
            }
        }

        CurrentProjectTags = tags;
        return tags;
    }

    public async Task StartBackgroundRefreshAsync(string machineCode)
    {
        await StopBackgroundRefreshAsync();
        var cts = new CancellationTokenSource();
        _pollingCts = cts;
        _pollingTask = PollAsync(machineCode, cts.Token);
    }

    public async Task StopBackgroundRefreshAsync()
    {
        // Exchange hands the source to one caller only, so concurrent stops cancel and dispose it
        // once; a later stop finds null and returns.
        var cts = Interlocked.Exchange(ref _pollingCts, null);
        if (cts == null) return;

        cts.Cancel();
        try
        {
            // Awaiting the loop means no refresh is still running when the stop returns; the loop
            // ends through OperationCanceledException, which is the expected outcome and is
            // swallowed.
            if (_pollingTask != null) await _pollingTask;
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            cts.Dispose();
        }
    }

    public async Task RefreshNowAsync(string machineCode, CancellationToken cancellationToken = default)
    {
        var previous = CurrentProjectTags;
        var tags = await GetProjectTagsAsync(machineCode, cancellationToken);
        // This is a reference comparison. An empty read returns the old snapshot without storing
        // anything, so no event is raised. A non-empty read stores a new object and raises the
        // event even when the values are unchanged.
        if (CurrentProjectTags != previous) ProjectTagsRefreshed?.Invoke(this, tags);
    }

    /// <summary>
    /// Refreshes at once, then at every interval; a failed refresh is logged and the next one
    /// tried.
    /// </summary>
    private async Task PollAsync(string machineCode, CancellationToken cancellationToken)
    {
        // The interval is read once per loop; a changed provider value applies from the next
        // StartBackgroundRefreshAsync.
        using var timer = new PeriodicTimer(_refreshIntervalProvider.DiagnosisInterval);
        do
        {
            try
            {
                await RefreshNowAsync(machineCode, cancellationToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogError(ex, "Refreshing the project tags of {MachineCode} failed", machineCode);
            }
        }
        while (await timer.WaitForNextTickAsync(cancellationToken));
    }

    public void Dispose()
    {
        _pollingCts?.Cancel();
    }
}
