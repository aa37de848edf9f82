/*
 * Holds one ProjectJunctionBinding and passes its alias name and directory name through as plain
 * strings, so callers can read them without reaching into the binding.
 */
using System;
using MelnoRia.JunctionManager.Core.Data;

namespace MelnoRia.JunctionManager.Elements
{
    public class ProjectJunctionBindingInfo
    {
        private readonly ProjectJunctionBinding _binding;

        public ProjectJunctionBinding Binding
        {
            get { return _binding; }
        }

        public ProjectJunctionBindingInfo(ProjectJunctionBinding binding, Func<string[]> projectAliases)
        {
            _binding = binding;
        }

        public string Alias
        {
            // Reads through the binding's Alias object, so a binding whose Alias is null throws
            // here.
            get { return _binding.Alias.AliasName; }
        }

        public string DirectoryName
        {
            get { return _binding.DirectoryName; }
        }
    }
}
