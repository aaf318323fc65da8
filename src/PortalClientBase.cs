/*
 * Contract for a playlist client that holds a portal URL, username, password, proxy and user
 * agent. It loads PlaylistData by credentials, by category, by type or series category, and
 * every load takes a CancellationToken. BuildUrl composes a URL from a UrlTypeEnum, a stream
 * id and an extension.
 */
using System.Threading;
using System.Threading.Tasks;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;

public interface PortalClientBase
{
	string PortalUrl();
	string Username();
	string Password();
	string HttpProxy();
	void SetHttpProxy(string value);
	string UserAgent();
	void SetUserAgent(string value);
	Task<PlaylistData> LoadPlaylistAsync(string url, string path, string username, string password, CancellationToken token);
	Task<PlaylistData> LoadChannelPlaylistAsync(string categoryId, CancellationToken token);
	Task<PlaylistData> LoadPlaylistByTypeAsync(string id, int type, CancellationToken token);
	Task<PlaylistData> LoadPlaylistByCategoryAsync(string categoryId, CancellationToken token);
	Task<PlaylistData> LoadSeriesAsync(string categoryId, CancellationToken token);
	Task<XtreamPlayerApi> GetPlayerApiAsync(CancellationToken token);
	Task<XtreamEpgListings> GetEpgListingsAsync(string streamId, CancellationToken token);
	string BuildUrl(string url, UrlTypeEnum urlType, string id, string extension);
}
