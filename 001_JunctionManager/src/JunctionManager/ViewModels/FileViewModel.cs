/*
 * Edits a junction mapping across three tabs: projects, includes and junctions. The constructor
 * wraps the mapping's projects, bindings and junctions in observable collections of wrapper
 * objects. Add, edit and remove actions open modal dialogs through the window manager, change only
 * those collections and call MakeDirty. Ok copies the collections back into the mapping through
 * RefreshJunctions, which removes and re-enables the junctions, and then hands the mapping to
 * OnSave. RefreshUI follows each change so the status text, the health flag and the list views
 * show in-place edits.
 */
using System;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using MelnoRia.JunctionManager.Controls;
using MelnoRia.JunctionManager.Core;
using MelnoRia.JunctionManager.Core.Data;
using MelnoRia.JunctionManager.Elements;
using MelnoRia.JunctionManager.Framework;
using MelnoRia.JunctionManager.Views;

namespace MelnoRia.JunctionManager.ViewModels
{
	/// <summary>
	/// Each selection setter raises change notifications for its paired Can* properties, so the
	/// Caliburn.Micro guards for the edit and remove actions are evaluated again.
	/// </summary>
	public class FileViewModel : StatefullTitleScreen
	{
		/// <summary>
		/// This is the same mapping object the caller passed in; it only receives the edited
		/// collections when RefreshJunctions runs.
		/// </summary>
		private readonly XmlJunctionMapping _mapping;
		/// <summary>
		/// Ok invokes this once with the mapping and then clears it, so a later Ok does not fire
		/// the handler again.
		/// </summary>
		public Action<XmlJunctionMapping> OnSave;

		#region Projects Tab

		private ObservableCollection<ProjectInfo> _projects = new ObservableCollection<ProjectInfo>();
		private ProjectInfo _selectedProject;
		/// <summary>
		/// Starts true so the projects app bar shows before any tab change is reported.
		/// </summary>
		private bool _projectsAppbar = true;
		private bool _includesAppbar;
		private bool _junctionsAppbar;

		public FileViewModel(JunctionMappingInfo info)
		{
			_mapping = info.Result.Value;

			// RefreshJunctions later reads the wrapped objects back through Project,
			// JunctionBinding and Junc.
			Projects = _mapping.Projects.Select(p => new ProjectInfo(p)).ToObservable();
			Includes = _mapping.Bindings.Select(i => new IncludeInfo(i)).ToObservable();
			Junctions = _mapping.Junctions.Select(j => new JunctionInfo(j)).ToObservable();
		}

		/// <summary>
		/// The totals come from the mapping and change only after RefreshJunctions, while the
		/// problem counts come from the current collections. Example: 3 of 4 active and one
		/// inactive include gives "Status: 3/4 junction(s) active.1 include(s) have problems."
		/// </summary>
		public string Status
		{
			get
			{
				string issues = "";

				int includeProblems = Includes.Count(i => !i.IsActive);
				int junctionProblems = Junctions.Count(j => !j.IsActive);

				if (includeProblems > 0)
					issues += string.Format("{0} include(s) have problems.", includeProblems);

				if (junctionProblems > 0)
					issues += string.Format("{0} binding(s) have problems.", junctionProblems);

				return string.Format("Status: {0}/{1} junction(s) active.",
					_mapping.TotalActiveJunctions, _mapping.TotalJunctions) + issues;
			}
		}

		public bool IsHealthy
		{
			// Only the mapping's totals are compared; inactive wrappers in the collections do not
			// affect this flag.
			get { return _mapping.TotalActiveJunctions == _mapping.TotalJunctions; }
		}

		/// <summary>
		/// SelectionChanged is a bubbling routed event, so selections in nested lists can arrive
		/// here too; items that are not a TabItem are ignored. Exactly one app bar ends up visible,
		/// and any header other than Projects or Includes selects the junctions bar.
		/// </summary>
		public void TabsSelectionChanged(SelectionChangedEventArgs e)
		{
			NotifyOfPropertyChange(() => Status);
			NotifyOfPropertyChange(() => IsHealthy);

			if (e.AddedItems.Count > 0)
			{
				var selected = e.AddedItems[0] as TabItem;
				if (selected == null) return;

				string header = selected.Header.ToString();

				switch (header)
				{
					case "Projects":
						ProjectsAppbar = true;
						IncludesAppbar = JunctionsAppbar = false;
						break;

					case "Includes":
						IncludesAppbar = true;
						ProjectsAppbar = JunctionsAppbar = false;
						break;

					default:
						JunctionsAppbar = true;
						ProjectsAppbar = IncludesAppbar = false;
						break;
				}
			}
		}

		public ProjectInfo SelectedProject
		{
			get { return _selectedProject; }
			set
			{
				_selectedProject = value;
				NotifyOfPropertyChange(() => SelectedProject);
				NotifyOfPropertyChange(() => CanEditProject);
				NotifyOfPropertyChange(() => CanRemoveProject);
			}
		}

		public ObservableCollection<ProjectInfo> Projects
		{
			get { return _projects; }
			set
			{
				_projects = value;
				NotifyOfPropertyChange(() => Projects);
				NotifyOfPropertyChange(() => Status);
				NotifyOfPropertyChange(() => IsHealthy);
			}
		}

		public bool ProjectsAppbar
		{
			get { return _projectsAppbar; }
			set
			{
				_projectsAppbar = value;
				NotifyOfPropertyChange(() => ProjectsAppbar);
			}
		}

		/// <summary>
		/// The dialog receives the aliases of all current projects; a saved project goes to
		/// AddProjectOnSave.
		/// </summary>
		public void AddProject()
		{
			var vm = new CreateProjectViewModel(Projects.Select(p => p.Alias));
			vm.OnSave += AddProjectOnSave;

			dynamic settings = new ExpandoObject();
			settings.Title = "Add project";
			settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			settings.ShowInTaskbar = false;

			IoC.Get<IWindowManager>().ShowDialog(vm, null, settings);
		}

		public bool CanRemoveProject
		{
			get { return CanEditProject; }
		}

		/// <summary>
		/// After removal the old index is clamped to the new last item. Example: removing index 2
		/// of 3 leaves a count of 2, so index 1 is selected. Removing the only item leaves -1, so
		/// the selection becomes null.
		/// </summary>
		public void RemoveProject()
		{
			if (SelectedProject == null) return;

			int index = Projects.IndexOf(SelectedProject);

			Projects.Remove(SelectedProject);
			MakeDirty();
			while (index >= Projects.Count) --index;
			SelectedProject = index == -1 ? null : Projects[index];
			RefreshUI();
		}

		/// <summary>
		/// This getter has a side effect: a selection that is no longer in Projects is cleared,
		/// which raises the guard notifications again.
		/// </summary>
		public bool CanEditProject
		{
			get
			{
				if (SelectedProject != null && !Projects.Contains(SelectedProject))
				{
					SelectedProject = null;
					return false;
				}
				return SelectedProject != null;
			}
		}

		/// <summary>
		/// The optional callback runs last, after the edited project has been stored and selected;
		/// AddProjectOnSave passes Refresh here.
		/// </summary>
		public void EditProject(Action after = null)
		{
			if (SelectedProject == null) return;

			// The original entry is captured so the callback replaces it at its own position even
			// if the selection changes while the dialog is open. If the entry is gone, the edited
			// project is appended instead.
			ProjectInfo cached = SelectedProject;

			var vm = new ProjectViewModel(cached, Includes);
			vm.OnSave += project =>
			{
				int index = Projects.IndexOf(cached);
				if (index == -1)
				{
					Projects.Add(project);
				}
				else
				{
					Projects.Remove(cached);
					Projects.Insert(index, project);
				}
				MakeDirty();
				SelectedProject = project;
				RefreshUI();
				if (after != null) after();
			};

			dynamic settings = new ExpandoObject();
			settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			settings.ShowInTaskbar = false;
			settings.Title = SelectedProject.Alias;

			IoC.Get<IWindowManager>().ShowDialog(vm, null, settings);
		}

		#endregion

		#region Includes Tab

		private ObservableCollection<IncludeInfo> _includes = new ObservableCollection<IncludeInfo>();
		private IncludeInfo _selectedInclude;

		public bool IncludesAppbar
		{
			get { return _includesAppbar; }
			set
			{
				_includesAppbar = value;
				NotifyOfPropertyChange(() => IncludesAppbar);
			}
		}

		/// <summary>
		/// The dialog receives the aliases of all current includes, each wrapped in Alias.
		/// </summary>
		public void AddInclude()
		{
			var includeVM = new EditJunctionBindingViewModel(
				Includes.Select(x => new Alias(x.Alias)));

			dynamic settings = new ExpandoObject();
			settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			settings.ShowInTaskbar = false;
			settings.Title = "Add include";

			includeVM.OnSave += incl =>
			{
				Includes.Add(incl);
				RefreshUI();
				MakeDirty();
			};

			IoC.Get<IWindowManager>().ShowDialog(includeVM, null, settings);
		}

		public bool CanRemoveInclude
		{
			get { return CanEditInclude; }
		}

		/// <summary>
		/// This uses the same index clamping as RemoveProject, and it also raises a notification
		/// for Includes before RefreshUI.
		/// </summary>
		public void RemoveInclude()
		{
			if (SelectedInclude == null) return;

			int index = Includes.IndexOf(SelectedInclude);

			Includes.Remove(SelectedInclude);
			MakeDirty();
			while (index >= Includes.Count) --index;
			SelectedInclude = index == -1 ? null : Includes[index];

			NotifyOfPropertyChange(() => Includes);
			RefreshUI();
		}

		public bool CanEditInclude
		{
			get
			{
				if (SelectedInclude != null && !Includes.Contains(SelectedInclude))
				{
					SelectedInclude = null;
					return false;
				}
				return SelectedInclude != null;
			}
		}

		public void EditInclude()
		{
			if (SelectedInclude == null) return;

			var cached = SelectedInclude;
			// The alias list leaves out the include being edited, so its own alias is not counted
			// among the others.
			var includeVM = new EditJunctionBindingViewModel(cached,
				Includes.Where(x => x != cached).Select(x => new Alias(x.Alias)));

			dynamic settings = new ExpandoObject();
			settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			settings.ShowInTaskbar = false;
			settings.Title = "Edit include";

			includeVM.OnSave += incl =>
			{
				var index = Includes.IndexOf(cached);
				if (index == -1)
				{
					Includes.Add(cached);
				}
				else
				{
					Includes.Remove(cached);
					// The edited include takes the old one's position so the list order is kept.
					Includes.Insert(index, incl);
				}
				MakeDirty();
				RefreshUI();
				SelectedInclude = incl;
			};

			IoC.Get<IWindowManager>().ShowDialog(includeVM, null, settings);
		}

		#endregion

		#region Junctions Tab

		private ObservableCollection<JunctionInfo> _junctions = new ObservableCollection<JunctionInfo>();
		private JunctionInfo _selectedJunction;

		public bool JunctionsAppbar
		{
			get { return _junctionsAppbar; }
			set
			{
				_junctionsAppbar = value;
				NotifyOfPropertyChange(() => JunctionsAppbar);
			}
		}

		/// <summary>
		/// Unlike includes, no list of existing entries is passed to this dialog.
		/// </summary>
		public void AddJunction()
		{
			var junctionVM = new EditJunctionViewModel();

			dynamic settings = new ExpandoObject();
			settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			settings.ShowInTaskbar = false;
			settings.Title = "Create junction";

			junctionVM.OnSave += junction =>
			{
				Junctions.Add(junction);
				RefreshUI();
				MakeDirty();
			};

			IoC.Get<IWindowManager>().ShowDialog(junctionVM, null, settings);
		}

		public bool CanRemoveJunction
		{
			get { return CanEditJunction; }
		}

		/// <summary>
		/// This uses the same index clamping as RemoveProject: the selection moves to the item now
		/// at the old index, or to the new last item.
		/// </summary>
		public void RemoveJunction()
		{
			if (SelectedJunction == null) return;

			int index = Junctions.IndexOf(SelectedJunction);

			Junctions.Remove(SelectedJunction);
			MakeDirty();
			while (index >= Junctions.Count) --index;
			SelectedJunction = index == -1 ? null : Junctions[index];

			RefreshUI();
		}

		public bool CanEditJunction
		{
			get
			{
				if (SelectedJunction != null && !Junctions.Contains(SelectedJunction))
				{
					SelectedJunction = null;
					return false;
				}
				return SelectedJunction != null;
			}
		}

		public void EditJunction()
		{
			if (SelectedJunction == null) return;

			var cached = SelectedJunction;

			var junctionVM = new EditJunctionViewModel(cached);

			dynamic settings = new ExpandoObject();
			settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			settings.ShowInTaskbar = false;
			settings.Title = "Edit junction";

			junctionVM.OnSave += junction =>
			{
				// Here MakeDirty runs before the collection is updated; the end state is the same
				// as in the other edit handlers.
				MakeDirty();
				int index = Junctions.IndexOf(cached);
				if (index == -1)
				{
					Junctions.Add(cached);
				}
				else
				{
					Junctions.Remove(cached);
					// The edited junction replaces the original at the same index.
					Junctions.Insert(index, junction);
				}
				SelectedJunction = junction;
				RefreshUI();
			};

			IoC.Get<IWindowManager>().ShowDialog(junctionVM, null, settings);
		}

		#endregion

		#region Save & Cancel

		/// <summary>
		/// Without changes the dialog closes and neither the mapping nor OnSave is touched.
		/// </summary>
		public void Ok()
		{
			if (!IsDirty())
			{
				TryClose();
				return;
			}

			int junctionProblems = Junctions.Count(j => !j.IsActive);
			int projectProblems = Projects.Count(p => !p.Healthy);
			int includeProblems = Includes.Count(i => !i.IsActive);

			// Projects count as problems when not Healthy, which Status does not check. Example:
			// two inactive junctions alone give "There are\r\n2 direct junctions with
			// problems.\r\nSave anyway?". Choosing Cancel keeps the dialog open with nothing
			// written.
			if (junctionProblems + projectProblems + includeProblems != 0)
			{
				string junctions = junctionProblems > 0 
					? string.Format("{0} direct junctions with problems.\r\n", junctionProblems) : "";
				string projects = projectProblems > 0
					? string.Format("{0} projects with problems.\r\n", projectProblems) : "";
				string includes = includeProblems > 0
					? string.Format("{0} includes with problems.\r\n", includeProblems) : "";

				string message = "There are\r\n" + 
					junctions + projects + includes + "Save anyway?";

				if (MessageBox.Show(message, "Confirm", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
					return;
			}

			// This must come before OnSave so the handler receives the mapping with the edited
			// lists and refreshed junctions.
			RefreshJunctions();

			OnSave.SafeInvoke(_mapping);
			OnSave = null;

			// Clean must follow RefreshJunctions, because RefreshJunctions calls MakeDirty and
			// would otherwise leave the screen dirty.
			Clean();
			TryClose();
		}

		/// <summary>
		/// Closes without calling RefreshJunctions or OnSave.
		/// </summary>
		public void Cancel()
		{
			TryClose();
		}

		#endregion

		#region Misc

		public void RefreshJunctions()
		{
			// The existing junctions are removed while the mapping still holds its old lists; only
			// then are the lists replaced and the junctions enabled again.
			_mapping.RemoveJunctions();

			_mapping.Bindings = Includes.Select(x => x.JunctionBinding).ToList();
			_mapping.Projects = Projects.Select(pr => pr.Project).ToList();
			foreach (var proj in _mapping.Projects)
			{
				// Each project gets its own BindingMapper, all built over the same new bindings
				// list.
				proj.Mapper = new BindingMapper(_mapping.Bindings);
			}
			_mapping.Junctions = Junctions.Select(x => x.Junc).ToList();

			_mapping.EnableJunctions();

			RefreshUI();

			// This method marks the screen dirty even when called from Ok; Ok calls Clean
			// afterwards.
			MakeDirty();
		}

		public ObservableCollection<IncludeInfo> Includes
		{
			get { return _includes; }
			set
			{
				_includes = value;
				NotifyOfPropertyChange(() => Includes);
				NotifyOfPropertyChange(() => Status);
				NotifyOfPropertyChange(() => IsHealthy);
			}
		}

		public IncludeInfo SelectedInclude
		{
			get { return _selectedInclude; }
			set
			{
				_selectedInclude = value;
				NotifyOfPropertyChange(() => SelectedInclude);
				NotifyOfPropertyChange(() => CanEditInclude);
				NotifyOfPropertyChange(() => CanRemoveInclude);
			}
		}

		public ObservableCollection<JunctionInfo> Junctions
		{
			get { return _junctions; }
			set
			{
				_junctions = value;
				NotifyOfPropertyChange(() => Junctions);
				NotifyOfPropertyChange(() => Status);
				NotifyOfPropertyChange(() => IsHealthy);
			}
		}

		public JunctionInfo SelectedJunction
		{
			get { return _selectedJunction; }
			set
			{
				_selectedJunction = value;
				NotifyOfPropertyChange(() => SelectedJunction);
				NotifyOfPropertyChange(() => CanEditJunction);
				NotifyOfPropertyChange(() => CanRemoveJunction);
			}
		}


		/// <summary>
		/// When no FileView is attached, only the property notifications are raised and no lists
		/// are redrawn.
		/// </summary>
		private void RefreshUI()
		{
			// root element has to notify of all the property changes since
			// anything can affect it
			NotifyOfPropertyChange(() => Junctions);
			NotifyOfPropertyChange(() => Includes);
			NotifyOfPropertyChange(() => Projects);
			NotifyOfPropertyChange(() => Status);
			NotifyOfPropertyChange(() => IsHealthy);

			// avoiding converters is a pain sometimes
			var cv = GetView() as FileView;
			if (cv != null)
			{
				// Refreshing the item views redraws entries whose wrapped objects changed in
				// place, which collection notifications alone do not report.
				cv.ProjectsList.Items.Refresh();
				cv.JunctionsList.Items.Refresh();
				cv.IncludesList.Items.Refresh();
			}
		}



		/// <summary>
		/// The new project is added and selected, and then the edit dialog opens for it at once
		/// with Refresh as its callback. Because that dialog is modal, the RefreshUI call below
		/// runs only after it closes.
		/// </summary>
		private void AddProjectOnSave(ProjectInfo project)
		{
			Projects.Add(project);
			SelectedProject = project;
			MakeDirty();
			EditProject(Refresh);
			RefreshUI();
		}

		#endregion
	}
}
