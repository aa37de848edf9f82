/*
 * Dialog state for choosing an alias and a directory name under a project location, validated
 * before a new binding is handed to subscribers. Picking an alias fills the directory name with
 * the alias minus its first and last character, unless the user has typed a different name.
 * Problem is recomputed on every read and is raised again whenever DirectoryName changes. Ok
 * refuses to continue while Problem is non-empty; otherwise it passes one ProjectJunctionBinding
 * to OnSave, clears the handlers and closes the screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using MelnoRia.JunctionManager.Core;
using MelnoRia.JunctionManager.Core.Data;

namespace MelnoRia.JunctionManager.Controls
{
    public class AddBindingViewModel : Screen
    {
        private readonly string _projectLocation;
        public event Action<ProjectJunctionBinding> OnSave;

        private List<string> _aliases;
        public List<string> Aliases
        {
            get { return _aliases; }
            set
            {
                _aliases = value;
                NotifyOfPropertyChange(()=>Aliases);
            }
        }

        private string _alias;
        public string Alias
        {
            get { return _alias; }
            set
            {
                // Follow the alias only when nothing was chosen yet, the name still matches the
                // old alias, or the name is empty; e.g. old alias "[x]" with name "x" follows the
                // new alias, but a typed name "y" is kept. Aliases must be at least two
                // characters, or Substring throws.
                var changeDir = string.IsNullOrEmpty(_alias) || _alias.Substring(1, _alias.Length - 2) == DirectoryName || string.IsNullOrEmpty(DirectoryName);
                _alias = value;
                NotifyOfPropertyChange(() => Alias);
                if (changeDir && !string.IsNullOrEmpty(_alias))
                {
                    DirectoryName = _alias.Substring(1, _alias.Length - 2);
                }
            }
        }

        private string _directoryName;
        public string DirectoryName
        {
            get
            {
                return _directoryName;
            }
            set
            {
                _directoryName = value;
                NotifyOfPropertyChange(()=>DirectoryName);
                // Problem depends on DirectoryName, so bound validation text must refresh with it.
                NotifyOfPropertyChange(()=>Problem);
            }
        }

        public string Problem
        {
            get
            {
                if(string.IsNullOrEmpty(Alias))
                    return "No alias found.";
                if(string.IsNullOrEmpty(DirectoryName))
                    return "Directory name cannot be empty.";
                if(Path.GetInvalidPathChars().Any(c => DirectoryName.Contains(c)))
                {
                    return "Invalid character in name.";
                }
                bool ok = false;
                var createDir = Path.Combine(_projectLocation, DirectoryName);
                try
                {
                    // Constructing DirectoryInfo only parses the path and creates nothing; a throw
                    // marks the combined path as unusable.
                    new DirectoryInfo(createDir);
                    ok = true;
                }
                catch (Exception)
                {
                }

                if(!ok)
                    return "A directory cannot be created at the specific location with the specific name.";
                // Each check returns early, so only the first conflict found is reported.
                if (File.Exists(createDir))
                    return "A file already exists at the given location.";
                if(JunctionPoint.Exists(createDir))
                    return "A junction point already exists at the given location.";
                if(Directory.Exists(createDir))
                    return "A directory already exists at the given location.";
                return "";
            }
        }

        public AddBindingViewModel(string projectLocation, IEnumerable<Alias> aliases)
        {
            _projectLocation = projectLocation;
            Aliases = aliases.Select(a => a.AliasName).ToList();
            // Alias is set after Aliases so the first alias also fills DirectoryName; with no
            // aliases it stays null and Problem reports a missing alias.
            Alias = Aliases.FirstOrDefault();
        }

        public void Ok()
        {
            var problem = Problem;
            if(!string.IsNullOrEmpty(problem))
            {
                MessageBox.Show(problem);
                return;
            }
            OnSave.SafeInvoke(new ProjectJunctionBinding(DirectoryName, new Alias(Alias)));
            // Clearing the handlers keeps a later Ok call from reporting the same binding twice.
            OnSave = null;
            TryClose();
        }
    }
}
