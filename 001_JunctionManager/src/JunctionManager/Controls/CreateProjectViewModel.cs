/*
 * Backs the create-project dialog by holding a project name and location and reporting whether
 * both are acceptable. Setting either property raises change events for the matching validity flag
 * and for Problem, so bound controls re-evaluate them. Browse fills Location from a folder picker.
 * Ok builds a Project with no bindings only when both values pass, passes its ProjectInfo to
 * OnSave and closes the screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using MelnoRia.JunctionManager.Core;
using MelnoRia.JunctionManager.Core.Data;
using MelnoRia.JunctionManager.Elements;
using WPFFolderBrowser;

namespace MelnoRia.JunctionManager.Controls
{
    public class CreateProjectViewModel : Screen
    {
        /// <summary>
        /// Receives the created project when Ok succeeds; assigned by whoever opens this dialog.
        /// </summary>
        public Action<ProjectInfo> OnSave;

        /// <summary>
        /// Names of existing projects, copied once at construction, so later changes to the source
        /// sequence are not seen.
        /// </summary>
        private readonly string[] _projects;
        private string _projectName;
        public string ProjectName
        {
            get
            {
                return _projectName;
            }
            set
            {
                _projectName = value;
                // ProjectValid and Problem are computed from ProjectName, so they must be
                // re-announced whenever it changes or the view keeps showing stale values.
                NotifyOfPropertyChange(() => ProjectName);
                NotifyOfPropertyChange(() => ProjectValid);
                NotifyOfPropertyChange(() => Problem);
            }
        }

        public bool ProjectValid
        {
            // Uses ordinal, case-sensitive string comparison: with "Home" already in _projects,
            // "home" is accepted and "Home" is rejected.
            get { return !string.IsNullOrEmpty(ProjectName) && Array.TrueForAll(_projects, p => p != ProjectName); }
        }

        private string _location;

        public string Location
        {
            get { return _location; }
            set
            {
                _location = value;
                NotifyOfPropertyChange(() => Location);
                NotifyOfPropertyChange(() => LocationValid);
                NotifyOfPropertyChange(()=>Problem);
            }
        }

        public bool LocationValid
        {
            get
            {
                // A null or empty Location makes Directory.Exists return false, so a fresh dialog
                // starts invalid.
                return Directory.Exists(Location);
            }
        }

        public string Problem
        {
            get
            {
                if (!ProjectValid)
                {
                    // Name problems take precedence, so a missing location is only reported once
                    // the name is acceptable.
                    return string.IsNullOrEmpty(ProjectName) ? "No project name specified." : "Project name already in use.";
                }
                if (!LocationValid)
                {
                    return "Location must be a valid directory.";
                }
                return string.Empty;
            }
        }

        private string _lastPath;

        public CreateProjectViewModel(ProjectInfo info, IEnumerable<string> projects)
        {
            _projects = projects.ToArray();
            Location = info.Location;
            ProjectName = info.Alias;
        }

        /// <summary>
        /// ProjectName and Location stay null, so Problem first reports that no project name is
        /// given.
        /// </summary>
        public CreateProjectViewModel(IEnumerable<string> projects)
        {
            _projects = projects.ToArray();
        }

        public void Browse()
        {
            var dialog = new WPFFolderBrowserDialog("Browse for the target directory of the project junctions.")
                {
                    InitialDirectory = _lastPath
                };
            var result = dialog.ShowDialog();
            // ShowDialog returns a nullable bool; null or false means the picker was cancelled and
            // nothing changes.
            if (result != null && result.Value)
            {
                // Remembers the choice so the next Browse in this dialog opens at the same folder.
                Location = _lastPath = dialog.FileName;
            }
        }

        public void Ok()
        {
            // Invalid input just leaves the dialog open; the reason is already visible through
            // Problem.
            if(!ProjectValid || !LocationValid)
                return;
            var newProject = new Project(ProjectName, Location, new List<ProjectJunctionBinding>(), new BindingMapper(new List<JunctionBinding>()));
            var pInfo = new ProjectInfo(newProject);
            OnSave.SafeInvoke(pInfo);
            TryClose();
        }
    }
}
