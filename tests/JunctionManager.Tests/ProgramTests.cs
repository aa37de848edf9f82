/*
 * Drives the console Program end to end by calling Main with argument arrays and capturing
 * everything it writes to the console. The cases cover help and argument errors, /patch building
 * every junction from a TempFolder mapping file, and /undo removing them again. They also check
 * that /patch stops early on a missing file or a duplicate include alias.
 */
using System;
using System.IO;
using MelnoRia.JunctionManager.Core;
using MelnoRia.JunctionManagerConsole;
using Xunit;

namespace MelnoRia.JunctionManager.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Swaps Console.Out for a StringWriter around the call and restores the previous writer in
        /// finally, so output is captured even if Main throws and later code still writes to the
        /// real console.
        /// </summary>
        private static string Run(params string[] args)
        {
            var output = new StringWriter();
            TextWriter previous = Console.Out;
            Console.SetOut(output);
            try
            {
                Program.Main(args);
            }
            finally
            {
                Console.SetOut(previous);
            }
            return output.ToString();
        }

        [Fact]
        public void HelpAndWrongArgumentsOnlyPrint()
        {
            Assert.Contains("Usage:\tJunctionManager.exe /patch", Run("/?"));
            // With no arguments at all, only a one-line hint is printed.
            Assert.Equal("Use /? for help", Run().Trim());
            // An unknown switch, and a /patch given an extra file, each print a single error line
            // and nothing more.
            Assert.Equal("Invalid argument", Run("/remove", "file.xml").Trim());
            Assert.Equal("Invalid arguments", Run("/patch", "a.xml", "b.xml").Trim());
        }

        [Fact]
        public void PatchMakesEveryJunction()
        {
            using (var folder = new TempFolder())
            {
                // The mapping has two bindings under project game plus one direct junction, which
                // is why the summary reads 3/3.
                string output = Run("/patch", folder.WriteMapping());

                Assert.Equal(folder.Sub("inc1"), JunctionPoint.GetTarget(folder.Sub("game", "libs")));
                Assert.Equal(folder.Sub("inc2"), JunctionPoint.GetTarget(folder.Sub("game", "assets")));
                Assert.Equal(folder.Sub("direct-target"), JunctionPoint.GetTarget(folder.Sub("out", "direct")));
                // Finding kept.txt through game/libs shows that link resolves to inc1.
                Assert.True(File.Exists(folder.Sub("game", "libs", "kept.txt")));
                Assert.Contains("Activated 3/3 junctions successfully.", output);
                Assert.EndsWith("Patching successful!", output.Trim());
            }
        }

        [Fact]
        public void UndoRemovesJunctionsAndKeepsTargets()
        {
            using (var folder = new TempFolder())
            {
                string mapping = folder.WriteMapping();
                Run("/patch", mapping);

                string output = Run("/undo", mapping);

                Assert.False(Directory.Exists(folder.Sub("game", "libs")));
                Assert.False(Directory.Exists(folder.Sub("game", "assets")));
                Assert.False(Directory.Exists(folder.Sub("out", "direct")));
                Assert.Equal("kept", File.ReadAllText(folder.Sub("inc1", "kept.txt")));
                Assert.EndsWith("Removal successful!", output.Trim());
                // Running undo a second time, when the links are already gone, still ends in
                // success.
                Assert.EndsWith("Removal successful!", Run("/undo", mapping).Trim());
            }
        }

        [Fact]
        public void PatchRefusesMissingFileAndDuplicateInclude()
        {
            using (var folder = new TempFolder())
            {
                string missing = Run("/patch", folder.Sub("missing.xml"));
                Assert.Contains("File not found!", missing);
                Assert.EndsWith("Cannot continue, fix errors first.", missing.Trim());

                // Giving the second include the alias $inc1$ makes two includes share one alias;
                // the message names the rejected one, the include that targets inc2.
                string duplicate = Run("/patch", folder.WriteMapping(secondIncludeAlias: "$inc1$"));
                Assert.Contains("Cannot include junction binding '[Alias: $inc1$, Target: " + folder.Sub("inc2") + "]'", duplicate);
                Assert.EndsWith("Cannot continue, fix errors first.", duplicate.Trim());
                // The direct junction is absent, showing that patching makes no links once the
                // mapping has errors.
                Assert.False(Directory.Exists(folder.Sub("out", "direct")));
            }
        }
    }
}
