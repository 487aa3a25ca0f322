namespace SellaTra.Tests;

/// <summary>
/// The user state file the program reads from its base directory; tests that touch it run one at a time.
/// </summary>
public sealed class UserStateFile
{
    public static string FilePath => Path.Combine(AppContext.BaseDirectory, "Data", "user-state.json");

    public void Write(string json)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, json);
    }

    public void Delete()
    {
        if (File.Exists(FilePath)) File.Delete(FilePath);
    }
}

[CollectionDefinition(Name, DisableParallelization = true)]
public class UserStateFileCollection
{
    public const string Name = "user state file";
}
