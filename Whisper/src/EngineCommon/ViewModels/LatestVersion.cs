/*
 * Downloads a one-line, tab-separated release record and parses it into a version, date and size.
 * It remembers whether HTTPS worked, so downloadPage returns a link with the same scheme.
 * queryLatest awaits latestString, trims and splits the text, and passes the first three fields to
 * the private constructor, which normalizes the version.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace EngineCommon.ViewModels
{
    public readonly struct LatestVersion
    {
        public readonly Version version;
        public readonly string versionString;
        public readonly string date, size;
        private readonly bool tlsAvailable;
        public string downloadPage()
        {
            return tlsAvailable ?
                "https://downloads.example/speech2text/download" :
                "http://downloads.example/speech2text/download";
        }

        private static Version parseVersion(string ver)
        {
            // Missing components are parsed as -1, replace them with zeros
            static int fixInt(int i) => Math.Max(i, 0);
            Version v = Version.Parse(ver);
            return new(fixInt(v.Major), fixInt(v.Minor), fixInt(v.Build), fixInt(v.Revision));
        }

        private LatestVersion(string ver, string date, string size, bool tlsAvailable)
        {
            version = parseVersion(ver);
            versionString = ver;
            this.date = date; this.size = size;
            this.tlsAvailable = tlsAvailable;
        }

        // "0.4\t2023-12-16\t5.2\n\r"
        private static async Task<(string contents, bool tls)> latestString(CancellationToken cancel)
        {
            // Try HTTPS first, fall back to plain HTTP when that fails
            using var client = new WebClient();
            // While registered, a cancellation request aborts the download in progress; the
            // registration is disposed with the method.
            using var reg = cancel.Register(client.CancelAsync);
            try
            {
                var contents = await client.DownloadStringTaskAsync("https://downloads.example/speech2text/latest.txt");
                return (contents, true);
            }
            catch { }

            var task = client.DownloadStringTaskAsync("http://downloads.example/speech2text/latest.txt");
            // The HTTP request has already started; if cancellation was requested, for example
            // during the failed HTTPS attempt, this throws instead of awaiting it.
            cancel.ThrowIfCancellationRequested();
            return (await task, false);
        }

        public static async Task<LatestVersion> queryLatest(CancellationToken cancel)
        {
            var (str, tls) = await latestString(cancel);
            // TrimEnd drops the trailing "\n\r" of the sample line, so the last field is clean.
            var arr = str.TrimEnd().Split('\t');
            // A record with fewer than three fields throws IndexOutOfRangeException.
            return new(arr[0], arr[1], arr[2], tls);
        }
    }
}
