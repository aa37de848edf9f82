/*
 * Backs the dialog that creates a junction: a junction path that must not yet exist, and a target
 * that must be an existing directory. Setters re-announce the validity flags and Problem for
 * binding. Both browse actions share one remembered folder. Ok builds a Junction, activates it and
 * only on success passes a JunctionInfo to OnSave and closes, otherwise showing the junction's own
 * problem description.
 */
using System;
using System.IO;
using System.Windows;
using Caliburn.Micro;
using MelnoRia.JunctionManager.Core;
using MelnoRia.JunctionManager.Core.Data;
using MelnoRia.JunctionManager.Elements;
using WPFFolderBrowser;

namespace MelnoRia.JunctionManager.Controls
{
    public class EditJunctionViewModel : Screen
    {
        public Action<JunctionInfo> OnSave;

        /// <summary>
        /// Leaves both paths null; with null, both existence checks return false, so JunctionValid
        /// is true while TargetValid is false.
        /// </summary>
        public EditJunctionViewModel()
        {
            
        }

        public EditJunctionViewModel(JunctionInfo junction)
        {
            Target = junction.Target;
            Junction = junction.Junction;
        }

        private string _junction;

        public string Junction
        {
            get { return _junction; }
            set
            {
                _junction = value;
                NotifyOfPropertyChange(() => Junction);
                NotifyOfPropertyChange(() => JunctionValid);
                NotifyOfPropertyChange(() => Problem);
            }
        }

        public bool JunctionValid
        {
            get
            {
                try
                {
                    // The junction location must be free: an existing file or directory there
                    // makes it invalid.
                    return !Directory.Exists(Junction) && !File.Exists(Junction);
                }
                catch
                {
                }
                // If the existence check throws, the path is treated as valid and the failure
                // surfaces when Ok tries to activate the junction.
                return true;
            }
        }

        private string _target;

        public string Target
        {
            get { return _target; }
            set
            {
                _target = value;
                NotifyOfPropertyChange(() => Target);
                NotifyOfPropertyChange(() => TargetValid);
                NotifyOfPropertyChange(() => Problem);
            }
        }

        public bool TargetValid
        {
            get { return Directory.Exists(Target); }
        }

        public string Problem
        {
            get
            {
                try
                {
                    if (!JunctionValid)
                    {
                        return "The junction must point to a non existing location in order to be created.";
                    }
                    if (!TargetValid)
                    {
                        return "The target must be a valid directory.";
                    }
                }
                catch (Exception)
                {
                    // Any exception from the checks is reported as a generic path error rather
                    // than escaping the binding.
                    return "Invalid path";
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance and by both browse actions; any dialog opens
        /// at the last folder chosen anywhere.
        /// </summary>
        private static string _lastPath;
        
        public void BrowseJunction()
        {
            var dialog = new WPFFolderBrowserDialog("Browse for the parent directory of the junction.")
            {
                InitialDirectory = _lastPath
            };
            var result = dialog.ShowDialog();
            if (result != null && result.Value)
            {
                Junction = _lastPath = dialog.FileName;
            }
        }

        public void BrowseTarget()
        {
            var dialog = new WPFFolderBrowserDialog("Browse for the target directory of the junction.")
            {
                InitialDirectory = _lastPath
            };
            var result = dialog.ShowDialog();
            if (result != null && result.Value)
            {
                Target = _lastPath = dialog.FileName;
            }
        }


        public void Ok()
        {
            // Validity flags are not consulted here; success is decided solely by whether Activate
            // leaves the junction Active.
            var j = new Junction(Junction,Target);
            j.Activate();
            if (!j.Active)
            {
                MessageBox.Show(j.ProblemDescription);
                return;
            }
            OnSave.SafeInvoke(new JunctionInfo(j));
            TryClose();
        }

    }
}
