/*
 * Talks to a portal over HTTP and turns its JSON answers into playlist data for the player.
 * LoadPlaylistAsync must run first: it stores the portal address and credentials in instance
 * fields, may rewrite them from the address the server reports, and fetches the category lists.
 * The other loaders return empty or null data while no address is stored. Each loader picks a
 * RequestKind, RequestAsync turns it into a GET or POST, and FetchJsonAsync runs a JsonHttpFetcher
 * on the thread pool to download and deserialize the answer. Small per-call state classes carry
 * the target list and logo settings into the per-item callbacks that build M3UEntry items.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using libmpv.Extensions;
using libmpv.HttpWeb;
using libmpv.Json;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;

public sealed partial class XtreamPortalClient : PortalClientBase
{
	/// <summary>
	/// Created lazily by GetInstance, so all callers share the address, credentials, proxy and user
	/// agent stored below.
	/// </summary>
	private static PortalClientBase instance;

	/// <summary>
	/// Base address for every request. LoadPlaylistAsync sets it before the first fetch, so it
	/// stays set even when that fetch fails, and may later replace it with the server's reported
	/// address.
	/// </summary>
	private string portalUrl;

	/// <summary>
	/// Username and password go into every request and into stream addresses built by BuildUrl.
	/// LoadPlaylistAsync can overwrite both with the trimmed values the server reports.
	/// </summary>
	private string username;

	private string password;

	/// <summary>
	/// Proxy and user agent are read by JsonHttpFetcher on each request; userAgent stays null until
	/// SetUserAgent is called.
	/// </summary>
	private string httpProxy;

	private string userAgent;

	/// <summary>
	/// Creates the instance on the first call and returns the same one afterwards, typed as the
	/// base class.
	/// </summary>
	public static PortalClientBase GetInstance()
	{
		return instance ?? (instance = new XtreamPortalClient());
	}

	public string PortalUrl()
	{
		return portalUrl;
	}

	private void SetPortalUrl(string value)
	{
		portalUrl = value;
	}

	public string Username()
	{
		return username;
	}

	private void SetUsername(string value)
	{
		username = value;
	}

	public string Password()
	{
		return password;
	}

	private void SetPassword(string value)
	{
		password = value;
	}

	public string HttpProxy()
	{
		return httpProxy;
	}

	public void SetHttpProxy(string value)
	{
		httpProxy = value;
	}

	public string UserAgent()
	{
		return userAgent;
	}

	public void SetUserAgent(string value)
	{
		// A non-empty value has two decoded substrings each replaced by the same decoded string.
		// An empty value is swapped for a decoded default.
		userAgent = value.Any() ? value.Replace(StringDecoder.DecodeString(-1409452461), StringDecoder.DecodeString(-1409452454)).Replace(StringDecoder.DecodeString(-1409452478), StringDecoder.DecodeString(-1409452454)) : StringDecoder.DecodeString(-1409455227);
	}

	/// <summary>
	/// Stores url, username and password, asks for account data, and on success returns the three
	/// category lists plus a MagUserInfo copied from user_info. An empty url returns empty data at
	/// once, and so does any exception. A null answer from GetPlayerApiAsync leaves result null, so
	/// callers can get null back.
	/// </summary>
	public async Task<PlaylistData> LoadPlaylistAsync(string url, string path, string username, string password, CancellationToken token)
	{
		if (string.IsNullOrEmpty(url))
		{
			return new PlaylistData(null, null, null, null, null, PortalType.UserPass, null);
		}
		PlaylistData result = null;
		try
		{
			SetPortalUrl(url);
			SetUsername(username);
			SetPassword(password);
			XtreamPlayerApi playerApi = await GetPlayerApiAsync(token);
			if (playerApi != null)
			{
				MagUserInfo magUser = new MagUserInfo
				{
					status = playerApi.user_info.status,
					active_cons = playerApi.user_info.active_cons,
					max_connections = playerApi.user_info.max_connections,
					exp_date = playerApi.user_info.exp_date,
					username = playerApi.user_info.username,
					password = playerApi.user_info.password
				};
				if (playerApi.server_info.url.Any())
				{
					string scheme = url.Split(':')[0];
					SetPortalUrl(playerApi.server_info.port.Any() ? (scheme + StringDecoder.DecodeString(-1409455209) + playerApi.server_info.url + StringDecoder.DecodeString(-1409455203) + playerApi.server_info.port) : (scheme + StringDecoder.DecodeString(-1409455209) + playerApi.server_info.url));
					if (path.Any())
					{
						SetPortalUrl(PortalUrl() + path);
					}
					// Credentials switch to the server's trimmed values only in this branch, after
					// the address change, so later requests use the new address and credentials
					// together.
					SetUsername(playerApi.user_info.username.TrimFast());
					SetPassword(playerApi.user_info.password.TrimFast());
				}
				// These three requests run one after another against the possibly rewritten
				// address. An exception in any of them also discards the user info.
				List<XtreamCategory> categories = await GetCategoriesAsync(token);
				List<XtreamCategory> liveCategories = await GetLiveCategoriesAsync(token);
				List<XtreamCategory> vodCategories = await GetVodCategoriesAsync(token);
				result = new PlaylistData(null, categories, liveCategories, vodCategories, null, PortalType.UserPass, magUser);
			}
		}
		catch
		{
			result = new PlaylistData(null, null, null, null, null, PortalType.UserPass, null);
		}
		return result;
	}

	/// <summary>
	/// The page's live list loads through this, so its entries are tagged live; the film tab loads
	/// through LoadPlaylistByCategoryAsync below. An empty categoryId asks for every stream.
	/// </summary>
	public async Task<PlaylistData> LoadChannelPlaylistAsync(string categoryId, CancellationToken token)
	{
		ChannelListState state = new ChannelListState();
		// Without a stored portal address, returns data with null entries and makes no request.
		if (string.IsNullOrEmpty(PortalUrl()))
		{
			return new PlaylistData(null, null, null, null, null, PortalType.UserPass, null);
		}
		state.Entries = null;
		try
		{
			// A non-empty categoryId goes to RequestKind.VodStreamsByCategory; an empty one goes
			// to RequestKind.VodStreams.
			List<XtreamChannels> channels = categoryId.Any() ? (await GetVodStreamsByCategoryAsync(categoryId, token)) : (await GetVodStreamsAsync(token));
			// A null or empty answer leaves Entries null, so the returned PlaylistData carries no
			// list rather than an empty one.
			if (channels != null && channels.Count > 0)
			{
				state.LogoSize = belreren.MainWindow.ConfigMng.Instance.LogoSize;
				state.LogoVisibility = (belreren.MainWindow.ConfigMng.Instance.IsLogo ? Visibility.Visible : Visibility.Collapsed);
				state.Entries = new List<M3UEntry>(channels.Count);
				// Each channel becomes a Live-tagged entry through ChannelListState.AddChannel. An
				// exception after this point is swallowed and keeps whatever entries were already
				// added.
				channels.ForEachEnumerable(new Action<XtreamChannels, int>(state.AddChannel), 1, token);
			}
		}
		catch
		{
		}
		return new PlaylistData(null, state.Entries, null, null, null, PortalType.UserPass, null);
	}

	/// <summary>
	/// Follows the same flow as LoadChannelPlaylistAsync, but requests RequestKind.LiveStreams or
	/// LiveStreamsByCategory and tags entries Vod through VodListState.
	/// </summary>
	public async Task<PlaylistData> LoadPlaylistByCategoryAsync(string categoryId, CancellationToken token)
	{
		VodListState state = new VodListState();
		if (string.IsNullOrEmpty(PortalUrl()))
		{
			return new PlaylistData(null, null, null, null, null, PortalType.UserPass, null);
		}
		state.Entries = null;
		try
		{
			List<XtreamChannels> channels = categoryId.Any() ? (await GetLiveStreamsByCategoryAsync(categoryId, token)) : (await GetLiveStreamsAsync(token));
			if (channels != null && channels.Count > 0)
			{
				state.LogoSize = belreren.MainWindow.ConfigMng.Instance.LogoSize;
				state.LogoVisibility = (belreren.MainWindow.ConfigMng.Instance.IsLogo ? Visibility.Visible : Visibility.Collapsed);
				state.Entries = new List<M3UEntry>(channels.Count);
				channels.ForEachEnumerable(new Action<XtreamChannels, int>(state.AddChannel), 1, token);
			}
		}
		catch
		{
		}
		return new PlaylistData(null, state.Entries, null, null, null, PortalType.UserPass, null);
	}

	/// <summary>
	/// Type 1 lists the series in category id, and type 2 lists the episodes of series id. Any
	/// other type returns an empty, non-null list, while the loaders' failure paths return a null
	/// list.
	/// </summary>
	public async Task<PlaylistData> LoadPlaylistByTypeAsync(string id, int type, CancellationToken token)
	{
		switch (type)
		{
		case 1:
			return await LoadSeriesAsync(id, token);
		case 2:
			return await LoadSeriesInfoAsync(id, token);
		default:
			return new PlaylistData(null, new List<M3UEntry>(), null, null, null, PortalType.UserPass, null);
		}
	}

	public async Task<PlaylistData> LoadSeriesAsync(string categoryId, CancellationToken token)
	{
		SeriesBuildState state = new SeriesBuildState();
		// Unlike the stream loaders, an empty categoryId does not mean all series: it returns null
		// entries without a request.
		if (string.IsNullOrEmpty(PortalUrl()) || string.IsNullOrEmpty(categoryId))
		{
			return new PlaylistData(null, null, null, null, null, PortalType.UserPass, null);
		}
		state.Entries = null;
		try
		{
			List<XtreamSeries> series = await GetSeriesByCategoryAsync(categoryId, token);
			if (series != null && series.Count > 0)
			{
				// Index starts at 1 and AddSeries advances it, so three series get 1, 2 and 3.
				state.Index = 1;
				state.LogoSize = belreren.MainWindow.ConfigMng.Instance.LogoSize;
				state.LogoVisibility = (belreren.MainWindow.ConfigMng.Instance.IsLogo ? Visibility.Visible : Visibility.Collapsed);
				state.Entries = new List<M3UEntry>(series.Count);
				series.ForEachEnumerable(new Action<XtreamSeries>(state.AddSeries), token);
			}
		}
		catch
		{
		}
		return new PlaylistData(null, state.Entries, null, null, null, PortalType.UserPass, null);
	}

	public async Task<PlaylistData> LoadSeriesInfoAsync(string seriesId, CancellationToken token)
	{
		SeriesInfoState state = new SeriesInfoState();
		// The token is kept in the state so AddSeason can pass it to the per-episode loop.
		state.Token = token;
		if (string.IsNullOrEmpty(PortalUrl()) || string.IsNullOrEmpty(seriesId))
		{
			return new PlaylistData(null, null, null, null, null, PortalType.UserPass, null);
		}
		state.Entries = null;
		try
		{
			XtreamSeriesInfo seriesInfo = await GetSeriesInfoAsync(seriesId, state.Token);
			if (seriesInfo?.episodes != null && seriesInfo.episodes.Count > 0)
			{
				state.Index = 1;
				state.LogoSize = belreren.MainWindow.ConfigMng.Instance.LogoSize;
				state.LogoVisibility = (belreren.MainWindow.ConfigMng.Instance.IsLogo ? Visibility.Visible : Visibility.Collapsed);
				state.Entries = new List<M3UEntry>(seriesInfo.episodes.Count);
				// Seasons are walked in the dictionary's order and share one Index counter.
				// Seasons of 3 and 2 episodes therefore yield indices 1 to 5 in one flat list.
				seriesInfo.episodes.ForEachEnumerable(new Action<KeyValuePair<string, List<XtreamSeriesEpisode>>>(state.AddSeason), state.Token);
			}
		}
		catch
		{
		}
		return new PlaylistData(null, state.Entries, null, null, null, PortalType.UserPass, null);
	}

	/// <summary>
	/// Tries RequestKind.PlayerApi first and falls back to RequestKind.PanelApi only when that
	/// answer is null. Because fetch failures come back as default, a failed first request also
	/// triggers the fallback.
	/// </summary>
	public async Task<XtreamPlayerApi> GetPlayerApiAsync(CancellationToken token)
	{
		if (string.IsNullOrEmpty(PortalUrl()))
		{
			return null;
		}
		XtreamPlayerApi playerApi = await GetAccountInfoAsync(token);
		if (playerApi == null)
		{
			playerApi = await GetServerInfoAsync(token);
		}
		return playerApi;
	}

	/// <summary>
	/// Returns null without a request while no portal address is stored; otherwise asks
	/// RequestKind.ShortEpg for streamId.
	/// </summary>
	public async Task<XtreamEpgListings> GetEpgListingsAsync(string streamId, CancellationToken token)
	{
		if (string.IsNullOrEmpty(PortalUrl()))
		{
			return null;
		}
		return await GetShortEpgAsync(streamId, token);
	}

	/// <summary>
	/// Builds a playable address from an entry's parts, with the same decoded string joining each
	/// part. Returns an empty string while no portal address is stored.
	/// </summary>
	public string BuildUrl(string url, UrlTypeEnum urlType, string id, string extension)
	{
		if (string.IsNullOrEmpty(PortalUrl()))
		{
			return string.Empty;
		}
		// Vod without an extension is the only layout without id: portal, username, password, url.
		// Every other case is portal, id, username, password, url, plus a further decoded joiner
		// and the extension when one is given.
		if (urlType == UrlTypeEnum.Vod)
		{
			if (string.IsNullOrEmpty(extension))
			{
				return PortalUrl() + StringDecoder.DecodeString(-1409452454) + Username() + StringDecoder.DecodeString(-1409452454) + Password() + StringDecoder.DecodeString(-1409452454) + url;
			}
			return PortalUrl() + StringDecoder.DecodeString(-1409452454) + id + StringDecoder.DecodeString(-1409452454) + Username() + StringDecoder.DecodeString(-1409452454) + Password() + StringDecoder.DecodeString(-1409452454) + url + StringDecoder.DecodeString(-1409456132) + extension;
		}
		if (string.IsNullOrEmpty(extension))
		{
			return PortalUrl() + StringDecoder.DecodeString(-1409452454) + id + StringDecoder.DecodeString(-1409452454) + Username() + StringDecoder.DecodeString(-1409452454) + Password() + StringDecoder.DecodeString(-1409452454) + url;
		}
		return PortalUrl() + StringDecoder.DecodeString(-1409452454) + id + StringDecoder.DecodeString(-1409452454) + Username() + StringDecoder.DecodeString(-1409452454) + Password() + StringDecoder.DecodeString(-1409452454) + url + StringDecoder.DecodeString(-1409456132) + extension;
	}

	private async Task<XtreamPlayerApi> GetAccountInfoAsync(CancellationToken token)
	{
		return await RequestAsync<XtreamPlayerApi>(null, RequestKind.PlayerApi, token);
	}

	private async Task<XtreamPlayerApi> GetServerInfoAsync(CancellationToken token)
	{
		return await RequestAsync<XtreamPlayerApi>(null, RequestKind.PanelApi, token);
	}

	private async Task<XtreamPanel> GetPanelAsync(CancellationToken token)
	{
		return await RequestAsync<XtreamPanel>(null, RequestKind.PanelApi, token);
	}

	private async Task<List<XtreamCategory>> GetLiveCategoriesAsync(CancellationToken token)
	{
		return await RequestAsync<List<XtreamCategory>>(null, RequestKind.LiveCategories, token);
	}

	private async Task<List<XtreamChannels>> GetLiveStreamsAsync(CancellationToken token)
	{
		return await RequestAsync<List<XtreamChannels>>(null, RequestKind.LiveStreams, token);
	}

	private async Task<List<XtreamChannels>> GetLiveStreamsByCategoryAsync(string categoryId, CancellationToken token)
	{
		return await RequestAsync<List<XtreamChannels>>(categoryId, RequestKind.LiveStreamsByCategory, token);
	}

	private async Task<List<XtreamCategory>> GetVodCategoriesAsync(CancellationToken token)
	{
		return await RequestAsync<List<XtreamCategory>>(null, RequestKind.VodCategories, token);
	}

	private async Task<List<XtreamSeries>> GetSeriesAsync(CancellationToken token)
	{
		return await RequestAsync<List<XtreamSeries>>(null, RequestKind.Series, token);
	}

	private async Task<List<XtreamSeries>> GetSeriesByCategoryAsync(string categoryId, CancellationToken token)
	{
		return await RequestAsync<List<XtreamSeries>>(categoryId, RequestKind.SeriesByCategory, token);
	}

	private async Task<XtreamSeriesInfo> GetSeriesInfoAsync(string seriesId, CancellationToken token)
	{
		return await RequestAsync<XtreamSeriesInfo>(seriesId, RequestKind.SeriesInfo, token);
	}

	private async Task<List<XtreamChannels>> GetVodStreamsAsync(CancellationToken token)
	{
		return await RequestAsync<List<XtreamChannels>>(null, RequestKind.VodStreams, token);
	}

	private async Task<List<XtreamChannels>> GetVodStreamsByCategoryAsync(string categoryId, CancellationToken token)
	{
		return await RequestAsync<List<XtreamChannels>>(categoryId, RequestKind.VodStreamsByCategory, token);
	}

	private async Task<List<XtreamCategory>> GetCategoriesAsync(CancellationToken token)
	{
		return await RequestAsync<List<XtreamCategory>>(null, RequestKind.Categories, token);
	}

	private async Task<XtreamEpgListings> GetEpgAsync(CancellationToken token)
	{
		return await RequestAsync<XtreamEpgListings>(null, RequestKind.Epg, token);
	}

	private async Task<XtreamEpgListings> GetShortEpgAsync(string streamId, CancellationToken token)
	{
		return await RequestAsync<XtreamEpgListings>(streamId, RequestKind.ShortEpg, token);
	}

	private async Task<XtreamPlayerApi> GetPlayerApiByPortalAsync(CancellationToken token)
	{
		return await RequestAsync<XtreamPlayerApi>(null, RequestKind.Portal, token);
	}

	/// <summary>
	/// Turns a RequestKind into a request. PlayerApi, PanelApi and Portal send a GET with username
	/// and password inside the address. Every other kind POSTs the credentials string plus a
	/// decoded action part to apiUrl, and the by-category, SeriesInfo, Epg and ShortEpg kinds
	/// append cmd. A null cmd concatenates as an empty string.
	/// </summary>
	private async Task<T> RequestAsync<T>(string cmd, RequestKind kind, CancellationToken token)
	{
		// apiUrl and credentials are built for every kind, even when the chosen case does not use
		// them.
		string apiUrl = PortalUrl() + StringDecoder.DecodeString(-1409455751);
		string credentials = StringDecoder.DecodeString(-1409455726) + Username() + StringDecoder.DecodeString(-1409455798) + Password();
		switch (kind)
		{
		case RequestKind.PlayerApi:
			return await FetchJsonAsync<T>(PortalUrl() + StringDecoder.DecodeString(-1409455830) + Username() + StringDecoder.DecodeString(-1409455798) + Password(), null, token);
		case RequestKind.PanelApi:
			return await FetchJsonAsync<T>(PortalUrl() + StringDecoder.DecodeString(-1409455635) + Username() + StringDecoder.DecodeString(-1409455798) + Password(), null, token);
		case RequestKind.LiveStreams:
			return await FetchJsonAsync<T>(apiUrl, credentials + StringDecoder.DecodeString(-1409456083), token);
		case RequestKind.LiveStreamsByCategory:
			return await FetchJsonAsync<T>(apiUrl, credentials + StringDecoder.DecodeString(-1409456049) + cmd, token);
		case RequestKind.LiveCategories:
			return await FetchJsonAsync<T>(apiUrl, credentials + StringDecoder.DecodeString(-1409456114), token);
		case RequestKind.Series:
			return await FetchJsonAsync<T>(apiUrl, credentials + StringDecoder.DecodeString(-1409455944), token);
		case RequestKind.SeriesByCategory:
			return await FetchJsonAsync<T>(apiUrl, credentials + StringDecoder.DecodeString(-1409455913) + cmd, token);
		case RequestKind.VodCategories:
			return await FetchJsonAsync<T>(apiUrl, credentials + StringDecoder.DecodeString(-1409455980), token);
		case RequestKind.SeriesInfo:
			return await FetchJsonAsync<T>(apiUrl, credentials + StringDecoder.DecodeString(-1409455879) + cmd, token);
		case RequestKind.VodStreams:
			return await FetchJsonAsync<T>(apiUrl, credentials + StringDecoder.DecodeString(-1409455712), token);
		case RequestKind.VodStreamsByCategory:
			return await FetchJsonAsync<T>(apiUrl, credentials + StringDecoder.DecodeString(-1409455679) + cmd, token);
		case RequestKind.Categories:
			return await FetchJsonAsync<T>(apiUrl, credentials + StringDecoder.DecodeString(-1409455742), token);
		case RequestKind.Epg:
			return await FetchJsonAsync<T>(apiUrl, credentials + StringDecoder.DecodeString(-1409455319) + cmd, token);
		case RequestKind.ShortEpg:
			return await FetchJsonAsync<T>(apiUrl, credentials + StringDecoder.DecodeString(-1409455360) + cmd, token);
		case RequestKind.Portal:
			return await FetchJsonAsync<T>(PortalUrl() + StringDecoder.DecodeString(-1409455238) + Username() + StringDecoder.DecodeString(-1409455798) + Password(), null, token);
		// An unlisted kind returns default(T) without any request.
		default:
			return default(T);
		}
	}

	/// <summary>
	/// Task.Run honours the token only before the fetch starts; once running, the download is not
	/// cancelled. ConfigureAwait(false) lets the rest of this method resume on any thread.
	/// </summary>
	private async Task<T> FetchJsonAsync<T>(string url, string postString, CancellationToken token)
	{
		return await Task.Run(new Func<T>(new JsonHttpFetcher<T>
		{
			Url = url,
			Client = this,
			PostData = postString
		}.Fetch), token).ConfigureAwait(continueOnCapturedContext: false);
	}

	/// <summary>
	/// Selects the endpoint in RequestAsync; stored as a byte.
	/// </summary>
	private enum RequestKind : byte
	{
		PlayerApi = 0,
		PanelApi = 1,
		LiveStreams = 2,
		LiveStreamsByCategory = 3,
		LiveCategories = 4,
		Series = 5,
		SeriesByCategory = 6,
		VodCategories = 7,
		SeriesInfo = 8,
		VodStreams = 9,
		VodStreamsByCategory = 10,
		Categories = 11,
		Epg = 12,
		ShortEpg = 13,
		Portal = 14
	}

	private sealed partial class ChannelListState
	{
		/// <summary>
		/// The loader creates Entries, sized to the channel count, before any AddChannel call.
		/// AddChannel adds to it without a null check.
		/// </summary>
		public List<M3UEntry> Entries;

		public double LogoSize;

		public Visibility LogoVisibility;

		/// <summary>
		/// Called once per channel with the index supplied by ForEachEnumerable; every entry is
		/// tagged Live.
		/// </summary>
		internal void AddChannel(XtreamChannels channel, int index)
		{
			Entries.Add(NewStreamEntry(channel, index, LogoSize, LogoVisibility, UrlTypeEnum.Live));
		}
	}

	/// <summary>
	/// The stream id goes to Url, the stream type and file extension to StreamType and Id, so
	/// BuildUrl can put the address together from the entry.
	/// </summary>
	private static M3UEntry NewStreamEntry(XtreamChannels channel, int index, double logoSize, Visibility logoVisibility, UrlTypeEnum urlType)
	{
		return new M3UEntry
		{
			Index = index,
			Title = channel.name,
			Url = channel.stream_id.ToString(),
			LogoUrl = channel.stream_icon,
			LogoSize = logoSize,
			LogoVisible = logoVisibility,
			Id = channel.container_extension,
			StreamType = channel.stream_type,
			UrlType = urlType
		};
	}

	private sealed partial class VodListState
	{
		public List<M3UEntry> Entries;

		public double LogoSize;

		public Visibility LogoVisibility;

		/// <summary>
		/// Same as ChannelListState.AddChannel, but tags entries Vod, which changes the address
		/// layout BuildUrl picks.
		/// </summary>
		internal void AddChannel(XtreamChannels channel, int index)
		{
			Entries.Add(NewStreamEntry(channel, index, LogoSize, LogoVisibility, UrlTypeEnum.Vod));
		}
	}

	private sealed partial class SeriesBuildState
	{
		public List<M3UEntry> Entries;

		public int Index;

		public double LogoSize;

		public Visibility LogoVisibility;

		/// <summary>
		/// Series entries get no Url or logo address. series_id goes to Id, and Index is read and
		/// then increased.
		/// </summary>
		internal void AddSeries(XtreamSeries series)
		{
			Entries.Add(new M3UEntry
			{
				Index = Index++,
				Title = series.name,
				LogoSize = LogoSize,
				LogoVisible = LogoVisibility,
				Id = series.series_id.ToString(),
				UrlType = UrlTypeEnum.Series
			});
		}
	}

	private sealed partial class SeriesInfoState
	{
		public List<M3UEntry> Entries;

		public CancellationToken Token;

		public int Index;

		public double LogoSize;

		public Visibility LogoVisibility;

		/// <summary>
		/// Created on the first AddSeason call and reused for later seasons, so one delegate serves
		/// every season.
		/// </summary>
		public Action<XtreamSeriesEpisode> EpisodeAction;

		internal void AddSeason(KeyValuePair<string, List<XtreamSeriesEpisode>> season)
		{
			season.Value.ForEachEnumerable(EpisodeAction ?? (EpisodeAction = new Action<XtreamSeriesEpisode>(AddEpisode)), Token);
		}

		/// <summary>
		/// The episode id goes to Url and its file extension to Id, as for on-demand streams.
		/// </summary>
		internal void AddEpisode(XtreamSeriesEpisode episode)
		{
			// LogoUrl and Description are null when the episode has no info.
			Entries.Add(new M3UEntry
			{
				Index = Index++,
				Title = episode.title,
				Url = episode.id.ToString(),
				LogoUrl = episode.info?.movie_image,
				LogoSize = LogoSize,
				LogoVisible = LogoVisibility,
				Id = episode.container_extension,
				Description = episode.info?.plot,
				UrlType = UrlTypeEnum.Series
			});
		}
	}

	/// <summary>
	/// Holds one request's address, body and owning client so Fetch can run as a parameterless Func
	/// on the thread pool.
	/// </summary>
	private sealed class JsonHttpFetcher<T>
	{
		public string Url;

		public XtreamPortalClient Client;

		public string PostData;

		/// <summary>
		/// Swallows every failure and returns default(T), so a network error, a timeout, bad JSON
		/// and an empty body all look alike to callers; each load method turns that null into an
		/// empty or null list.
		/// </summary>
		internal T Fetch()
		{
			try
			{
				T result = default(T);
				// A malformed or relative Url throws here and ends up returning default(T).
				Uri uri = new Uri(Url);
				using (HttpWebClient httpWebClient = new HttpWebClient())
				{
					// Each request gets a new client with a 5000 timeout, the owner's current user
					// agent and proxy, and a Referer formatted from the target host and port.
					httpWebClient.Timeout = 5000;
					httpWebClient.UserAgent = Client.UserAgent();
					httpWebClient.Referer = string.Format(StringDecoder.DecodeString(-1409455824), uri.Host, uri.Port);
					httpWebClient.HttpProxy = Client.HttpProxy();
					// A non-empty PostData makes this a POST; null or empty makes it a GET.
					string text = ((!string.IsNullOrEmpty(PostData)) ? httpWebClient.PostString(Url, PostData) : httpWebClient.GetString(Url));
					// An empty body skips deserialization, so default(T) is returned.
					if (text.Any())
					{
						result = JsonSerializer.DeserializeObject<T>(text);
					}
				}
				return result;
			}
			catch
			{
			}
			return default(T);
		}
	}
}
