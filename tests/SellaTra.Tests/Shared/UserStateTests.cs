/*
 * Checks ConfigurationService and its UserStateStore: a fresh service reads saved settings back,
 * ApiEndpointResolver prefers the saved API address to configuration, and saving announces each
 * changed setting and updates NumberFormatService's separators.
 */
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using SellaTra.Application.Configuration;
using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;

namespace SellaTra.Tests.Shared;

[Collection(UserStateFileCollection.Name)]
public class UserStateTests : IDisposable
{
    private readonly UserStateFile _stateFile = new();

    /// <summary>
    /// Each test starts without a state file, and Dispose removes it again.
    /// </summary>
    public UserStateTests() => _stateFile.Delete();

    /// <summary>
    /// Each call makes a new store, so reading state from a second service has to go through the
    /// file.
    /// </summary>
    private static ConfigurationService NewService() =>
        new(new UserStateStore(NullLogger<UserStateStore>.Instance), Fake<IProjectMachineContext>.With(new()), NullLogger<ConfigurationService>.Instance);

    [AvaloniaFact]
    public async Task SavedStateIsReadAgainAndItsAddressBeatsConfiguration()
    {
        var service = NewService();
        var state = await service.GetUserStateAsync();
        state.UserPreferences.Settings.ApiBaseUrl = "http://127.0.0.1:6100";
        state.UserPreferences.Settings.KeepLoggedIn = true;
        await service.SaveUserStateAsync(state);

        var loaded = await NewService().GetUserStateAsync();
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["ApiBaseUrl"] = "http://localhost:7000" }).Build();

        Assert.True(loaded.UserPreferences.Settings.KeepLoggedIn);
        // The saved address is returned although configuration holds another one.
        Assert.Equal("http://127.0.0.1:6100", ApiEndpointResolver.Resolve(configuration));
    }

    [AvaloniaFact]
    public async Task SavingAnnouncesEachChangedSettingAndNumbersFollowTheSeparators()
    {
        var service = NewService();
        var numberFormat = new NumberFormatService(service, NullLogger<NumberFormatService>.Instance);
        var changed = new List<string>();
        // NumberFormatChanged can arrive after SaveUserStateAsync returns, so the test waits for
        // it, failing with a timeout after five seconds.
        var formatChanged = new TaskCompletionSource();
        service.SettingsChanged += (_, e) => changed.Add(e.SettingName);
        numberFormat.NumberFormatChanged += (_, _) => formatChanged.TrySetResult();

        var state = await service.GetUserStateAsync();
        state.UserPreferences.Settings.GroupSeparator = "'";
        state.UserPreferences.Settings.DecimalSeparator = ",";
        await service.SaveUserStateAsync(state);
        await formatChanged.Task.WaitAsync(TimeSpan.FromSeconds(5));

        // Both changed separators are announced once each; sorting removes any order dependence.
        Assert.Equal(["DecimalSeparator", "GroupSeparator"], changed.Order());
        // With group separator ' and decimal separator comma, 1234.5 in N2 format reads 1'234,50.
        Assert.Equal("1'234,50", 1234.5.ToString("N2", numberFormat.GetNumberFormatInfo()));
    }

    public void Dispose() => _stateFile.Delete();
}
