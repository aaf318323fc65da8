/*
 * Contract for loading lists of M3U entries from a file path, a stream, or a URL requested with a
 * given user agent, and for getting MagUserInfo from a URL. Every member is asynchronous and takes
 * a CancellationToken.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;

namespace belreren.M3U
{
    public interface IM3UFile
    {
        Task<List<M3UEntry>> LoadFromFileAsync(string file, CancellationToken ct);
        Task<List<M3UEntry>> LoadFromUrlAsync(string url, string userAgent, CancellationToken ct);
        Task<List<M3UEntry>> LoadFromStreamAsync(Stream stream, CancellationToken ct);
        Task<MagUserInfo> GetUserInfoAsync(string url, string userAgent, CancellationToken ct);
    }
}
