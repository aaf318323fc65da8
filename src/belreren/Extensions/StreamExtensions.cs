using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace belreren.Extensions
{
    /// <summary>
    /// Line reading and stream-address checks used by the playlist loader.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// The stream's lines, read lazily in the given encoding.
        /// </summary>
        public static IEnumerable<string> ToEnumerable(this Stream stream, Encoding encoding)
        {
            using (var reader = new StreamReader(stream, encoding, true, 4096, true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    yield return line;
                }
            }
        }

        /// <summary>
        /// True for an absolute address with a scheme and a host or path, such as http, https, rtmp,
        /// udp or file; false for M3U tags, comments and blank lines.
        /// </summary>
        public static bool IsValidStreamUrl(this string line)
        {
            return !string.IsNullOrWhiteSpace(line) && !line.StartsWith("#")
                && Uri.TryCreate(line.Trim(), UriKind.Absolute, out Uri uri) && uri.Scheme.Length > 1;
        }
    }
}
