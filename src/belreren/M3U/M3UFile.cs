/*
 * Turns an M3U playlist into a list of M3UEntry objects, read from a local file, an HTTP response
 * or any stream, and separately fetches account details as JSON. The file and URL loaders only
 * open a stream and hand it to LoadFromStreamAsync, which parses the lines on a worker thread. The
 * file, URL and user-info methods swallow every exception and return null. Callers must therefore
 * read null as a failed load. A readable playlist with no entries comes back as an empty list
 * instead.
 */
using libmpv;
using libmpv.Extensions;
using libmpv.HttpWeb;
using belreren.Extensions;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace belreren.M3U
{

    public class M3UFile : IM3UFile
    {
        /// <summary>
        /// Created on first read of Instance and reused for every later read.
        /// </summary>
        private static IM3UFile _instance;
        public static IM3UFile Instance
        {
            get { return _instance ?? (_instance = new M3UFile()); }
        }

        /// <summary>
        /// Any exception, such as a missing file or a token cancelled before parsing starts, ends
        /// as a null result.
        /// </summary>
        public async Task<List<M3UEntry>> LoadFromFileAsync(string file, CancellationToken ct)
        {
            try
            {
                using (var stream = FileStreamExtensions.OpenRead(file))
                {
                    // Awaiting inside the using keeps the stream open until the parser has read it
                    // to the end.
                    return await LoadFromStreamAsync(stream, ct);
                }
            }
            catch
            {
                // ignored
            }

            return null;
        }


        /// <summary>
        /// Downloads with the given user agent and the proxy from PortalClient, then parses the
        /// response stream.
        /// </summary>
        public async Task<List<M3UEntry>> LoadFromUrlAsync(string url, string userAgent, CancellationToken ct)
        {
            try
            {
                using (var request = new HttpWebClient())
                {
                    request.UserAgent = userAgent;
                    request.HttpProxy = PortalClient.GetInstance().ProxyUrl();
                    using (var stream = request.GetStream(url))
                    {
                        // A null stream skips parsing and falls through to the null result below.
                        if (stream != null)
                            return await LoadFromStreamAsync(stream, ct).ConfigureAwait(false);
                    }
                }
            }
            catch
            {
                // ignored
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public async Task<List<M3UEntry>> LoadFromStreamAsync(Stream stream, CancellationToken ct)
        {
            // ct only stops the task from starting, because the loop itself never checks it.
            return await Task.Run(() =>
            {
                // Entries are numbered from 1 in the order their URLs appear, so the first stored
                // entry gets Index 1 and the next gets 2.
                var idx = 0;
                M3UEntry currentEntry = null;
                var lines = stream.ToEnumerable(Encoding.UTF8);
                List<M3UEntry> results = new List<M3UEntry>();
                foreach (var line in lines)
                {
                    if (line == null)
                        continue;

                    // An ExtInf line starts a new entry and replaces any pending one, so a header
                    // with no URL after it is dropped.
                    if (line.StartsWith(M3UConstants.ExtInf))
                    {
                        currentEntry = M3UEntry.FromExtInfLine(line);
                        continue;
                    }

                    var isStream = line.IsValidStreamUrl();

                    // The text after the Title marker goes to FromExtInfLine, which reads a title
                    // only after an unquoted comma.
                    if (line.StartsWith(M3UConstants.Title))
                    {
                        int startIndex = line.IndexOf(M3UConstants.Title);
                        string extInf = line.UnsafeSubstring(startIndex + M3UConstants.Title.Length).Trim();
                        currentEntry = M3UEntry.FromExtInfLine(extInf);
                        continue;
                    }

                    // URL lines before any header, and lines that are neither headers nor valid
                    // URLs, are skipped.
                    if (isStream && currentEntry != null)
                    {
                        currentEntry.Index = ++idx;
                        currentEntry.SetUrl(line);
                        results.Add(currentEntry);
                    }
                }

                return results;
            }, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null when the request fails, the body does not deserialize, or user_info is
        /// absent.
        /// </summary>
        public async Task<MagUserInfo> GetUserInfoAsync(string url, string userAgent, CancellationToken ct)
        {
            try
            {
                var entity = await GetPlayerApiAsync(url, userAgent, ct);
                if (entity?.user_info != null) return entity.user_info;
            }
            catch
            {
                // ignored
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private async Task<MagPlayerApi> GetPlayerApiAsync(string url, string userAgent, CancellationToken ct)
        {
            return await Task.Run(() =>
           {
               try
               {
                   using (var client = new HttpWebClient
                   {
                       UserAgent = userAgent
                   })
                   {
                       return client.GetString(url).Deserialize<MagPlayerApi>();
                   }
               }
               catch (Exception)
               {
               }

               return null;
           }, ct).ConfigureAwait(false);
        }
    }
}
