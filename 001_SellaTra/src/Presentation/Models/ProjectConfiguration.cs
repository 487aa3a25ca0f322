/*
 * Holds the list of known projects and the chosen one, which may be null.
 */
using System.Collections.Generic;

namespace SellaTra.Presentation.Models;

public class ProjectConfiguration
{
    public List<Project> Projects { get; set; } = new();
    public Project? SelectedProject { get; set; }
}
