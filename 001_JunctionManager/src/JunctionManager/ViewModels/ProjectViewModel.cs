/*
 * Edits one project's junction folder (Location) and its list of bindings, starting from a
 * ProjectInfo and the includes available to it. Changing the location or the bindings marks the
 * screen dirty, and Ok only closes the screen when nothing changed. Otherwise Ok makes sure the
 * new folder exists and offers to remove junctions left in the old folder. It then builds a new
 * Project from the edited values, activates its junctions, passes the resulting ProjectInfo to
 * OnSave once and closes. AddBinding offers only includes whose alias is not yet bound, and
 * RemoveBinding moves the selection to a neighbouring binding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using MelnoRia.JunctionManager.Controls;
using MelnoRia.JunctionManager.Core;
using MelnoRia.JunctionManager.Core.Data;
using MelnoRia.JunctionManager.Elements;
using MelnoRia.JunctionManager.Framework;
using WPFFolderBrowser;

namespace MelnoRia.JunctionManager.ViewModels
{
    public class ProjectViewModel : StatefullTitleScreen
    {
        #region Private

        /// <summary>
        /// The values as loaded; Location is compared against it to decide dirtiness, and Ok uses
        /// it to find the old folder.
        /// </summary>
        private readonly ProjectInfo _projectInfo;
        /// <summary>
        /// Candidates for new bindings; AddBinding leaves out aliases already present in Bindings.
        /// </summary>
        private readonly ObservableCollection<IncludeInfo> _includes;
        private ObservableCollection<ProjectJunctionBindingInfo> _bindings = new ObservableCollection<ProjectJunctionBindingInfo>();
        private ProjectJunctionBindingInfo _selectedBinding;
        private string _alias;
        /// <summary>
        /// Remembers the last folder chosen so the next Browse starts there.
        /// </summary>
        private string _lastPath;
        private string _location;

        #endregion

        /// <summary>
        /// Ok invokes it with the saved ProjectInfo and then clears it, so it fires at most once
        /// per save.
        /// </summary>
        public Action<ProjectInfo> OnSave;

        public ProjectJunctionBindingInfo SelectedBinding
        {
            get { return _selectedBinding; }
            set
            {
                _selectedBinding = value;
                NotifyOfPropertyChange(() => SelectedBinding);
                // Raised with every selection change so the remove action is enabled or disabled
                // to match.
                NotifyOfPropertyChange(() => CanRemoveBinding);
            }
        }

        public ObservableCollection<ProjectJunctionBindingInfo> Bindings
        {
            get { return _bindings; }
            set
            {
                _bindings = value;
                NotifyOfPropertyChange(() => Bindings);
            }
        }

        public string Alias
        {
            get { return _alias; }
            set
            {
                _alias = value;
                NotifyOfPropertyChange(() => Alias);
            }
        }

        public string Location
        {
            get { return _location; }
            set
            {
                _location = value;
                // Only a location that differs from the stored one marks the screen dirty; setting
                // it back does not make the screen clean again.
                if(_projectInfo.Location != _location)
                    MakeDirty();
                NotifyOfPropertyChange(() => Location);
                NotifyOfPropertyChange(()=>IsValidPath);
            }
        }

        /// <summary>
        /// Checked on disk each time it is read, and re-raised whenever Location changes.
        /// </summary>
        public bool IsValidPath {get { return Directory.Exists(Location); } }

        public ProjectViewModel(ProjectInfo projectInfo, ObservableCollection<IncludeInfo> includes)
        {
            _projectInfo = projectInfo;
            _includes = includes;
            Location = projectInfo.Location;
            Alias = projectInfo.Alias;

            // Each binding wrapper gets a delegate to Aliases rather than a snapshot, so it always
            // sees the aliases currently bound.
            Bindings =
                _projectInfo.Bindings.Select(b => new ProjectJunctionBindingInfo(b, () => Aliases))
                    .ToObservable();
        }

        public void Browse()
        {
            WPFFolderBrowserDialog dlg = new WPFFolderBrowserDialog("Select the folder where the junctions will be stored.")
            {
                InitialDirectory = _lastPath
            };
            bool? result = dlg.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true applies the chosen folder.
            if (result.HasValue && result.Value)
            {
                Location = _lastPath = dlg.FileName;
            }
        }

        public void Ok()
        {
            // When no change was recorded, Ok just closes without saving or calling OnSave.
            if (IsDirty())
            {
                if (!IsValidPath)
                {
                    // If the user declines to create the folder, or creating it fails, the screen
                    // stays open and dirty.
                    if (MessageBox.Show(
                        string.Format(
                            "The path '{0}' does not exist. Do you want to create the directory?",
                            Location), "Location not valid", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        try
                        {
                            Directory.CreateDirectory(Location);
                        }
                        catch (Exception exc)
                        {
                            MessageBox.Show("Could not create directory! " + Environment.NewLine +
                                            exc.Message);
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                // Runs only when the folder changed and the old one still exists; each direct
                // subfolder that is a junction point is collected.
                if (Location != _projectInfo.Location && Directory.Exists(_projectInfo.Location))
                {
                    var old = new DirectoryInfo(_projectInfo.Location);
                    var oldJunctions =
                        old.EnumerateDirectories().Where(junction => JunctionPoint.Exists(junction.FullName)).Select(
                            junction => junction.FullName).ToList();
                    if (oldJunctions.Any() &&
                        MessageBox.Show(
                            string.Format(
                                "At the old location ('{0}') are {1} active junctions, that will no longer be managed by this program. Do you want to remove them?",
                                _projectInfo.Location, oldJunctions.Count), "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        foreach (var junc in oldJunctions)
                        {
                            // Errors are ignored for each junction separately, so one failed
                            // deletion does not stop the rest.
                            try
                            {
                                JunctionPoint.Delete(junc);
                            }
                                // ReSharper disable EmptyGeneralCatchClause
                            catch
                                // ReSharper restore EmptyGeneralCatchClause
                            {
                                //may fail, but nothing to do - we'll lose that directory
                            }
                        }
                    }
                }

                // The saved project keeps the original alias and mapper; only the location and the
                // bindings come from this screen.
                var project = new Project(_projectInfo.Alias, Location, Bindings.Select(b => b.Binding).ToList(),
                                          _projectInfo.Project.Mapper);
                var info = new ProjectInfo(project);
                foreach(var junc in project.Junctions)
                {
                    // A failed activation is reported but does not stop the save, and the
                    // remaining junctions are still activated.
                    if(!junc.Activate())
                    {
                        MessageBox.Show(string.Format("Activation of the junction '{0}' failed. Problem: {1}", junc.JunctionPath, junc.ProblemDescription));
                    }
                }
                
                OnSave.SafeInvoke(info);
                OnSave = null;
                // Resets the dirty state before the screen closes.
                Clean();
                TryClose();
            }
            else
            {
                TryClose();
            }
        }

        public void Cancel()
        {
            TryClose();
        }

        public void AddBinding()
        {
            // Example: with includes A, B and C, and A already bound, B and C are offered.
            var possibleIncludes =
                _includes.Where(i => Bindings.All(b => b.Alias != i.Alias)).ToList();
            if (possibleIncludes.Count == 0)
            {
                MessageBox.Show("There are no more unused bindings. Please add new bindings to the file first!");
                return;
            }
            var win = IoC.Get<IWindowManager>();
            // The dialog receives the current, possibly unsaved, location and the unused aliases
            // as choices.
            var addBindingViewModel = new AddBindingViewModel(Location, possibleIncludes.Select(x => new Alias(x.Alias)));
            // The window manager applies these properties to the dialog window it creates.
            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            settings.ShowInTaskbar = false;
            settings.Title = "Add binding";
            addBindingViewModel.OnSave += (bind) =>
                                              {
                                                  Bindings.Add(new ProjectJunctionBindingInfo(bind, ()=>Aliases));
                                                  MakeDirty();
                                              };
            win.ShowDialog(addBindingViewModel, null, settings);
        }

        public bool CanRemoveBinding
        {
            get
            {
                // A selection no longer in the list, e.g. after Bindings was replaced, is cleared
                // here, which raises property changes from inside this getter.
                if (SelectedBinding != null && !Bindings.Contains(SelectedBinding))
                {
                    SelectedBinding = null;
                    return false;
                }
                return SelectedBinding != null;
            }
        }

        public void RemoveBinding()
        {
            if(SelectedBinding == null)
                return;
            int index = Bindings.IndexOf(SelectedBinding);
            Bindings.Remove(SelectedBinding);
            MakeDirty();
            // Steps back when the removed item was last; e.g. removing index 2 of 3 leaves 2
            // items, so index becomes 1; an emptied list gives -1 and no selection.
            while(index >= Bindings.Count)
                index--;
            SelectedBinding = index == -1 ? null : Bindings[index];
        }

        /// <summary>
        /// The aliases of all current bindings, rebuilt on every read.
        /// </summary>
        private string[] Aliases
        {
            get
            {
                return Bindings.Select(b => b.Alias).ToArray();
            }    
        }
    }
}
