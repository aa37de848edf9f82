/*
 * Describes a project as an alias string, a location on disk and bindings that each name a
 * subdirectory and an alias. The separately supplied BindingMapper turns those aliases into
 * targets. Junctions and Active each build a fresh Junction per binding, at Location joined with
 * the directory name, pointing at the mapped target. An alias with no mapping passes a null
 * target.
 */
using System.Collections.Generic;
using System.IO;

namespace MelnoRia.JunctionManager.Core.Data
{
    public class Project
    {
        protected bool Equals(Project other)
        {
            // List does not override Equals, so Bindings are compared by reference. Two projects
            // holding separate lists with identical contents are therefore unequal, and Mapper is
            // ignored.
            return string.Equals(Alias, other.Alias) && Equals(Bindings, other.Bindings) && string.Equals(Location, other.Location);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Project) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (Alias != null ? Alias.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Bindings != null ? Bindings.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Location != null ? Location.GetHashCode() : 0);
                return hashCode;
            }
        }

        public BindingMapper Mapper { get; set; }
        public string Location { get; private set; }
        public List<ProjectJunctionBinding> Bindings { get; private set; }
        public string Alias { get; private set; }

        public Project(string alias, string location, List<ProjectJunctionBinding> bindings, BindingMapper mapper)
        {
            Mapper = mapper;
            Alias = alias;
            Location = location;
            Bindings = bindings ?? new List<ProjectJunctionBinding>();
        }

        public bool Active
        {
            // Directory.Exists is checked first, so no junction is built for a missing location.
            // An existing location with no bindings counts as active.
            get { return Directory.Exists(Location) && Bindings.TrueForAll(b => new Junction(Path.Combine(Location, b.DirectoryName), Mapper.MapToTarget(b.Alias)).Active); }
        }

        public IEnumerable<Junction> Junctions { get { return Bindings.ConvertAll(b => new Junction(Path.Combine(Location, b.DirectoryName), Mapper.MapToTarget(b.Alias))); } }

        public override string ToString()
        {
            return string.Format("[Alias: {0}, Location: {1}]", Alias, Location);
        }
    }
}
