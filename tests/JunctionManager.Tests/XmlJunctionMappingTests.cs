/*
 * Checks XmlJunctionMapping.Load and Save on files written by TempFolder. A duplicate project
 * alias and a missing include target must each give exactly one problem in a failed result, and a
 * mapping that is saved and reloaded must come back equal.
 */
using System.IO;
using System.Linq;
using MelnoRia.JunctionManager.Core;
using MelnoRia.JunctionManager.Core.Data;
using Xunit;

namespace MelnoRia.JunctionManager.Tests
{
    public class XmlJunctionMappingTests
    {
        [Fact]
        public void LoadReportsDuplicateProjectAlias()
        {
            using (var folder = new TempFolder())
            {
                IResult<XmlJunctionMapping> result = XmlJunctionMapping.Load(folder.WriteMapping(secondProjectAlias: "game"));

                Assert.False(result.Success);
                // The second project, located at tools, is the one rejected; the first project
                // named game stays as the only project in Value, so Value is filled even when
                // Success is false.
                Assert.StartsWith("Cannot include project '{ Alias = game, Location = " + folder.Sub("tools"), Assert.Single(result.Problems));
                Assert.Equal(folder.Sub("game"), Assert.Single(result.Value.Projects).Location);
            }
        }

        [Fact]
        public void LoadReportsMissingIncludeTarget()
        {
            using (var folder = new TempFolder())
            {
                // Only inc2 is removed, while inc1 and direct-target still exist, so exactly one
                // problem is expected.
                Directory.Delete(folder.Sub("inc2"));

                IResult<XmlJunctionMapping> result = XmlJunctionMapping.Load(folder.WriteMapping());

                Assert.False(result.Success);
                Assert.Equal("Binding location '" + folder.Sub("inc2") + "' does not exist.", Assert.Single(result.Problems));
            }
        }

        [Fact]
        public void SaveThenLoadGivesBackTheSameMapping()
        {
            using (var folder = new TempFolder())
            {
                XmlJunctionMapping first = XmlJunctionMapping.Load(folder.WriteMapping()).Value;
                // Save is pointed at a second file so the reload reads what Save wrote rather than
                // the hand-written mapping.
                first.FilePath = folder.Sub("saved.xml");
                first.Save();

                IResult<XmlJunctionMapping> second = XmlJunctionMapping.Load(folder.Sub("saved.xml"));

                Assert.True(second.Success);
                Assert.Equal(first.Bindings, second.Value.Bindings);
                Assert.Equal(first.Junctions, second.Value.Junctions);
                // Projects are compared through their ToString text, while their bindings are
                // compared directly.
                Assert.Equal(first.Projects.Select(p => p.ToString()), second.Value.Projects.Select(p => p.ToString()));
                Assert.Equal(first.Projects.SelectMany(p => p.Bindings), second.Value.Projects.SelectMany(p => p.Bindings));
            }
        }
    }
}
