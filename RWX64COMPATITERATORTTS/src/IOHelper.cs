using System.IO;

namespace RWX64COMPATITERATORTTS.Globals
{
    /// <summary>
    /// GetDirectoryName once gives the patchers folder, twice the mod folder.
    /// </summary>
    public static class IOHelper
    {
        /// <summary>
        /// This mod's folder: the one that holds the patchers folder in which this DLL lies
        /// </summary>
        public static string ModDirectory => Path.GetDirectoryName(Path.GetDirectoryName(typeof(IOHelper).Assembly.Location));
    }
}
