/*
 * Startup support for a WPF host. onStartup checks the native engine DLL next to this assembly
 * against an expected SHA-512 hash, then runs the engine license check and stores the license
 * type. setEvaluationTitle uses that value to add a suffix to a window title. handleException
 * either starts a license helper program or shows the error, and ends the process in both cases.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;

namespace EngineCommon
{
    public static partial class Startup
    {
        public static void onStartup(StartupEventArgs eventArgs)
        {
            // Hashes the DLL file and compares the result with nativeLibraryHash byte by byte. A
            // mismatch throws ApplicationException, and a missing file throws from File.OpenRead,
            // so onStartup stops before EngineFactory is touched.
            void checkNativeLibrary()
            {
                string libPath = Assembly.GetExecutingAssembly().Location;
                libPath = Path.GetDirectoryName(libPath)!;
                libPath = Path.Combine(libPath, "Speech2Text.amd64.dll");
                byte[] actual;
                using (var sha = SHA512.Create())
                using (var input = File.OpenRead(libPath))
                    actual = sha.ComputeHash(input);
                if (nativeLibraryHash.SequenceEqual(actual))
                    return;
                throw new ApplicationException();
            }
            checkNativeLibrary();
            // Must come after the check: this is the first use of EngineFactory, which runs its
            // static constructor and creates the native factory.
            licenseType = EngineFactory.startup();
        }
        public static Licensing.LicenseType licenseType { get; private set; }
        public static void setEvaluationTitle(Window window)
        {
            // Any other license type leaves the title unchanged.
            string? ext = licenseType switch
            {
                Licensing.LicenseType.TimeLimited => " - Evaluation",
                Licensing.LicenseType.NonCommercial => " - Personal",
                _ => null
            };
            if (ext == null)
                return;

            var title = window.Title;
            title += ext;
            window.Title = title;
        }
        [DoesNotReturn]
        public static void handleException(Exception ex)
        {
            // For license failures with the helper present, the helper is started and the process
            // exits with code 0; the using only disposes the Process object and does not wait for
            // the helper.
            if (StartupUtils.licenseException(ex))
            {
                string? path = activationBinary();
                if (path != null && File.Exists(path))
                {
                    var processInfo = new ProcessStartInfo(path);
                    processInfo.WindowStyle = ProcessWindowStyle.Normal;
                    processInfo.UseShellExecute = false;
                    using (var proc = Process.Start(processInfo))
                    {
                    }
                    Environment.Exit(0);
                }
            }
            // Reached for other errors or when the helper is absent; the exit code is the
            // exception's HResult.
            MessageBox.Show(ex.unwrap().Message.Trim(), "Unable to initialise the tool", MessageBoxButton.OK, MessageBoxImage.Warning);
            Environment.Exit(ex.HResult);
        }
        private static string? activationBinary()
        {
            string path = Assembly.GetExecutingAssembly().Location;
            string dir = Path.GetDirectoryName(path)!;
            path = Path.Combine(dir, "LicenceHelper.exe");
            // Returns null when the helper is absent, and handleException then falls back to the
            // message box.
            return File.Exists(path) ? path : null;
        }
    }
}
