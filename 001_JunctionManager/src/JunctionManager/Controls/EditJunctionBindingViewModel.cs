/*
 * Backs the dialog that creates or edits an include binding, an alias name paired with a target
 * directory. The alias must be non-empty and unlike every alias passed in, and the target must be
 * an existing directory. Property setters re-announce the validity flags and Problem. Ok either
 * sends a new IncludeInfo to OnSave and closes, or shows the current problem in a message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using MelnoRia.JunctionManager.Core;
using MelnoRia.JunctionManager.Core.Data;
using MelnoRia.JunctionManager.Elements;
using WPFFolderBrowser;

namespace MelnoRia.JunctionManager.Controls
{
    public class EditJunctionBindingViewModel : Screen
    {
        private string _lastPath;
        /// <summary>
        /// Aliases the new name must not clash with, copied once at construction.
        /// </summary>
        private readonly Alias[] _aliases;
        public EditJunctionBindingViewModel(IEnumerable<Alias> aliases)
        {
            _aliases = aliases.ToArray();
        }

        public Action<IncludeInfo> OnSave;

        public EditJunctionBindingViewModel(IncludeInfo binding, IEnumerable<Alias> aliases)
        {
            var alias = binding.Alias;
            // Strips one leading and one trailing dollar sign, so "$src$" becomes "src" before it
            // is shown for editing.
            if (alias.StartsWith("$"))
                alias = alias.Substring(1);
            if (alias.EndsWith("$"))
                alias = alias.Substring(0, alias.Length - 1);
            Alias = alias;
            Target = binding.Target;
            _aliases = aliases.ToArray();
        }

        private string _alias;
        public string Alias
        {
            get { return _alias; }
            set
            {
                _alias = value;
                NotifyOfPropertyChange(() => Alias);
                NotifyOfPropertyChange(() => AliasValid);
                NotifyOfPropertyChange(() => Problem);
            }
        }

        public bool AliasValid
        {
            // Wraps the typed text in a new Alias and relies on Alias's own Equals to compare it
            // with each existing one.
            get { return !string.IsNullOrEmpty(Alias) && Array.TrueForAll(_aliases, a => !a.Equals(new Alias(Alias))); }
        }

        private string _target;
        public string Target {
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
            // Checked against the disk on every read, so a directory deleted after browsing turns
            // the target invalid.
            get { return Directory.Exists(Target); }
        }

        public string Problem
        {
            get
            {
                if (!AliasValid)
                {
                    return string.IsNullOrEmpty(Alias) ? "No alias specified." : "Alias already in use.";
                }
                if (!TargetValid)
                {
                    return "Target must be a valid directory.";
                }
                return string.Empty;
            }
        }

        
        public void BrowseTarget()
        {
            var dialog = new WPFFolderBrowserDialog("Browse for the target directory of the include.")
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
            try
            {
                // The checks are repeated here because Ok can be invoked while the entered values
                // are still invalid.
                if (AliasValid && TargetValid)
                {
                    var binding = new JunctionBinding(new Alias(Alias), Target);
                    OnSave.SafeInvoke(new IncludeInfo(binding));
                    TryClose();
                }
                else
                {
                    MessageBox.Show(Problem);
                }
            }
            catch (Exception ex)
            {
                // Any exception raised while building the binding or inside an OnSave handler is
                // shown to the user instead of propagating out of the action.
                MessageBox.Show("Fatal problem: " + ex.Message);
            }
        }

        

    }
}
