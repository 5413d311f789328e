// Does the part of BepInEx's preloader that runs a patcher: loads the patcher's DLL, reads each of its
// TargetDLLs from the game's Managed folder with Mono.Cecil and hands it to its Patch method.
// Run it with the game's folder as the working directory, as the game runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Mono.Cecil;

namespace Preloader
{
    class Program
    {
        static void Main(string[] args)
        {
            // args[0] is the patcher DLL and args[1] is the Managed folder that TargetDLLs names
            // are resolved against.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: Preloader <patcher DLL> <Managed folder>");
                return;
            }

            // Every exported type with a static TargetDLLs and a static Patch(AssemblyDefinition)
            // is run as a patcher. All other types are skipped.
            foreach (var type in Assembly.LoadFrom(args[0]).GetExportedTypes())
            {
                var targetDLLs = type.GetProperty("TargetDLLs", BindingFlags.Public | BindingFlags.Static);
                var patch = type.GetMethod("Patch", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(AssemblyDefinition) }, null);
                if (targetDLLs == null || patch == null)
                    continue;

                foreach (var target in (IEnumerable<string>)targetDLLs.GetValue(null))
                {
                    // Each target is read, patched and disposed. Nothing writes the patched
                    // assembly back to disk.
                    using (var assembly = AssemblyDefinition.ReadAssembly(Path.Combine(args[1], target)))
                    {
                        patch.Invoke(null, new object[] { assembly });
                    }
                }
            }
        }
    }
}
