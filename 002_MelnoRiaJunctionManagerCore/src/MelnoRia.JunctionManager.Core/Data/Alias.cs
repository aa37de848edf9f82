/*
 * Wraps a name as an alias that is compared by its bare text. The constructor strips all leading
 * and trailing dollar signs, and AliasName adds exactly one back at each end. Equality and hashing
 * use only the stripped text, so "$x$", "$$x" and "x" are the same alias.
 */
using System;

namespace MelnoRia.JunctionManager.Core.Data
{
    public class Alias : IEquatable<Alias>
    {
        private readonly string _name;

        public Alias(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("name");
            _name = name;
            while (_name.StartsWith("$")) _name = _name.Substring(1);
            while (_name.EndsWith("$")) _name = _name.Substring(0, _name.Length - 1);
            // A name made only of dollar signs, such as "$$", is stripped to empty here and
            // rejected.
            if (string.IsNullOrEmpty(_name)) throw new ArgumentException("name");
        }

        public string AliasName { get { return string.Format("${0}$", _name); } }

        public bool Equals(Alias other)
        {
            return (_name == other._name);
        }

        public override int GetHashCode()
        {
            if (_name == null) return 0;
            return _name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (obj is Alias) return this.Equals((Alias) obj);
            return false;
        }
    }
}
