/*
 * Pairs an alias with the target it stands for and compares them as a value. Two bindings are
 * equal only when their runtime types match exactly and both their target strings and their
 * aliases are equal.
 */
namespace MelnoRia.JunctionManager.Core.Data
{
    public class JunctionBinding
    {
        protected bool Equals(JunctionBinding other)
        {
            return string.Equals(Target, other.Target) && Equals(Alias, other.Alias);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((JunctionBinding) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The target hash is multiplied by 397 before the alias hash is XORed in, so the
                // two fields are weighted differently, and a null field adds 0.
                return ((Target != null ? Target.GetHashCode() : 0)*397) ^ (Alias != null ? Alias.GetHashCode() : 0);
            }
        }

        public JunctionBinding(Alias alias, string target)
        {
            Target = target;
            Alias = alias;
        }

        public string Target { get; private set; }
        public Alias Alias { get; protected set; }

        public override string ToString()
        {
            // Shows the alias in its dollar-wrapped form, e.g. "[Alias: $lib$, Target: C:\lib]".
            return string.Format("[Alias: {0}, Target: {1}]", Alias.AliasName, Target);
        }
    }
}
