/*
 * Contract for a playlist client that holds a username, password, server URL, MAC address and
 * token. It loads PlaylistData by credentials, by URL, in pages of a given limit, by server or by
 * MAC address, and every load takes a CancellationToken. BuildUrl composes a URL from a
 * UrlTypeEnum and credentials.
 */
using System.Threading;
using System.Threading.Tasks;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;

public interface PortalClientBase
{
	string GetUsername();
	string GetPassword();
	string GetServerUrl();
	string GetMacAddress();
	void SetUsername(string username);
	string GetToken();
	void SetPassword(string password);
	Task<PlaylistData> LoadPlaylistByCredentialsAsync(string baseUrl, string userName, string password, string macAddress, CancellationToken token);
	Task<PlaylistData> LoadPlaylistByUrlAsync(string url, CancellationToken token);
	Task<PlaylistData> LoadPlaylistPagedAsync(string url, int limit, CancellationToken token);
	Task<PlaylistData> LoadPlaylistByServerAsync(string serverUrl, CancellationToken token);
	Task<PlaylistData> LoadPlaylistByMacAsync(string macAddress, CancellationToken token);
	Task<XtreamPlayerApi> CreateXtreamApiAsync(CancellationToken token);
	string BuildUrl(string url, UrlTypeEnum urlType, string username, string password);
}
