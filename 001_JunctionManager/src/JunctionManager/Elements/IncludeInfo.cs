/*
 * Read-only wrapper that exposes a JunctionBinding's alias name, target path and whether that
 * target currently exists, for display in bindings.
 */
using System.IO;
using MelnoRia.JunctionManager.Core.Data;

namespace MelnoRia.JunctionManager.Elements
{
    public class IncludeInfo
    {
        private readonly JunctionBinding _info;

        public JunctionBinding JunctionBinding
        {
            get { return _info; }
        }

        public IncludeInfo(JunctionBinding info)
        {
            _info = info;
        }

        public string Alias
        {
            get { return _info.Alias.AliasName; }
        }

        public string Target
        {
            get { return _info.Target; }
        }

        public bool IsActive
        {
            // Re-checks the disk on every read and raises no change notification, so the view
            // refreshes only when it reads the property again.
            get { return Directory.Exists(Target); }
        }
    }
}
