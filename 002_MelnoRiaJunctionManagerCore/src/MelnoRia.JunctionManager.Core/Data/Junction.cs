/*
 * Represents a directory junction as a pair of paths: a junction location and a target. It checks
 * and changes that junction on disk through JunctionPoint and System.IO. Active,
 * ProblemDescription, Activate and Deactivate each query the file system again on every call, so
 * their answers can differ between calls. Equality and hashing use only the two path strings,
 * compared case-sensitively.
 */
using System.IO;

namespace MelnoRia.JunctionManager.Core.Data
{
    public class Junction
    {
        protected bool Equals(Junction other)
        {
            return string.Equals(JunctionPath, other.JunctionPath) && string.Equals(Target, other.Target);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Junction) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying the first hash by 397 before the XOR keeps swapped paths from
                // usually colliding. A null path contributes 0, so two null paths hash to 0.
                return ((JunctionPath != null ? JunctionPath.GetHashCode() : 0)*397) ^ (Target != null ? Target.GetHashCode() : 0);
            }
        }

        public Junction(string junctionPath, string target)
        {
            JunctionPath = junctionPath;
            Target = target;
        }

        public string JunctionPath { get; private set; }
        public string Target { get; private set; }

        public bool Active
        {
            get
            {
                // All three must hold, and the final comparison is an exact, case-sensitive string
                // match.
                return JunctionPoint.Exists(JunctionPath)
                    && Directory.Exists(Target)
                    && JunctionPoint.GetTarget(JunctionPath) == Target;
            }
        }

        public string ProblemDescription
        {
            get
            {
                // After this, the checks run in a fixed order. The first failing condition decides
                // the message.
                if (Active) return null;
                if (!JunctionPoint.Exists(JunctionPath))
                {
                    if (Directory.Exists(JunctionPath))
                    {
                        if (DirectoryIsEmpty(JunctionPath)) return "An empty directory exists at the junction location!";
                        return "A non empty directory exists at the junction location!";
                    }
                    return "The junction point doesn't exist at the given location!";
                }
                string jtTarget = JunctionPoint.GetTarget(JunctionPath);
                if (jtTarget != Target) return "The junction points to a different location than it is instructed to!";
                if (!Directory.Exists(Target)) return "The selected target does not exist!";
                // Reached only if Active was false but no later check failed, for example when the
                // disk changed between reads.
                throw new System.NotSupportedException("Could not find any problems");
            }
        }

        public bool Deactivate()
        {
            try
            {
                if (JunctionPoint.Exists(JunctionPath))
                {
                    JunctionPoint.Delete(JunctionPath);
                    return true;
                }
                // A non-empty real directory blocks removal and gives false. A missing path or an
                // empty directory counts as already deactivated. Any exception also yields false.
                if (Directory.Exists(JunctionPath) && !DirectoryIsEmpty(JunctionPath)) return false;
                return true;
            }
            catch
            {
                // swallow
            }

            return false;
        }

        public bool Activate()
        {
            if (!Active)
            {
                try
                {
                    // If the junction already points at Target but Target is missing, nothing is
                    // created and true is still returned.
                    if (!JunctionPoint.Exists(JunctionPath) || JunctionPoint.GetTarget(JunctionPath) != Target)
                    {
                        // Refuses to replace a real directory that has contents.
                        if (!JunctionPoint.Exists(JunctionPath) && Directory.Exists(JunctionPath) && !DirectoryIsEmpty(JunctionPath)) return false;
                        JunctionPoint.Create(JunctionPath, Target, true);
                    }
                }
                catch
                {
                    return false;
                }
                return true;
            }
            return true;
        }

        private bool DirectoryIsEmpty(string junctionPath)
        {
            // A missing path counts as empty.
            if (!Directory.Exists(junctionPath)) return true;
            string[] entries = Directory.GetFileSystemEntries(junctionPath);
            return entries.Length == 0;
        }
    }
}
