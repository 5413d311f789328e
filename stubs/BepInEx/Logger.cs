// Stand-in for BepInEx, the mod loader that hosts the patcher: only the log source that the patcher
// calls, writing each message to the console with its level and the source's name.
using System;

namespace BepInEx.Logging
{
    public static class Logger
    {
        /// <summary>
        /// Unlike BepInEx, this stub registers no source.
        /// </summary>
        public static ManualLogSource CreateLogSource(string sourceName)
        {
            return new ManualLogSource(sourceName);
        }
    }

    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            Console.WriteLine($"[Info   :{_sourceName}] {data}");
        }

        public void LogWarning(object data)
        {
            Console.WriteLine($"[Warning:{_sourceName}] {data}");
        }
    }
}
