/*
 * Resolves an alias to a target string by scanning the bindings in list order. The first binding
 * whose alias equals the requested one wins, and when none matches the result is null.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelnoRia.JunctionManager.Core.Data
{
    public class BindingMapper
    {
        public BindingMapper(List<JunctionBinding> bindings = null)
        {
            Bindings = bindings ?? new List<JunctionBinding>();
        }

        public List<JunctionBinding> Bindings { get; set; }

        public string MapToTarget(Alias alias)
        {
            JunctionBinding binding = Bindings.FirstOrDefault(b => b.Alias.Equals(alias));
            if (binding == null) return null;
            return binding.Target;
        }
    }
}
