using SellaTra.Presentation.Models.Api;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Payload of ProjectChanged: the project now selected.
    /// </summary>
    public class ProjectChangedEventArgs : EventArgs
    {
        public BackendProjectDto NewProject { get; }

        public ProjectChangedEventArgs(BackendProjectDto newProject)
        {
            NewProject = newProject;
        }
    }
}
