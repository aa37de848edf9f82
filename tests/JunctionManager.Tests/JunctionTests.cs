/*
 * Exercises Junction against real directories inside a fresh TempFolder, checking both the text
 * ProblemDescription gives for each state of the link location and what Activate and Deactivate do
 * on disk. The cases cover a non-empty directory that must keep its file, an empty directory that
 * gets replaced, a missing target that blocks activation, and a junction pointing elsewhere that
 * gets redirected. In every case inc1's kept.txt has to survive.
 */
using System.IO;
using MelnoRia.JunctionManager.Core;
using MelnoRia.JunctionManager.Core.Data;
using Xunit;

namespace MelnoRia.JunctionManager.Tests
{
    public class JunctionTests
    {
        [Fact]
        public void NonEmptyDirectoryIsLeftAlone()
        {
            using (var folder = new TempFolder())
            {
                Directory.CreateDirectory(folder.Sub("link"));
                File.WriteAllText(folder.Sub("link", "own.txt"), "own");
                // inc1 exists and holds kept.txt from TempFolder, so the only obstacle here is
                // own.txt inside the link directory.
                var junction = new Junction(folder.Sub("link"), folder.Sub("inc1"));

                Assert.Equal("A non empty directory exists at the junction location!", junction.ProblemDescription);
                Assert.False(junction.Activate());
                // Deactivate also refuses, so a plain directory that is not a junction does not
                // get deleted.
                Assert.False(junction.Deactivate());
                Assert.Equal("own", File.ReadAllText(folder.Sub("link", "own.txt")));
            }
        }

        [Fact]
        public void EmptyDirectoryIsReplacedAndRemovedWithoutTouchingTarget()
        {
            using (var folder = new TempFolder())
            {
                Directory.CreateDirectory(folder.Sub("link"));
                var junction = new Junction(folder.Sub("link"), folder.Sub("inc1"));
                Assert.Equal("An empty directory exists at the junction location!", junction.ProblemDescription);

                Assert.True(junction.Activate());
                Assert.True(junction.Active);
                Assert.Null(junction.ProblemDescription);
                // Reading kept.txt through the link shows it now resolves to inc1, where
                // TempFolder wrote that file.
                Assert.Equal("kept", File.ReadAllText(folder.Sub("link", "kept.txt")));

                Assert.True(junction.Deactivate());
                // Deactivate removes only the link itself; the target's file must still be
                // readable, so removal does not reach into inc1.
                Assert.False(Directory.Exists(folder.Sub("link")));
                Assert.Equal("kept", File.ReadAllText(folder.Sub("inc1", "kept.txt")));
            }
        }

        [Fact]
        public void MissingTargetCannotBeActivated()
        {
            using (var folder = new TempFolder())
            {
                var junction = new Junction(folder.Sub("link"), folder.Sub("missing"));

                // With no target directory, activation fails and no junction is left behind at the
                // link path.
                Assert.False(junction.Activate());
                Assert.False(JunctionPoint.Exists(folder.Sub("link")));
                Assert.Equal("The junction point doesn't exist at the given location!", junction.ProblemDescription);

                // A junction to inc2 is made and then inc2 is deleted, so a fresh Junction sees a
                // link whose target has gone.
                new Junction(folder.Sub("link"), folder.Sub("inc2")).Activate();
                Directory.Delete(folder.Sub("inc2"));
                Assert.Equal("The selected target does not exist!", new Junction(folder.Sub("link"), folder.Sub("inc2")).ProblemDescription);
            }
        }

        [Fact]
        public void JunctionPointingElsewhereIsRedirected()
        {
            using (var folder = new TempFolder())
            {
                Assert.True(new Junction(folder.Sub("link"), folder.Sub("inc1")).Activate());
                var junction = new Junction(folder.Sub("link"), folder.Sub("inc2"));
                // The link was made to inc1 just above, so a Junction that wants inc2 reports a
                // mismatch.
                Assert.Equal("The junction points to a different location than it is instructed to!", junction.ProblemDescription);

                Assert.True(junction.Activate());

                // Activate repoints the existing link to inc2, while the old target inc1 keeps its
                // file.
                Assert.Equal(folder.Sub("inc2"), JunctionPoint.GetTarget(folder.Sub("link")));
                Assert.Equal("kept", File.ReadAllText(folder.Sub("inc1", "kept.txt")));
            }
        }
    }
}
