namespace EngineCommon
{
    public static partial class Startup
    {
        /// <summary>
        /// SHA-512 of the released Speech2Text.amd64.dll. These sources don't hold that hash, so
        /// this is 64 zero bytes, which no library matches: startup refuses every library until
        /// the released hash is put here.
        /// </summary>
        static readonly byte[] nativeLibraryHash = new byte[64];
    }
}
