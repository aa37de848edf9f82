/*
 * Each instance creates a uniquely named directory under the system temp path and fills it with
 * include directories and a target, and Dispose deletes it again. Sub builds paths under Root from
 * parts, and WriteMapping writes mapping.xml using those same paths.
 */
using System;
using System.IO;

namespace MelnoRia.JunctionManager.Tests
{
    /// <summary>
    /// A folder of its own for each test, holding two includes and a target for a direct junction,
    /// and the mapping file that binds them.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            // A GUID in "N" form (32 hex digits, no dashes) gives each test its own folder name.
            Root = Path.Combine(Path.GetTempPath(), "jm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Sub("inc1"));
            Directory.CreateDirectory(Sub("inc2"));
            Directory.CreateDirectory(Sub("direct-target"));
            File.WriteAllText(Sub("inc1", "kept.txt"), "kept");
        }

        public string Root { get; }

        public string Sub(params string[] parts)
        {
            return Path.Combine(Root, Path.Combine(parts));
        }

        /// <summary>
        /// The two parameters let a test give the second include or the second project the same
        /// alias as the first, to provoke duplicate errors; the defaults produce a valid mapping in
        /// which project game binds libs and assets to $inc1$ and $inc2$.
        /// </summary>
        public string WriteMapping(string secondIncludeAlias = "$inc2$", string secondProjectAlias = "tools")
        {
            string path = Sub("mapping.xml");
            File.WriteAllText(path, $@"<?xml version=""1.0"" encoding=""utf-8""?>
<managed>
  <projects>
    <project alias=""game"" location=""{Sub("game")}"">
      <binding alias=""libs"" target=""$inc1$"" />
      <binding alias=""assets"" target=""$inc2$"" />
    </project>
    <project alias=""{secondProjectAlias}"" location=""{Sub("tools")}"" />
  </projects>
  <includes>
    <junctionbinding alias=""$inc1$"" target=""{Sub("inc1")}"" />
    <junctionbinding alias=""{secondIncludeAlias}"" target=""{Sub("inc2")}"" />
  </includes>
  <direct>
    <junction path=""{Sub("out", "direct")}"" target=""{Sub("direct-target")}"" />
  </direct>
</managed>");
            return path;
        }

        public void Dispose()
        {
            // Deletes Root together with everything beneath it.
            Directory.Delete(Root, true);
        }
    }
}
