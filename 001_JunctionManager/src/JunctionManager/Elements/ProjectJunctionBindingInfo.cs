using System;
using System.Linq;
using MelnoRia.JunctionManager.Core.Data;

namespace MelnoRia.JunctionManager.Elements
{
    public class ProjectJunctionBindingInfo
    {
        private readonly ProjectJunctionBinding _binding;
        private readonly Func<string[]> _projectAliases;

        public ProjectJunctionBinding Bindings
        {
            get { return _binding; }
        }

        public ProjectJunctionBindingInfo(ProjectJunctionBinding binding, Func<string[]> projectAliases)
        {
            _binding = binding;
            _projectAliases = projectAliases;
        }

        public string Alias
        {
            get { return _binding.Alias.AliasName; }
        }

        public string DirectoryName
        {
            get { return _binding.DirectoryName; }
        }

        /// <summary>
        /// No other binding of the project uses the same include.
        /// </summary>
        public bool IsUnique
        {
            get { return _projectAliases().Count(a => a == Alias) == 1; }
        }
    }
}
