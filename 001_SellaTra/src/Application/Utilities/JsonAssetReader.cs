namespace SellaTra.Application.Utilities;

/// <summary>
/// Reads the JSON data files shipped beside the application.
/// </summary>
public static class JsonAssetReader
{
    /// <summary>
    /// The whole file as text, or null when the file (or its folder) does not exist.
    /// Other I/O errors propagate to the caller.
    /// </summary>
    public static async Task<string?> ReadAllTextAsync(string path)
    {
        if (!File.Exists(path))
            return null;

        try
        {
            return await File.ReadAllTextAsync(path);
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            // Removed between the check and the read.
            return null;
        }
    }
}
