/*
 * Contract for a portal service whose settings, from API key and tokens to region, language,
 * quality and timezone, are exposed as paired getter and Set methods rather than properties.
 * Besides a cancellable ping, it loads PlaylistData by URL, by page, or with a start, an end and
 * an hour count, and resolves a single PlayEntry.
 */
using System.Threading;
using System.Threading.Tasks;
using belreren.M3U;
using belreren.M3U.Models;

public interface PortalBase
{
	string ServiceName();
	void SetServiceName(string value);
	string ApiKey();
	void SetApiKey(string value);
	string BaseUrl();
	void SetBaseUrl(string value);
	string ClientId();
	void SetClientId(string value);
	string AccessToken();
	void SetAccessToken(string value);
	string RefreshToken();
	void SetRefreshToken(string value);
	string Username();
	void SetUsername(string value);
	string Password();
	void SetPassword(string value);
	string DeviceId();
	void SetDeviceId(string value);
	string Category();
	void SetCategory(string value);
	string Endpoint();
	void SetEndpoint(string value);
	string CacheFolder();
	void SetCacheFolder(string value);
	string LogFile();
	void SetLogFile(string value);
	string Region();
	void SetRegion(string value);
	string Language();
	void SetLanguage(string value);
	string PreferredQuality();
	void SetPreferredQuality(string value);
	string Timezone();
	void SetTimezone(string value);
	Task PingAsync(CancellationToken token);
	Task<PlaylistData> LoadPlaylistAsync(string url, CancellationToken token);
	/// <summary>
	/// The string token is a separate value from the cancellationToken that cancels the call.
	/// </summary>
	Task<PlayEntry> ResolvePlayEntryAsync(UrlTypeEnum urlType, string token, string itemId, string episodeId, CancellationToken cancellationToken);
	Task<PlaylistData> LoadPagedPlaylistAsync(string streamId, int limit, CancellationToken token);
	Task<PlaylistData> LoadPlaylistWithOptionsAsync(string url, string start, string end, int hours, CancellationToken token);
	Task<PlaylistData> LoadPlaylistFromUrlAsync(string url, CancellationToken token);
}
