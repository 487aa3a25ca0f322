/*
 * Picks the API base URL. A URL saved in the user's state file wins if it is an absolute http or
 * https address. Otherwise the "ApiBaseUrl" configuration value is used, and failing that a
 * localhost default. The file is read again on every Resolve call.
 */
using SellaTra.Application.Services;
using SellaTra.Presentation.Models.State;
using Microsoft.Extensions.Configuration;
using System.Text.Json;

namespace SellaTra.Application.Configuration;

public static class ApiEndpointResolver
{
    private const string DefaultApiBaseUrl = "http://localhost:5096";
    private static readonly JsonSerializerOptions ReadJsonOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    public static string Resolve(IConfiguration configuration)
    {
        // Only the saved preference is validated and trimmed; this fallback is returned as is.
        var configuredBaseUrl = configuration["ApiBaseUrl"] ?? DefaultApiBaseUrl;
        var preferredBaseUrl = ReadConfiguredApiBaseUrl();

        return IsValidApiBaseUrl(preferredBaseUrl)
            ? preferredBaseUrl!.Trim()
            : configuredBaseUrl;
    }

    public static bool IsValidApiBaseUrl(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        // Relative values or other schemes such as ftp are rejected.
        return Uri.TryCreate(value.Trim(), UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    private static string? ReadConfiguredApiBaseUrl()
    {
        // The file read is skipped in the browser, so configuration decides there.
        if (OperatingSystem.IsBrowser())
        {
            return null;
        }

        try
        {
            var stateFilePath = UserStateStore.FilePath;
            if (!File.Exists(stateFilePath))
            {
                return null;
            }

            using var stream = File.OpenRead(stateFilePath);
            var state = JsonSerializer.Deserialize<UserState>(stream, ReadJsonOptions);
            return state?.UserPreferences?.Settings?.ApiBaseUrl;
        }
        catch
        {
            // Any read or JSON failure is treated as no saved preference.
            return null;
        }
    }
}
