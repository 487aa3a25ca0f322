/*
 * Root configuration object holding a list of project entries, empty by default.
 */
using Avalonia.Media.Imaging;

namespace SellaTra.Presentation.Models;

public class AppConfiguration
{
    public List<ProjectConfig> Projects { get; set; } = [];
}
