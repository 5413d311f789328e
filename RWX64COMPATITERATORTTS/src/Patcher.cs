/*
 * BepInEx preloader patcher that leaves Assembly-CSharp unchanged and instead deletes files: a
 * deployer library in a sibling mod folder, and two libraries in the working directory.
 */
using BepInEx.Logging;
using Mono.Cecil;
using RWX64COMPATITERATORTTS.Globals;
using System.Collections.Generic;
using System.IO;

namespace RWX64COMPATITERATORTTS
{
    public class Patcher
    {
        public const uint ITERATORTTS_APPID = 2990746893;

        /// <summary>
        /// Patch runs only for assemblies named here.
        /// </summary>
        public static IEnumerable<string> TargetDLLs { get; } = new[] { "Assembly-CSharp.dll" };

        public static void Patch(AssemblyDefinition assembly)
        {
            var log = Logger.CreateLogSource("Patcher");

            log.LogInfo("Loaded the iterator tts patcher for assembly: " + assembly.FullName);

            {
                // Goes up out of this mod's folder into a sibling folder named by the app id.
                var depsTarget = Path.Combine(IOHelper.ModDirectory, "..", ITERATORTTS_APPID.ToString(), "patchers", "iteratorttsdeps.dll");
                if (File.Exists(depsTarget))
                {
                    File.Delete(depsTarget);
                }
                else
                {
                    // A missing file only logs a warning, and the deletions below still run.
                    log.LogWarning("Iterator TTS library deployer not found: " + depsTarget);
                }
            }

            {
                // These relative names resolve against the process working directory, and a
                // missing file is skipped.
                if (File.Exists("ftalk_us.dll"))
                {
                    File.Delete("ftalk_us.dll");
                }

                if (File.Exists("FonixTalk.dll"))
                {
                    File.Delete("FonixTalk.dll");
                }
            }
        }
    }
}
