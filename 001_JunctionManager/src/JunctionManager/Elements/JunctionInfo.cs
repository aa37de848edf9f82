/*
 * Read-only wrapper that exposes a Junction's path, target, active state and problem text as plain
 * properties for display.
 */
using MelnoRia.JunctionManager.Core.Data;

namespace MelnoRia.JunctionManager.Elements
{
    public class JunctionInfo
    {
        private readonly Junction _junction;
        public Junction Junc
        {
            get { return _junction; }
        }

        public JunctionInfo(Junction junction)
        {
            _junction = junction;

        }

        public bool IsActive
        {
            // Passes straight through to the wrapped junction, so this reflects the junction's
            // current state rather than a value copied at construction.
            get { return _junction.Active; }
        }

        public string Junction
        {
            get { return _junction.JunctionPath; }
        }

        public string Target
        {
            get { return _junction.Target; }
        }

        public string Problem
        {
            get { return _junction.ProblemDescription; }
        }

    }
}
