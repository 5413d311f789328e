/*
 * Checks Patcher.Patch against a throwaway game folder. The constructor creates a temporary folder
 * holding empty ftalk_us.dll and FonixTalk.dll files, makes it the working directory and captures
 * the console. Dispose restores both and deletes the folder. The Patch helper runs the patcher on
 * an in-memory Assembly-CSharp and asserts the log line and the removal of both files. The two
 * facts differ only in whether the deployer DLL exists beforehand.
 */
using System;
using System.IO;
using Mono.Cecil;
using RWX64COMPATITERATORTTS;
using Xunit;

namespace Tests
{
    public class PatcherTests : IDisposable
    {
        // The patcher's DLL lies in this mod's patchers folder, here bin/<configuration>/<framework>
        private static readonly string Deployer = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Patcher).Assembly.Location),
            "..", "..", Patcher.ITERATORTTS_APPID.ToString(), "patchers", "iteratorttsdeps.dll"));

        /// <summary>
        /// Each test gets a fresh temporary folder, so the deletions happen only in a folder the
        /// test owns.
        /// </summary>
        private readonly string _gameDirectory = Directory.CreateTempSubdirectory().FullName;
        private readonly string _workingDirectory = Environment.CurrentDirectory;
        private readonly StringWriter _output = new StringWriter();
        private readonly TextWriter _console = Console.Out;

        public PatcherTests()
        {
            // The patchers folder under the app-id folder is created so that a test can write the
            // deployer file into it.
            Directory.CreateDirectory(Path.GetDirectoryName(Deployer));
            File.WriteAllText(Path.Combine(_gameDirectory, "ftalk_us.dll"), "");
            File.WriteAllText(Path.Combine(_gameDirectory, "FonixTalk.dll"), "");
            // The FonixTalk files are looked for relative to the working directory, as when the
            // game runs, so the working directory moves into the temporary folder.
            Environment.CurrentDirectory = _gameDirectory;
            Console.SetOut(_output);
        }

        public void Dispose()
        {
            Console.SetOut(_console);
            // The working directory is moved back before the delete, so the folder being removed
            // is no longer the current one.
            Environment.CurrentDirectory = _workingDirectory;
            Directory.Delete(_gameDirectory, true);
        }

        private void Patch()
        {
            // The assembly is built in memory, so no real game DLL is needed. The log line checks
            // its name and version.
            using (var assembly = AssemblyDefinition.CreateAssembly(new AssemblyNameDefinition("Assembly-CSharp", new Version(1, 0)), "Assembly-CSharp.dll", ModuleKind.Dll))
            {
                Patcher.Patch(assembly);
            }

            Assert.Contains("Loaded the iterator tts patcher for assembly: Assembly-CSharp, Version=1.0", _output.ToString());
            Assert.False(File.Exists(Path.Combine(_gameDirectory, "ftalk_us.dll")));
            Assert.False(File.Exists(Path.Combine(_gameDirectory, "FonixTalk.dll")));
        }

        [Fact]
        public void PatchDeletesTheDeployerAndTheGamesFonixTalkFiles()
        {
            File.WriteAllText(Deployer, "");

            Patch();

            Assert.False(File.Exists(Deployer));
            // With the deployer present, no "not found" warning may appear.
            Assert.DoesNotContain("not found", _output.ToString());
        }

        [Fact]
        public void PatchWithoutTheDeployerWarnsAndStillDeletesTheGamesFonixTalkFiles()
        {
            // This makes the deployer absent even if an earlier test left one behind.
            File.Delete(Deployer);

            Patch();

            Assert.Contains("Iterator TTS library deployer not found: ", _output.ToString());
        }
    }
}
