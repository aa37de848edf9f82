/*
 * Read-only wrapper that exposes a Project's alias, location and junction bindings for display.
 */
using System.Collections.Generic;
using MelnoRia.JunctionManager.Core.Data;

namespace MelnoRia.JunctionManager.Elements
{
    public class ProjectInfo
    {
        private readonly Project _project;

        public Project Project
        {
            get { return _project; }
        }

        public ProjectInfo(Project project)
        {
            _project = project;
        }

        public string Alias
        {
            get { return _project.Alias; }
        }

        public string Location
        {
            get { return _project.Location; }
        }

        public IEnumerable<ProjectJunctionBinding> Bindings
        {
            get { return _project.Bindings; }
        }

        /// <summary>
        /// Healthy reports only the project's Active flag and performs no checks of its own.
        /// </summary>
        public bool Healthy
        {
            get { return _project.Active; }
        }
    }
}
