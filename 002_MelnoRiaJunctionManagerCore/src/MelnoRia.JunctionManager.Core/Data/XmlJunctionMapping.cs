/*
 * Reads, holds and writes a junction configuration stored as an XML document whose root 'managed'
 * element contains 'projects', 'includes' and 'direct' sections. Load parses those sections into
 * direct junctions, named junction bindings shared through one BindingMapper, and projects that
 * refer to binding aliases. It collects problems as error strings rather than stopping.
 * GenerateDocument and Save write the same sections back, using the attribute layout Load expects.
 * EnableJunctions and RemoveJunctions go through the direct junctions and then each project's
 * junctions, report progress through the optional Output callback, and return whether every
 * junction succeeded.
 */
namespace MelnoRia.JunctionManager.Core.Data
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    public class XmlJunctionMapping
    {
        private List<Junction> _junctions;
        private List<Project> _projects;
        /// <summary>
        /// Single mapper holding the named bindings. The Bindings property reads and writes through
        /// it, and Load passes this same instance to every Project.
        /// </summary>
        private BindingMapper _mapper;

        /// <summary>
        /// Optional progress sink. Every write goes through SafeInvoke, so leaving it null just
        /// silences the messages.
        /// </summary>
        public Action<string> Output;

        /// <summary>
        /// Private, so instances only come from Load or CreateNew, and both set _mapper before
        /// returning a mapping; the Bindings property would fail if _mapper were null.
        /// </summary>
        private XmlJunctionMapping()
        {
            _projects = new List<Project>();
            _junctions = new List<Junction>();
        }

        public string FilePath { get; set; }

        public List<Project> Projects 
        {
            get
            {
                return _projects;
            }

            set
            {
                _projects = value;
            }
        }

        public List<Junction> Junctions 
        { 
            get
            {
                return _junctions;
            }

            set
            {
                _junctions = value;
            }
        }

        public List<JunctionBinding> Bindings
        {
            get
            {
                return _mapper.Bindings;
            }

            set
            {
                _mapper.Bindings = value;
            }
        }

        public int TotalJunctions
        {
            get
            {
                // Direct junctions plus all project junctions: 2 direct junctions and projects
                // with 3 and 1 junctions give 6.
                return _junctions.Count + _projects.Sum(p => p.Junctions.Count());
            }
        }

        public int TotalActiveJunctions
        {
            get
            {
                // Same sum as TotalJunctions, but counting only junctions whose Active flag is
                // set.
                return _junctions.Count(j=> j.Active) + _projects.Sum(p => p.Junctions.Count(j => j.Active));
            }
        }

        /// <summary>
        /// Returns a failed result with no mapping when the file is missing or unreadable.
        /// Otherwise it returns the mapping even if errors were collected, and marks success only
        /// when the error list is empty.
        /// </summary>
        public static IResult<XmlJunctionMapping> Load(string path)
        {
            if (!File.Exists(path))
            {
                return new Result<XmlJunctionMapping>(false, null, "File not found!");
            }

            XDocument doc;

            try
            {
                // Prohibiting DTDs and clearing the resolver stops the parser from expanding
                // entities or fetching external resources while it reads the file.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (var stream = File.OpenRead(path))
                using (var reader = XmlReader.Create(stream, settings))
                {
                    doc = XDocument.Load(reader);
                }
            }
            catch (Exception e)
            {
                return new Result<XmlJunctionMapping>(false, null, "Could not load file: " + e.Message);
            }

            var mapping = new XmlJunctionMapping { FilePath = path };

            // Descendants lets these sections sit at any depth under 'managed'. Junction elements
            // with a missing or empty 'path' or 'target' are dropped without being reported.
            var junctionsInXml =
                from junction in doc.Descendants("managed").Descendants("direct").Elements("junction")
                let jpath = junction.Attribute("path")
                let target = junction.Attribute("target")
                where jpath != null && !string.IsNullOrEmpty(jpath.Value)
                   && target != null && !string.IsNullOrEmpty(target.Value)
                select new Junction(jpath.Value, target.Value);

            mapping.Junctions.AddRange(junctionsInXml.ToList());

            List<string> errors = new List<string>();

            var bindings =
                (from include in doc.Descendants("managed").Descendants("includes").Elements("junctionbinding")
                let alias = include.Attribute("alias")
                let target = include.Attribute("target")
                where alias != null && !string.IsNullOrEmpty(alias.Value)
                   && target != null && !string.IsNullOrEmpty(target.Value)
                select new JunctionBinding(new Alias(alias.Value), target.Value)).ToList();

            // For duplicate aliases, the first binding with a given alias is kept and later ones
            // are dropped and reported. Keys use the dictionary's default case-sensitive comparer,
            // so aliases that differ only in case are both kept.
            var usedAliases = new Dictionary<string, object>();
            // Iterates over a copy, because removing items from the list while enumerating it
            // would throw.
            foreach (var binding in bindings.ToArray())
            {
                if (usedAliases.ContainsKey(binding.Alias.AliasName))
                {
                    var owner = usedAliases[binding.Alias.AliasName];
                    errors.Add($"Cannot include junction binding '{binding}' as its alias is already used by '{owner}'.");
                    bindings.Remove(binding);
                    continue;
                }

                usedAliases.Add(binding.Alias.AliasName, binding);
            }

            // Built only from the de-duplicated bindings, so the projects created below resolve
            // against unique aliases.
            mapping._mapper = new BindingMapper(bindings);

            #region Projects

            // Projects need a non-empty 'alias' and 'location'; incomplete entries are skipped
            // without an error.
            var projectsToAdd =
                (from project in doc.Descendants("managed").Descendants("projects").Elements("project")
                let alias = project.Attribute("alias")
                let loc = project.Attribute("location")
                where alias != null && !string.IsNullOrEmpty(alias.Value)
                   && loc != null && !string.IsNullOrEmpty(loc.Value)
                select new { Alias = alias.Value, Location = loc.Value }).ToList();

            // A fresh dictionary, so project aliases are checked only against each other and not
            // against binding aliases; again the first occurrence is kept.
            usedAliases = new Dictionary<string, object>();
            foreach (var project in projectsToAdd.ToArray())
            {
                if (usedAliases.ContainsKey(project.Alias))
                {
                    var owner = usedAliases[project.Alias];
                    errors.Add($"Cannot include project '{project}', as its alias is already used by '{owner}'.");
                    projectsToAdd.Remove(project);
                    continue;
                }

                usedAliases.Add(project.Alias, project);
            }

            foreach (var proj in projectsToAdd)
            {
                // Finds the first XML element with this alias to read its binding children.
                // Because later duplicates were removed, this is the same element whose values
                // were kept.
                var projectInXml =
                    doc.Descendants("managed").Descendants("projects").Elements("project")
                    .Select(
                        myProj =>
                        new { myProj, alias = myProj.Attribute("alias") })
                    .Where(b => b.alias != null && b.alias.Value == proj.Alias)
                    .Select(b => b.myProj)
                    .FirstOrDefault();

                if (projectInXml == null)
                {
                    return new Result<XmlJunctionMapping>(false, null, $"Could not find project alias '{proj.Alias}' in the xml file..");
                }

                // Loading has a side effect: a project location directory that does not exist is
                // created on disk.
                if (proj.Location != null && !Directory.Exists(proj.Location))
                {
                    Directory.CreateDirectory(proj.Location);
                }

                // Each binding element maps a directory name (the 'alias' attribute) to a shared
                // binding alias (the 'target' attribute). GenerateDocument writes them back in the
                // same form.
                var projectBindingsInXml =
                    from binding in projectInXml.Elements("binding")
                    let alias = binding.Attribute("alias")
                    let target = binding.Attribute("target")
                    where alias != null && !string.IsNullOrEmpty(alias.Value)
                       && target != null && !string.IsNullOrEmpty(target.Value)
                    select new ProjectJunctionBinding(alias.Value, new Alias(target.Value));

                var projectBindings = projectBindingsInXml.ToList();

                mapping.Projects.Add(new Project(proj.Alias, proj.Location, projectBindings, mapping._mapper));

            }

            #endregion

            #region Test bindings

            // A missing binding target is reported, but the binding is not removed, so the
            // returned mapping still contains it.
            foreach (var binding in mapping.Bindings)
            {
                if (!Directory.Exists(binding.Target))
                {
                    errors.Add($"Binding location '{binding.Target}' does not exist.");
                }
            }

            #endregion

            return new Result<XmlJunctionMapping>(errors.Count == 0, mapping, errors);

        }

        /// <summary>
        /// Checks only the path: it must be non-empty, end in '.xml' (a case- and culture-sensitive
        /// check, so '.XML' is rejected) and not exist yet. Nothing is written until Save.
        /// </summary>
        public static IResult<XmlJunctionMapping> CreateNew(string path)
        {
            if (string.IsNullOrEmpty(path) || !path.EndsWith(".xml"))
            {
                return new Result<XmlJunctionMapping>(false, null, "Invalid path. Not an xml file.");
            }

            if (File.Exists(path))
            {
                return new Result<XmlJunctionMapping>(false, null, "File already exists!");
            }

            // The mapper is set here because the Bindings property reads through it.
            var mapping = new XmlJunctionMapping { FilePath = path, _mapper = new BindingMapper(null)};

            return new Result<XmlJunctionMapping>(true, mapping, new List<string>());
        }

        public void Save()
        {
            // Any failure, including one while deleting the existing file, is rethrown as an
            // IOException that wraps the original exception.
            try
            {
                var f = new FileInfo(FilePath);
                if (f.Exists)
                {
                    f.Delete();
                }

                var doc = GenerateDocument();
                doc.Save(FilePath);
            }
            catch (Exception e)
            {
                throw new IOException("Unable to save file, see inner exception for details", e);
            }
        }

        /// <summary>
        /// Builds the sections in the order projects, includes, direct. Load finds sections by name
        /// with Descendants, so reading them back does not depend on this order.
        /// </summary>
        private XDocument GenerateDocument()
        {
            var doc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
            var root = new XElement("managed");
            var projects = new XElement("projects");

            foreach (var project in Projects)
            {
                var proj = new XElement("project");
                proj.SetAttributeValue("alias", project.Alias);
                proj.SetAttributeValue("location", project.Location);

                foreach (var binding in project.Bindings)
                {
                    var pbind = new XElement("binding");
                    // Matches the way Load reads project bindings: 'alias' holds the directory
                    // name and 'target' holds the binding alias.
                    pbind.SetAttributeValue("alias", binding.DirectoryName);
                    pbind.SetAttributeValue("target", binding.Alias.AliasName);
                    proj.Add(pbind);
                }

                projects.Add(proj);
            }

            root.Add(projects);

            var bindings = new XElement("includes");

            foreach (var binding in Bindings)
            {
                var includeElement = new XElement("junctionbinding");
                includeElement.SetAttributeValue("alias", binding.Alias.AliasName);
                includeElement.SetAttributeValue("target", binding.Target);
                bindings.Add(includeElement);
            }

            root.Add(bindings);

            var junctions = new XElement("direct");

            foreach (var junction in Junctions)
            {
                var junctionElement = new XElement("junction");
                junctionElement.SetAttributeValue("path", junction.JunctionPath);
                junctionElement.SetAttributeValue("target", junction.Target);
                junctions.Add(junctionElement);
            }

            root.Add(junctions);

            doc.Add(root);

            return doc;
        }


        /// <summary>
        /// Deactivates every direct and project junction and keeps going after failures. A junction
        /// counts as failed when Deactivate returns false (reason 'IO problem') or throws (reason
        /// is the exception message). Returns true only if no junction failed.
        /// </summary>
        public bool RemoveJunctions()
        {
            Output.SafeInvoke("===============================");
            Output.SafeInvoke($"Removing {Junctions.Count} direct junctions");

            int result = 0;

            foreach (var junction in Junctions)
            {
                var failed = false;
                string reason = "IO problem";

                try
                {
                    failed = !junction.Deactivate();
                }
                catch (Exception e)
                {
                    failed = true;
                    reason = e.Message;
                }

                if (failed)
                {
                    result++;

                    Output.SafeInvoke($"Failed removing the junction at '{junction.JunctionPath}'. Reason: {reason}");
                }
            }

            foreach (var project in Projects)
            {
                // Per-project failure count, added to the overall count after this project's loop.
                var failedHere = 0;
                Output.SafeInvoke($"Removing junctions for project '{project.Alias}'");

                foreach (var junction in project.Junctions)
                {
                    var failed = false;
                    string reason = "IO problem";

                    try
                    {
                        failed = !junction.Deactivate();
                    }
                    catch (Exception e)
                    {
                        failed = true;
                        reason = e.Message;
                    }

                    if (failed)
                    {
                        failedHere++;

                            Output.SafeInvoke($"  Failed removing the junction at '{junction.JunctionPath}'. Reason: {reason}");
                    }
                }

            result += failedHere;
            }

            // The removed count is total minus still-active: 5 junctions with 1 still active
            // prints 'Removed 4/5'.
            Output.SafeInvoke($"Removed {TotalJunctions - TotalActiveJunctions}/{TotalJunctions} junctions successfully.");
            Output.SafeInvoke("===============================");

            if (result == 0)
            {
                return true;
            }
            else
            {
                Output.SafeInvoke($"Failed removing {result} junctions.");
                return false;
            }
        }

        /// <summary>
        /// Works like RemoveJunctions but calls Activate. Failures are counted and reported per
        /// junction, and the result is true only when the count is zero.
        /// </summary>
        public bool EnableJunctions()
        {
            Output.SafeInvoke("===============================");
            Output.SafeInvoke($"Activating {Junctions.Count} direct junctions");

            int result = 0;

            foreach (var junction in Junctions)
            {
                var failed = false;
                string reason = "IO problem";

                try
                {
                    failed = !junction.Activate();
                }
                catch (Exception e)
                {
                    failed = true;
                    reason = e.Message;
                }

                if (failed)
                {
                    result++;

                    Output.SafeInvoke($"Failed activating the junction at '{junction.JunctionPath}'. Reason: {reason}");
                }
            }

            foreach (var project in Projects)
            {
                var failedHere = 0;

                Output.SafeInvoke($"Adding {project.Bindings.Count} junctions for project '{project.Alias}'");

                foreach (var junction in project.Junctions)
                {
                    string reason = "IO problem";
                    var failed = false;

                    try
                    {
                        failed = !junction.Activate();
                    }
                    catch (Exception e)
                    {
                        failed = true;
                        reason = e.Message;
                    }

                    if (failed)
                    {
                        failedHere++;

                            Output.SafeInvoke($"  Failed adding the junction at '{junction.JunctionPath}'. Reason: {reason}");
                    }
                }

                result += failedHere;
            }

            // Reports the active count after the pass: 4 of 5 junctions active prints 'Activated
            // 4/5'.
            Output.SafeInvoke($"Activated {TotalActiveJunctions}/{TotalJunctions} junctions successfully.");
            Output.SafeInvoke("===============================");

            if (result == 0)
            {
                return true;
            }
            else
            {
                Output.SafeInvoke($"Failed activating {result} junctions.");
                return false;
            }
        }
    }
}
