/*
 * Result of compressing crash dumps, returned by EngineFactory.compressCrashDumps; it crosses the
 * native boundary with location marshaled as a UTF-16 string pointer.
 */
using System.Runtime.InteropServices;

namespace EngineCommon
{
    public readonly struct PackedCrashDumps
    {
        public readonly int found;
        public readonly int compressed;
        [MarshalAs(UnmanagedType.LPWStr)]
        public readonly string location;
        public PackedCrashDumps(int found, int compressed, string location)
        {
            this.found = found;
            this.compressed = compressed;
            this.location = location;
        }
    }
}
