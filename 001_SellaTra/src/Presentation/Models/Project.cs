/*
 * Project holds a project's identity, active flag and planned size, with defaults of 100 rings and
 * 1000.0 length; ProjectConfig extends it with application settings.
 */
namespace SellaTra.Presentation.Models;

using SellaTra.Presentation.Models.Configuration;

public class Project
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string Code { get; set; } = string.Empty;

    public bool IsActive { get; set; } = true;

    public string Description { get; set; } = string.Empty;

    public int TotalRings { get; set; } = 100;

    public double TotalLength { get; set; } = 1000.0;

    public Project()
    {
    }

    /// <summary>
    /// Code is not a parameter, so it stays empty after this constructor.
    /// </summary>
    public Project(string id, string name, bool isActive = true, string description = "",
        int totalRings = 100, double totalLength = 1000.0)
    {
        Id = id;
        Name = name;
        IsActive = isActive;
        Description = description;
        TotalRings = totalRings;
        TotalLength = totalLength;
    }
}

public class ProjectConfig : Project
{
    /// <summary>
    /// The new keyword hides Project.Code rather than overriding it, so code that holds a
    /// ProjectConfig typed as Project reads and writes a separate base value.
    /// </summary>
    public new string Code { get; set; } = string.Empty;
    public ApplicationSettings ApplicationSettings { get; set; } = new();

    public ProjectConfig() : base()
    {
    }
}
