using System.Text.Json;
using Microsoft.Extensions.Logging;
using SellaTra.Presentation.Models.State;

namespace SellaTra.Application.Services;

/// <summary>
/// The user state file {BaseDir}/Data/user-state.json, read the way ApiEndpointResolver reads it.
/// One instance holds the state in memory, so the configuration service and the project/machine
/// context change the same object and neither overwrites the other's values.
/// </summary>
public class UserStateStore
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private readonly SemaphoreSlim _lock = new(1, 1);
    private readonly ILogger<UserStateStore> _logger;
    private UserState? _state;
    /// <summary>The state as the file holds it (last read or written).</summary>
    private string? _savedJson;

    public UserStateStore(ILogger<UserStateStore> logger)
    {
        _logger = logger;
    }

    public static string FilePath => Path.Combine(AppContext.BaseDirectory, "Data", "user-state.json");

    /// <summary>
    /// The state in memory, read from the file on first use; a missing or unreadable file gives
    /// a new state.
    /// </summary>
    public async Task<UserState> GetAsync()
    {
        await _lock.WaitAsync();
        try
        {
            return _state ??= await ReadAsync();
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Makes <paramref name="state"/> the state in memory, writes it and returns the state the
    /// file held before.
    /// </summary>
    public async Task<UserState> SaveAsync(UserState state)
    {
        await _lock.WaitAsync();
        try
        {
            _state ??= await ReadAsync();
            var previous = Deserialize(_savedJson) ?? new UserState();
            var json = JsonSerializer.Serialize(state, JsonOptions);
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            await File.WriteAllTextAsync(FilePath, json);
            _state = state;
            _savedJson = json;
            return previous;
        }
        finally
        {
            _lock.Release();
        }
    }

    private async Task<UserState> ReadAsync()
    {
        try
        {
            _savedJson = File.Exists(FilePath) ? await File.ReadAllTextAsync(FilePath) : null;
        }
        catch (IOException ex)
        {
            _logger.LogWarning(ex, "User state {Path} could not be read", FilePath);
            _savedJson = null;
        }

        var state = Deserialize(_savedJson);
        if (state == null && _savedJson != null)
        {
            _logger.LogWarning("User state {Path} is not valid; starting from defaults", FilePath);
        }

        return state ?? new UserState();
    }

    private static UserState? Deserialize(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        try
        {
            var state = JsonSerializer.Deserialize<UserState>(json, JsonOptions);
            // Missing sections read as null; the model's defaults stand in for them.
            if (state != null)
            {
                state.UserPreferences ??= new UserPreferences();
                state.UserPreferences.Settings ??= new UserSettings();
                state.UserPreferences.ProjectPreferences ??= new();
            }
            return state;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
