/*
 * Checks the order in which ApiEndpointResolver picks the API base address: a valid saved
 * preference in the user state file first, then the ApiBaseUrl configuration value, then a fixed
 * default. The tests share the user state file collection, and Dispose deletes the file after each
 * test.
 */
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.Configuration;
using SellaTra.Application.Configuration;

namespace SellaTra.Tests.Core;

[Collection(UserStateFileCollection.Name)]
public class ApiEndpointResolverTests : IDisposable
{
    private readonly UserStateFile _stateFile = new();

    private static IConfiguration Config(string? apiBaseUrl) =>
        new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["ApiBaseUrl"] = apiBaseUrl }).Build();

    [AvaloniaFact]
    public void SavedPreferenceBeatsConfiguration()
    {
        _stateFile.Write("""{ "userPreferences": { "settings": { "apiBaseUrl": " http://127.0.0.1:6000 " } } }""");

        // Spaces around the saved value are trimmed.
        Assert.Equal("http://127.0.0.1:6000", ApiEndpointResolver.Resolve(Config("http://localhost:7000")));
    }

    [AvaloniaFact]
    public void InvalidPreferenceIsIgnored()
    {
        // A non-http address is ignored, so the configuration value applies.
        _stateFile.Write("""{ "userPreferences": { "settings": { "apiBaseUrl": "ftp://elsewhere" } } }""");

        Assert.Equal("http://localhost:7000", ApiEndpointResolver.Resolve(Config("http://localhost:7000")));
    }

    [AvaloniaFact]
    public void WithoutPreferenceOrConfigurationTheDefaultApplies()
    {
        _stateFile.Delete();

        Assert.Equal("http://localhost:5096", ApiEndpointResolver.Resolve(Config(null)));
    }

    public void Dispose() => _stateFile.Delete();
}
