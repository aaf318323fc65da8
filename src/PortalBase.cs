/*
 * Contract for a portal service whose settings, from MAC address and token to user agent, proxy
 * and API base URL, are exposed as paired getter and Set methods rather than properties.
 * Besides a cancellable token refresh, it loads PlaylistData by URL, by page, or by depth, and
 * resolves a single PlayEntry.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;

public interface PortalBase
{
	string MacAddress();
	void SetMacAddress(string value);
	string Token();
	void SetToken(string value);
	string AccountLogin();
	void SetAccountLogin(string value);
	string ServerPath();
	void SetServerPath(string value);
	string DeviceSerial();
	void SetDeviceSerial(string value);
	string DeviceModel();
	void SetDeviceModel(string value);
	string RandomHash();
	void SetRandomHash(string value);
	string ClientSignature();
	void SetClientSignature(string value);
	string ServerRandom();
	void SetServerRandom(string value);
	string ClientId();
	void SetClientId(string value);
	string PortalEndpoint();
	void SetPortalEndpoint(string value);
	string Hash();
	void SetHash(string value);
	string BaseUrl();
	void SetBaseUrl(string value);
	string ServerUrl();
	void SetServerUrl(string value);
	string StbName();
	void SetStbName(string value);
	string ProxyUrl();
	void SetProxyUrl(string value);
	string ApiBaseUrl();
	void SetApiBaseUrl(string value);
	Task EnsureTokenAsync(CancellationToken token);
	Task<PlaylistData> LoadPlaylistAsync(string url, CancellationToken token);
	Task<PlayEntry> BuildPlayEntryAsync(UrlTypeEnum urlType, string cmd, string series, string channelId, CancellationToken cancellationToken);
	Task<PlaylistData> LoadVodPageAsync(string category, int page, CancellationToken token);
	Task<PlaylistData> LoadPlaylistPageAsync(string title, string movieId, string category, int depth, CancellationToken token);
	Task<PlaylistData> LoadGenrePlaylistAsync(string genre, CancellationToken token);
	Task<PlaylistData> LoadChannelPlaylistAsync(string url, CancellationToken token);
	Task<string> ResolvePortalUrlAsync(string link, CancellationToken token);
	Task<MagUserInfo> GetUserInfoAsync(string url, CancellationToken token);
	Task<List<MagEpgItem>> FetchEpgAsync(string channelId, CancellationToken token);
}
