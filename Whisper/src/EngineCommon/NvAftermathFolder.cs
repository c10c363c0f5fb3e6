/*
 * Finds the per-user GPU crash dump folder under local application data and checks whether it
 * holds any files.
 */
using System;
using System.IO;
using System.Linq;

namespace EngineCommon
{
    static class NvAftermathFolder
    {
        internal const string profileFolder = "Speech to Text";
        private const string gpuFolderName = "GpuCrashes";

        private static string makePath()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(path, profileFolder, gpuFolderName);
        }
        /// <summary>
        /// Computed once, when the class is first used.
        /// </summary>
        public static string path { get; } = makePath();

        public static bool anyDumps()
        {
            string folder = path;
            if (!Directory.Exists(folder))
                return false;
            // Searches only the top level; "*.*" matches every file, and Any stops at the first
            // one found.
            var files = Directory.EnumerateFiles(folder, "*.*", SearchOption.TopDirectoryOnly);
            return files.Any();
        }
    }
}
