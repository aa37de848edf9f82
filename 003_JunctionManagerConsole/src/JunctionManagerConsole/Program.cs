/*
 * Parses a two-argument command line, loads the named XML junction mapping, prints every reported
 * problem, and stops if loading failed. On success it either enables or removes the mapped
 * junctions, routing the mapping's Output messages to the console during that call.
 */
using System;
using MelnoRia.JunctionManager.Core;
using MelnoRia.JunctionManager.Core.Data;

namespace MelnoRia.JunctionManagerConsole
{
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                Console.WriteLine("Use /? for help");
                return;
            }

            // A single argument is only accepted as "/?"; any other lone argument is rejected.
            if (args.Length == 1)
            {
                if (args[0] == "/?")
                {
                    Console.WriteLine("Usage:\tJunctionManager.exe /patch path\\to\\file.xml");
                    Console.WriteLine("\t\t\tWill execute the script path\\to\\file.xml");
                    Console.WriteLine("Usage:\tJunctionManager.exe /undo project.xml");
                    Console.WriteLine("\t\t\tWill remove all junctions that are defined in projects.xml");
                    return;
                }
                Console.WriteLine("Invalid argument");
                return;
            }

            // Three or more arguments are rejected, so the rest of Main always has exactly a
            // command and a path.
            if (args.Length != 2)
            {
                Console.WriteLine("Invalid arguments");
                return;
            }

            string command = args[0];
            if (command != "/patch" && command != "/undo")
            {
                Console.WriteLine("Invalid argument");
                return;
            }

            string path = args[1];

            Console.WriteLine("Parsing " + path + " ..");
            IResult<XmlJunctionMapping> result = XmlJunctionMapping.Load(path);

            // Problems are printed before checking Success, so they appear even when loading
            // succeeds.
            result.Problems.ForEach(Console.WriteLine);
            if (!result.Success)
            {
                Console.WriteLine("Cannot continue, fix errors first.");
                return;
            }

            XmlJunctionMapping mapping = result.Value;
            // The command was already validated, so anything other than "/patch" means "/undo".
            bool patch = command == "/patch";
            // Subscribed before either operation so its progress messages reach the console, then
            // detached afterwards.
            mapping.Output += Console.WriteLine;
            if (patch)
            {
                if (mapping.EnableJunctions())
                {
                    Console.WriteLine("Patching successful!");
                }
            }
            else
            {
                if (mapping.RemoveJunctions())
                {
                    Console.WriteLine("Removal successful!");
                }
            }

            mapping.Output -= Console.WriteLine;
        }
    }
}
