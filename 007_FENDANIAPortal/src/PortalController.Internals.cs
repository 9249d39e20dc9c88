using System.Diagnostics;

namespace FENDANIA.Portal
{
    public partial class PortalController
    {
        internal static partial class Internals
        {
            /// <summary>
            /// Parts of a request url (lower case) that only attacks send: script injection, SQL injection, path traversal.
            /// A request holding one is refused unless it stands in the full-text search terms.
            /// </summary>
            private static readonly string[] _badContent =
            {
                "<script", "%3cscript", "javascript:", "vbscript:", "onerror=", "onload=",
                "union%20select", "union+select", "union select", "select%20", "insert%20into", "drop%20table", "xp_cmdshell", "waitfor%20delay", "exec(", "';--", "%27%3b--",
                "../", "..%2f", "%2e%2e%2f", "..\\", "/etc/passwd", "win.ini"
            };

            /// <summary>
            /// Milliseconds of a span of <see cref="Stopwatch"/> timestamps.
            /// </summary>
            private static long TimestampToMilliseconds(long timestampSpan)
            {
                return timestampSpan * 1000L / Stopwatch.Frequency;
            }
        }
    }
}
