/*
 * Opens the application's per-user registry key once for the process and hands out subkeys of it,
 * plus a read-only lookup of the machine-wide key. Versioned subkeys are wiped and recreated
 * whenever their stored version differs from the caller's.
 */
using System;
using Microsoft.Win32;

namespace EngineCommon
{
    public static class WhisperRegistry
    {
        public static readonly RegistryKey key;

        /// <summary>
        /// Creates missing keys on first use; if the user's SOFTWARE key is missing or the vendor
        /// key comes back null, an ApplicationException fails the type's initialization.
        /// </summary>
        static WhisperRegistry()
        {
            // HKEY_CURRENT_USER\SOFTWARE\Valletra Softver\Speech2Text
            using(RegistryKey k = Registry.CurrentUser.OpenSubKey("SOFTWARE", true)
                                  ?? throw new ApplicationException())
            using(RegistryKey valletra = k.CreateSubKey("Valletra Softver") ?? throw new ApplicationException())
                key = valletra.CreateSubKey("Speech2Text");
        }

        public static RegistryKey?
        localMachineKey()
        {
            return Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Valletra Softver\Speech2Text");
        }

        public static RegistryKey
        createSubKey(string name)
        {
            return key.CreateSubKey(name, true);
        }

        public static RegistryKey
        createSubKey(string name, Version ver)
        {
            return createSubKey(name, packVersionId(ver));
        }

        public static RegistryKey
        createSubKey(string name, int packedVersion)
        {
            RegistryKey? subKey = null;
            try
            {
                subKey = key.CreateSubKey(name, true);
                // A missing version reads as null, which also differs, so a fresh subkey gets its
                // version written.
                if(subKey.getDword("version") != packedVersion)
                {
                    subKey.Dispose();
                    subKey = null;
                    key.DeleteSubKeyTree(name);
                    subKey = key.CreateSubKey(name, true);
                    subKey.setDword("version", packedVersion);
                }
                // Clearing subKey hands ownership to the caller; the finally then disposes only a
                // key left open by an exception.
                RegistryKey result = subKey;
                subKey = null;
                return result;
            }
            finally
            {
                subKey?.Dispose();
            }
        }

        public static int
        packVersionId(Version ver)
        {
            int major = ver.Major, minor = ver.Minor;
            int build = ver.Build, revision = ver.Revision;
            major = Math.Max(major, 0);
            minor = Math.Max(minor, 0);
            build = Math.Max(build, 0);
            revision = Math.Max(revision, 0);
            major = Math.Min(major, 0xff);
            minor = Math.Min(minor, 0xff);
            build = Math.Min(build, 0xff);
            revision = Math.Min(revision, 0xff);
            uint vmajor = (uint)major, vminor = (uint)minor;
            uint vbuild = (uint)build, vrevision = (uint)revision;
            vmajor <<= 24; vminor <<= 16; vbuild <<= 8;
            return (int)(vmajor | vminor | vbuild | vrevision);
        }

        public static RegistryKey?
        openSubKey(string name)
        {
            return key.OpenSubKey(name, false);
        }
    }
}
