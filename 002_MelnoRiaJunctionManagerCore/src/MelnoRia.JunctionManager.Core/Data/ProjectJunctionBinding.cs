/*
 * Names a project subdirectory and the alias whose target it should link to, compared as a value.
 * Equality requires the exact same runtime type. The hash multiplies the directory name's hash by
 * 397 and XORs in the alias hash, with null fields counting as 0.
 */
namespace MelnoRia.JunctionManager.Core.Data
{
    public class ProjectJunctionBinding
    {
        protected bool Equals(ProjectJunctionBinding other)
        {
            // string.Equals compares ordinally and case-sensitively, so "Lib" and "lib" are
            // different directory names.
            return string.Equals(DirectoryName, other.DirectoryName) && Equals(Alias, other.Alias);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ProjectJunctionBinding) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((DirectoryName != null ? DirectoryName.GetHashCode() : 0)*397) ^ (Alias != null ? Alias.GetHashCode() : 0);
            }
        }

        public ProjectJunctionBinding(string dirName, Alias alias)
        {
            DirectoryName = dirName;
            Alias = alias;
        }

        public string DirectoryName{ get; private set; }
        public Alias Alias { get; private set; }
    }
}
