/*
 * Connects to a set-top-box style portal over HTTP. It finds the portal's API endpoint from a user
 * link, gets a token, checks the account profile, and then loads live channels, genres, films,
 * series, seasons, episodes, EPG and playable stream links, returned as PlaylistData or PlayEntry
 * values. One shared instance holds all session state: MAC address, token, server random, hashes
 * and signatures, protocol mode, referer and server URL. The loaders require ServerUrl to be an
 * http link, and LoadPlaylistAsync sets ServerUrl from its url argument. Each public loader gets a
 * token when none is held and runs GetProfileStatusAsync before fetching. That check also settles
 * protocolMode, which picks the query shape every request builder uses. Every request goes through
 * FetchJsonAsync and FetchStringAsync, which run a blocking GET on the thread pool with the stored
 * agent, proxy, referer and bearer token. Most failures come back as null or empty results rather
 * than exceptions.
 */
using libmpv.Extensions;
using libmpv.HttpWeb;
using libmpv.Json;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using static belreren.MainWindow;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

/// <summary>
/// Portal API implementation
/// </summary>
public sealed partial class PortalClient : PortalBase
{
    /// <summary>
    /// Created on the first GetInstance call and then returned to every caller, so all session
    /// fields below are shared by everyone using the portal.
    /// </summary>
    private static PortalBase instance;

    /// <summary>
    /// Markers looked for in a user link. ResolvePortalUrlAsync switches on the index
    /// IndexOfAnyArray returns into this array, or -1 for none. Reordering the entries changes
    /// which URL templates and probe path a given link gets.
    /// </summary>
    private readonly string[] portalPaths = new string[]
    {
        StringDecoder.DecodeString(-1409459260),
        StringDecoder.DecodeString(-1409459203),
        StringDecoder.DecodeString(-1409459218),
        StringDecoder.DecodeString(-1409459692),
        StringDecoder.DecodeString(-1409459711),
        StringDecoder.DecodeString(-1409459699)
    };

    /// <summary>
    /// Device identity. It goes into Extended-mode queries and the profile query, and it is hashed
    /// into Hash and into the ClientSignature input.
    /// </summary>
    private string macAddress;

    /// <summary>
    /// Bearer token sent with every request by RunContext.Fetch. The loaders treat an empty value
    /// as "not logged in" and fetch a new one before their own requests.
    /// </summary>
    private string token;

    /// <summary>
    /// Starts from a built-in default. It is sent in Extended query prefixes and profile queries,
    /// and it is part of the signature input in FetchTokenAsync.
    /// </summary>
    private string accountLogin = StringDecoder.DecodeString(-1409459650);

    /// <summary>
    /// Kept in step with serverPathTail by the ServerPath setter: an accepted custom value sets
    /// both, and any other value resets both to their defaults.
    /// </summary>
    private string serverPath = StringDecoder.DecodeString(-1409459630);

    /// <summary>
    /// The part of serverPath after its first three characters. It builds the default ApiBaseUrl
    /// and the EscapeUrl fallback.
    /// </summary>
    private string serverPathTail = StringDecoder.DecodeString(-1409459619);

    /// <summary>
    /// Sent as a field of both the Extended and Standard profile queries.
    /// </summary>
    private string deviceSerial = StringDecoder.DecodeString(-1409459637);

    /// <summary>
    /// Sent in profile queries. It is also part of the signature input, so changing it changes
    /// ClientSignature on the next token fetch.
    /// </summary>
    private string deviceModel = StringDecoder.DecodeString(-1409459572);

    /// <summary>
    /// Starts at a default. FetchTokenAsync replaces it with a SHA-256 of ServerRandom only when
    /// the token response carries a random value; otherwise the previous value stays.
    /// </summary>
    private string randomHash = StringDecoder.DecodeString(-1409459809);

    /// <summary>
    /// Recomputed by FetchTokenAsync whenever a token response arrives. It is the only credential
    /// field the Basic-mode profile query carries.
    /// </summary>
    private string clientSignature = StringDecoder.DecodeString(-1409460191);

    /// <summary>
    /// The random value from the last token response. It is empty when the portal sent none, which
    /// also leaves RandomHash unchanged.
    /// </summary>
    private string serverRandom = string.Empty;

    /// <summary>
    /// Regenerated as a fresh 40-character random string at the start of every FetchTokenAsync
    /// call, then sent with the token and profile requests.
    /// </summary>
    private string clientId = string.Empty;

    /// <summary>
    /// Defaults to a built-in value. The setter falls back to it on empty input.
    /// </summary>
    private string portalEndpoint = StringDecoder.DecodeString(-1409459467);

    /// <summary>
    /// SHA-1 of the MAC address. It is recomputed in ResolvePortalUrlAsync before probing and again
    /// on every token fetch.
    /// </summary>
    private string hash = string.Empty;

    /// <summary>
    /// Used as the Referer header of every request. ResolvePortalUrlAsync overwrites it for each
    /// candidate endpoint it tries.
    /// </summary>
    private string baseUrl = string.Empty;

    /// <summary>
    /// Base URL that every API query string is appended to. The loaders refuse to run unless it is
    /// an http link.
    /// </summary>
    private string serverUrl = string.Empty;

    /// <summary>
    /// Proxy applied to each request. The setter stores whatever GetSafeProxy returns for the given
    /// value.
    /// </summary>
    private string proxyUrl;

    /// <summary>
    /// Host of the last link given to ResolvePortalUrlAsync. LoadPlaylistAsync clears it on a
    /// non-http url.
    /// </summary>
    private string portalHost = string.Empty;

    /// <summary>
    /// Picks the query shape for every request. Extended adds a prefix carrying login, MAC, server
    /// path and ApiBaseUrl. ResolvePortalUrlAsync resets it to Standard, probing can raise it to
    /// Extended, and each failed profile check drops it to Basic.
    /// </summary>
    private ProtocolMode protocolMode = ProtocolMode.Standard;

    /// <summary>
    /// Null until assigned. While null or empty, the getter builds a default from serverPathTail on
    /// each read.
    /// </summary>
    private string apiBaseUrl;

    /// <summary>
    /// Sent as the User-Agent of every request. The setter replaces two substrings and falls back
    /// to the default on empty input.
    /// </summary>
    private string stbName = StringDecoder.DecodeString(-1409459480);

    /// <summary>
    /// Applied to probe responses. Group 1 must hold the path fragment that ProbeEndpointAsync
    /// splices into the endpoint URL, and group 0 is also checked for a marker. The option is
    /// case-insensitive.
    /// </summary>
    private readonly Regex serverSignatureRegex = new Regex(
        StringDecoder.DecodeString(-1409458797),
        RegexOptions.IgnoreCase | RegexOptions.Compiled
    );

    /// <summary>
    /// Lazily creates the single instance on first use. Later calls return that same object, with
    /// all its session state.
    /// </summary>
    public static PortalBase GetInstance()
    {
        return instance ?? (instance = new PortalClient());
    }

    public string MacAddress
    {
        get
        {
            return this.macAddress;
        }
        set
        {
            // The setter trims the value; the getter returns it unchanged.
            this.macAddress = value.TrimFast();
        }
    }

    public string Token
    {
        get
        {
            return this.token;
        }
        set
        {
            this.token = value.TrimFast();
        }
    }

    public string AccountLogin
    {
        get
        {
            return this.accountLogin;
        }
        set
        {
            this.accountLogin = value.TrimFast();
        }
    }

    /// <summary>
    /// Accepts only values that start with a fixed prefix, compared case-insensitively. Anything
    /// else restores the defaults of both serverPath and serverPathTail.
    /// </summary>
    public string ServerPath
    {
        get
        {
            return this.serverPath;
        }
        set
        {
            string str = value.TrimFast();
            // For an accepted value, the tail is everything after its first three characters. For
            // example, a 9-character value yields a 6-character tail, which then shapes the
            // default ApiBaseUrl.
            if (str.Any() && str.StartsWithIgnoreCase(StringDecoder.DecodeString(-1409458737)))
            {
                this.serverPathTail = str.UnsafeSubstring(3);
                this.serverPath = str;
                return;
            }
            // Empty or non-matching input, after trimming, never gets stored. Both fields return
            // to their defaults together, so the pair stays consistent.
            this.serverPath = StringDecoder.DecodeString(-1409459630);
            this.serverPathTail = StringDecoder.DecodeString(-1409459619);
        }
    }

    public string DeviceSerial
    {
        get
        {
            return this.deviceSerial;
        }
        set
        {
            this.deviceSerial = value.TrimFast();
        }
    }

    public string DeviceModel
    {
        get
        {
            return this.deviceModel;
        }
        set
        {
            this.deviceModel = value.TrimFast();
        }
    }

    public string RandomHash
    {
        get
        {
            return this.randomHash;
        }
        set
        {
            this.randomHash = value;
        }
    }

    public string ClientSignature
    {
        get
        {
            return this.clientSignature;
        }
        set
        {
            this.clientSignature = value;
        }
    }

    public string ServerRandom
    {
        get
        {
            return this.serverRandom;
        }
        set
        {
            this.serverRandom = value;
        }
    }

    public string ClientId
    {
        get
        {
            return this.clientId;
        }
        set
        {
            this.clientId = value;
        }
    }

    public string PortalEndpoint
    {
        get
        {
            return this.portalEndpoint;
        }
        set
        {
            // A non-empty value has one substring replaced with another and is then trimmed. An
            // empty value restores the built-in default.
            this.portalEndpoint = (value.Any() ? value.Replace(StringDecoder.DecodeString(-1409452454), StringDecoder.DecodeString(-1409458699)).TrimFast() : StringDecoder.DecodeString(-1409459467));
        }
    }

    public string Hash
    {
        get
        {
            return this.hash;
        }
        set
        {
            this.hash = value;
        }
    }

    public string BaseUrl
    {
        get
        {
            return this.baseUrl;
        }
        set
        {
            this.baseUrl = value.TrimFast();
        }
    }

    public string ServerUrl
    {
        get
        {
            return this.serverUrl;
        }
        set
        {
            this.serverUrl = value.TrimFast();
        }
    }

    public string StbName
    {
        get
        {
            return this.stbName;
        }
        set
        {
            // Two different substrings are each replaced with the same string before trimming. An
            // empty value restores the default agent name.
            this.stbName = (value.Any() ? value.Replace(StringDecoder.DecodeString(-1409452461), StringDecoder.DecodeString(-1409452454)).Replace(StringDecoder.DecodeString(-1409452478), StringDecoder.DecodeString(-1409452454)).TrimFast() : StringDecoder.DecodeString(-1409459480));
        }
    }

    public string ProxyUrl
    {
        get
        {
            return this.proxyUrl;
        }
        set
        {
            // The stored value is exactly what GetSafeProxy returns, so reads may differ from what
            // was assigned.
            this.proxyUrl = value.GetSafeProxy();
        }
    }

    public string ApiBaseUrl
    {
        get
        {
            // The default is computed on every read, so it follows later ServerPath changes for as
            // long as no explicit value is stored.
            if (this.apiBaseUrl.IsNullOrEmpty())
            {
                return StringDecoder.DecodeString(-1409458717) + this.serverPathTail + StringDecoder.DecodeString(-1409459189);
            }
            return this.apiBaseUrl;
        }
        set
        {
            // An explicit value is trimmed and run through EscapeUrl. An empty value stores the
            // default computed now, so that snapshot no longer follows later ServerPath changes.
            this.apiBaseUrl = (!value.IsNullOrEmpty() ? this.EscapeUrl(value.TrimFast()) : (StringDecoder.DecodeString(-1409458717) + this.serverPathTail + StringDecoder.DecodeString(-1409459189)));
        }
    }

    // PortalBase exposes each property above as a getter and a Set method.
    string PortalBase.MacAddress() => this.MacAddress;
    void PortalBase.SetMacAddress(string value) => this.MacAddress = value;
    string PortalBase.Token() => this.Token;
    void PortalBase.SetToken(string value) => this.Token = value;
    string PortalBase.AccountLogin() => this.AccountLogin;
    void PortalBase.SetAccountLogin(string value) => this.AccountLogin = value;
    string PortalBase.ServerPath() => this.ServerPath;
    void PortalBase.SetServerPath(string value) => this.ServerPath = value;
    string PortalBase.DeviceSerial() => this.DeviceSerial;
    void PortalBase.SetDeviceSerial(string value) => this.DeviceSerial = value;
    string PortalBase.DeviceModel() => this.DeviceModel;
    void PortalBase.SetDeviceModel(string value) => this.DeviceModel = value;
    string PortalBase.RandomHash() => this.RandomHash;
    void PortalBase.SetRandomHash(string value) => this.RandomHash = value;
    string PortalBase.ClientSignature() => this.ClientSignature;
    void PortalBase.SetClientSignature(string value) => this.ClientSignature = value;
    string PortalBase.ServerRandom() => this.ServerRandom;
    void PortalBase.SetServerRandom(string value) => this.ServerRandom = value;
    string PortalBase.ClientId() => this.ClientId;
    void PortalBase.SetClientId(string value) => this.ClientId = value;
    string PortalBase.PortalEndpoint() => this.PortalEndpoint;
    void PortalBase.SetPortalEndpoint(string value) => this.PortalEndpoint = value;
    string PortalBase.Hash() => this.Hash;
    void PortalBase.SetHash(string value) => this.Hash = value;
    string PortalBase.BaseUrl() => this.BaseUrl;
    void PortalBase.SetBaseUrl(string value) => this.BaseUrl = value;
    string PortalBase.ServerUrl() => this.ServerUrl;
    void PortalBase.SetServerUrl(string value) => this.ServerUrl = value;
    string PortalBase.StbName() => this.StbName;
    void PortalBase.SetStbName(string value) => this.StbName = value;
    string PortalBase.ProxyUrl() => this.ProxyUrl;
    void PortalBase.SetProxyUrl(string value) => this.ProxyUrl = value;
    string PortalBase.ApiBaseUrl() => this.ApiBaseUrl;
    void PortalBase.SetApiBaseUrl(string value) => this.ApiBaseUrl = value;

    /// <summary>
    /// Returns the URL that API queries should target, or null for a non-http link. On the way it
    /// sets portalHost, Hash, BaseUrl and protocolMode. Known path markers pick one template and
    /// probe; unknown links try a fixed series of candidates. When probing yields nothing, a
    /// guessed URL is returned without confirmation.
    /// </summary>
    public async Task<string> ResolvePortalUrlAsync(string link, CancellationToken ct)
    {
        // Resets the mode first, so a previous portal's Extended or Basic mode cannot leak into
        // this resolution.
        this.protocolMode = ProtocolMode.Standard;
        if (!link.IsHttp())
        {
            return null;
        }
        Uri uri = new Uri(link);
        this.portalHost = uri.Host;
        // A link that already ends with the endpoint suffix is used as given, with no probing.
        // Only its longer suffix variant switches to Extended mode.
        if (link.EndsWith(StringDecoder.DecodeString(-1409454707)))
        {
            if (link.EndsWith(StringDecoder.DecodeString(-1409454662)))
            {
                this.protocolMode = ProtocolMode.Extended;
            }
            // The referer is built from the link's scheme, host and port through a format
            // template, even for links that need no probing.
            this.BaseUrl = string.Format(StringDecoder.DecodeString(-1409454680), uri.Scheme, uri.Host, uri.Port);
            return link + StringDecoder.DecodeString(-1409455477);
        }
        string portalUrl = null;
        // The result is -1 when the link contains none of the portalPaths markers. That sends
        // control to the candidate sequence below and to the default fallback.
        int pathIndex = link.IndexOfAnyArray(this.portalPaths);
        // Computed before any probe, so Hash is set even when every probe fails.
        this.Hash = HashHelper.Sha1Hex(this.MacAddress, 32, 'a', StringDecoder.DecodeString(-1409454653));
        // Any exception ends the method with portalUrl as it stood at that moment, which may be
        // null or a format-built candidate.
        try
        {
            // Default probe path. Case 1 keeps it, while the other cases set their own.
            string path = StringDecoder.DecodeString(-1409454620);
            if (pathIndex != -1)
            {
                // Each known marker fixes three things at once: the candidate base URL template,
                // the referer template, and the probe path.
                switch (pathIndex)
                {
                    case 0:
                        path = StringDecoder.DecodeString(-1409454620);
                        portalUrl = string.Format(StringDecoder.DecodeString(-1409454612), uri.Scheme, uri.Host, uri.Port);
                        this.BaseUrl = string.Format(StringDecoder.DecodeString(-1409455056), uri.Scheme, uri.Host, uri.Port);
                        break;
                    case 1:
                        portalUrl = string.Format(StringDecoder.DecodeString(-1409455014), uri.Scheme, uri.Host, uri.Port);
                        this.BaseUrl = string.Format(StringDecoder.DecodeString(-1409454979), uri.Scheme, uri.Host, uri.Port);
                        break;
                    case 2:
                        path = StringDecoder.DecodeString(-1409454620);
                        portalUrl = string.Format(StringDecoder.DecodeString(-1409454680), uri.Scheme, uri.Host, uri.Port);
                        this.BaseUrl = string.Format(StringDecoder.DecodeString(-1409454979), uri.Scheme, uri.Host, uri.Port);
                        break;
                    case 3:
                        path = StringDecoder.DecodeString(-1409454954);
                        portalUrl = string.Format(StringDecoder.DecodeString(-1409454680), uri.Scheme, uri.Host, uri.Port);
                        this.BaseUrl = string.Format(StringDecoder.DecodeString(-1409454947), uri.Scheme, uri.Host, uri.Port);
                        break;
                    case 4:
                        path = StringDecoder.DecodeString(-1409454923);
                        portalUrl = string.Format(StringDecoder.DecodeString(-1409454680), uri.Scheme, uri.Host, uri.Port);
                        this.BaseUrl = string.Format(StringDecoder.DecodeString(-1409454941), uri.Scheme, uri.Host, uri.Port);
                        break;
                    case 5:
                        path = StringDecoder.DecodeString(-1409455464);
                        portalUrl = string.Format(StringDecoder.DecodeString(-1409454680), uri.Scheme, uri.Host, uri.Port);
                        this.BaseUrl = string.Format(StringDecoder.DecodeString(-1409454886), uri.Scheme, uri.Host, uri.Port);
                        break;
                }
                // A null result here falls through to the guessed fallback at the next check,
                // keyed on the same pathIndex.
                portalUrl = await this.ProbeEndpointAsync(portalUrl, path + StringDecoder.DecodeString(-1409454858), ct);
            }
            else
            {
                // For an unrecognised link, candidates are tried in order until one probe returns
                // an endpoint. Each step overwrites BaseUrl before probing, so BaseUrl ends up
                // matching the successful candidate, or the last one tried.
                portalUrl = string.Format(StringDecoder.DecodeString(-1409454680), uri.Scheme, uri.Host, uri.Port);
                this.BaseUrl = string.Format(StringDecoder.DecodeString(-1409454979), uri.Scheme, uri.Host, uri.Port);
                portalUrl = await this.ProbeEndpointAsync(portalUrl, StringDecoder.DecodeString(-1409454865), ct);
                if (portalUrl.IsNullOrEmpty())
                {
                    portalUrl = string.Format(StringDecoder.DecodeString(-1409454680), uri.Scheme, uri.Host, uri.Port);
                    this.BaseUrl = string.Format(StringDecoder.DecodeString(-1409454886), uri.Scheme, uri.Host, uri.Port);
                    portalUrl = await this.ProbeEndpointAsync(portalUrl, StringDecoder.DecodeString(-1409454329), ct);
                }
                if (portalUrl.IsNullOrEmpty())
                {
                    portalUrl = string.Format(StringDecoder.DecodeString(-1409454680), uri.Scheme, uri.Host, uri.Port);
                    this.BaseUrl = string.Format(StringDecoder.DecodeString(-1409454941), uri.Scheme, uri.Host, uri.Port);
                    portalUrl = await this.ProbeEndpointAsync(portalUrl, StringDecoder.DecodeString(-1409454302), ct);
                }
                if (portalUrl.IsNullOrEmpty())
                {
                    portalUrl = string.Format(StringDecoder.DecodeString(-1409454680), uri.Scheme, uri.Host, uri.Port);
                    this.BaseUrl = string.Format(StringDecoder.DecodeString(-1409454947), uri.Scheme, uri.Host, uri.Port);
                    portalUrl = await this.ProbeEndpointAsync(portalUrl, StringDecoder.DecodeString(-1409454248), ct);
                }
                if (portalUrl.IsNullOrEmpty())
                {
                    portalUrl = string.Format(StringDecoder.DecodeString(-1409454612), uri.Scheme, uri.Host, uri.Port);
                    this.BaseUrl = string.Format(StringDecoder.DecodeString(-1409455056), uri.Scheme, uri.Host, uri.Port);
                    portalUrl = await this.ProbeEndpointAsync(portalUrl, StringDecoder.DecodeString(-1409454865), ct);
                }
                if (portalUrl.IsNullOrEmpty())
                {
                    portalUrl = string.Format(StringDecoder.DecodeString(-1409454612), uri.Scheme, uri.Host, uri.Port);
                    this.BaseUrl = string.Format(StringDecoder.DecodeString(-1409454217), uri.Scheme, uri.Host, uri.Port);
                    portalUrl = await this.ProbeEndpointAsync(portalUrl, StringDecoder.DecodeString(-1409454248), ct);
                }
                if (portalUrl.IsNullOrEmpty())
                {
                    portalUrl = string.Format(StringDecoder.DecodeString(-1409454612), uri.Scheme, uri.Host, uri.Port);
                    this.BaseUrl = string.Format(StringDecoder.DecodeString(-1409454184), uri.Scheme, uri.Host, uri.Port);
                    portalUrl = await this.ProbeEndpointAsync(portalUrl, StringDecoder.DecodeString(-1409454302), ct);
                }
            }
            // Nothing was confirmed, so a guessed URL is chosen by pathIndex. Indexes -1, 1, 2 and
            // 3 share the default branch, and only index 5 switches to Extended mode.
            if (portalUrl.IsNullOrEmpty())
            {
                switch (pathIndex)
                {
                    case 0:
                        portalUrl = string.Format(StringDecoder.DecodeString(-1409454176), uri.Scheme, uri.Host, uri.Port);
                        this.BaseUrl = string.Format(StringDecoder.DecodeString(-1409455056), uri.Scheme, uri.Host, uri.Port);
                        break;
                    case 4:
                        portalUrl = string.Format(StringDecoder.DecodeString(-1409454092), uri.Scheme, uri.Host, uri.Port);
                        this.BaseUrl = string.Format(StringDecoder.DecodeString(-1409454941), uri.Scheme, uri.Host, uri.Port);
                        break;
                    case 5:
                        this.protocolMode = ProtocolMode.Extended;
                        portalUrl = string.Format(StringDecoder.DecodeString(-1409454572), uri.Scheme, uri.Host, uri.Port);
                        this.BaseUrl = string.Format(StringDecoder.DecodeString(-1409454886), uri.Scheme, uri.Host, uri.Port);
                        break;
                    default:
                        portalUrl = string.Format(StringDecoder.DecodeString(-1409454092), uri.Scheme, uri.Host, uri.Port);
                        this.BaseUrl = string.Format(StringDecoder.DecodeString(-1409454979), uri.Scheme, uri.Host, uri.Port);
                        break;
                }
            }
        }
        catch
        {
        }
        return portalUrl;
    }

    /// <summary>
    /// Fetches url plus path with no query string and looks for the signature pattern in the body.
    /// It returns an endpoint built from the captured fragment, or null when the fetch fails, the
    /// body is empty, or nothing matches.
    /// </summary>
    private async Task<string> ProbeEndpointAsync(string url, string path, CancellationToken ct)
    {
        string endpointUrl = null;
        try
        {
            string content = await this.FetchStringAsync(url + path, null, ct);
            // Errors from the fetch are swallowed by the catch below, so a null return also covers
            // network failure.
            if (content.Any())
            {
                Match match = this.serverSignatureRegex.Match(content);
                if (match.Success && match.Groups[1].Success)
                {
                    // Only spaces are trimmed from the captured fragment; a fragment that is all
                    // spaces counts as no match.
                    string value = match.Groups[1].Value.TrimFast(' ');
                    if (value.Any())
                    {
                        // Probing with this path prefix means the portal uses the Extended query
                        // shape, so the mode is switched here as a side effect.
                        if (path.StartsWithQuick(StringDecoder.DecodeString(-1409455464)))
                        {
                            this.protocolMode = ProtocolMode.Extended;
                            endpointUrl = url + value + StringDecoder.DecodeString(-1409455477);
                        }
                        else if (url.FastIndexOfString(StringDecoder.DecodeString(-1409455437)) == -1 && match.Groups[0].Value.FastIndexOfString(StringDecoder.DecodeString(-1409455450)) != -1)
                        {
                            // When the candidate URL lacks one marker but the matched text
                            // contains another, an extra segment is inserted between the URL and
                            // the captured fragment.
                            endpointUrl = url + StringDecoder.DecodeString(-1409455404) + value + StringDecoder.DecodeString(-1409455477);
                        }
                        else
                        {
                            // In the default case the endpoint is the candidate URL, then the
                            // captured fragment, then the same suffix used for ready-made links.
                            endpointUrl = url + value + StringDecoder.DecodeString(-1409455477);
                        }
                    }
                }
            }
        }
        catch
        {
        }
        return endpointUrl;
    }

    /// <summary>
    /// Logs in to the portal at url and sets ServerUrl to it. It returns a message plus genres, VOD
    /// and series categories, and user info. A non-null message means the login or profile check
    /// failed and no lists were loaded.
    /// </summary>
    public async Task<PlaylistData> LoadPlaylistAsync(string url, CancellationToken ct)
    {
        if (!url.IsHttp())
        {
            // A non-http url clears the session's server and host and returns data that is empty
            // apart from the portal type.
            this.ServerUrl = StringExtensions.Empty;
            this.portalHost = StringExtensions.Empty;
            return new PlaylistData(null, null, null, null, null, PortalType.Mac, null);
        }
        this.ServerUrl = url;
        MagUserInfo magUserInfo = null;
        List<MagGenre> genres = new List<MagGenre>();
        List<MagCategory> vodCategories = new List<MagCategory>();
        List<MagCategory> seriesCategories = new List<MagCategory>();
        // Retries once, and only when the first attempt returned no token object at all. A
        // response with an empty token is not retried.
        MagToken magToken = await this.FetchTokenAsync(ct);
        if (magToken == null)
        {
            magToken = await this.FetchTokenAsync(ct);
        }
        // Cleared so Token ends up either as the response's token or empty. It is never left
        // holding whatever FetchTokenAsync stored.
        this.Token = StringExtensions.Empty;
        string message = null;
        if (magToken != null)
        {
            this.Token = magToken.token;
            if (this.Token.Any())
            {
                // A null result means the profile check passed. Only then are expiry, genres and
                // categories fetched, in that order, each with its own request.
                message = await this.GetProfileStatusAsync(ct);
                if (message == null)
                {
                    magUserInfo = new MagUserInfo();
                    magUserInfo.exp_date = await this.FetchAccountExpiryAsync(ct);
                    genres = await this.FetchGenresAsync(ct);
                    vodCategories = await this.FetchVodCategoriesAsync(ct);
                    seriesCategories = await this.FetchSeriesCategoriesAsync(ct);
                }
                else if (message == StringDecoder.DecodeString(-1409462168))
                {
                    message = null;
                }
            }
            else if (magToken.cut_off_msg.Any())
            {
                // The portal refused a token but explained why, so that explanation becomes the
                // message shown to the caller.
                message = magToken.cut_off_msg;
            }
        }
        // On failure the list fields are the empty lists created above. On success they can be
        // null, because each fetcher returns null on error or an empty payload.
        return new PlaylistData(message, genres, vodCategories, seriesCategories, null, PortalType.Mac, magUserInfo);
    }

    /// <summary>
    /// Always requests a new token, even when one is held. The token is kept only when the profile
    /// check then passes; otherwise Token is left empty.
    /// </summary>
    public async Task EnsureTokenAsync(CancellationToken ct)
    {
        if (!this.ServerUrl.IsHttp())
        {
            this.Token = StringExtensions.Empty;
            return;
        }
        MagToken magToken = await this.FetchTokenAsync(ct);
        if (magToken != null && magToken.token.Any())
        {
            this.Token = magToken.token;
            // A failed check clears the token, so the next loader fetches a new one instead of
            // reusing a rejected one.
            if (await this.GetProfileStatusAsync(ct) != null)
            {
                this.Token = StringExtensions.Empty;
            }
        }
    }

    public async Task<PlaylistData> LoadChannelPlaylistAsync(string url, CancellationToken ct)
    {
        ChannelListState state = new ChannelListState();
        // url only has to be non-empty. The channel request itself goes to ServerUrl with a fixed
        // query.
        if (!this.ServerUrl.IsHttp() || url.IsNullOrEmpty())
        {
            return new PlaylistData(null, null, null, null, null, PortalType.Mac, null);
        }
        state.Entries = null;
        // An existing token is reused as is. A new one is fetched only when none is held.
        if (this.Token.IsNullOrEmpty())
        {
            MagToken magToken = await this.FetchTokenAsync(ct);
            if (magToken != null)
            {
                this.Token = magToken.token;
            }
        }
        // Short-circuit evaluation means the profile check runs only when a token is present. It
        // may also change protocolMode before the channel query is built.
        if (this.Token.Any() && await this.GetProfileStatusAsync(ct) == null)
        {
            List<MagChannel> channels = await this.FetchAllChannelsAsync(ct);
            if (channels != null && channels.Count > 0)
            {
                // Logo settings are read once and copied into each entry, so changing the
                // configuration later does not affect this list.
                state.LogoSize = ConfigMng.Instance.LogoSize;
                state.LogoVisibility = (ConfigMng.Instance.IsLogo ? Visibility.Visible : Visibility.Collapsed);
                state.Entries = new List<M3UEntry>(channels.Count);
                // Entries is pre-sized to the channel count. AddChannel uses the index
                // ForEachEnumerable supplies rather than a counter of its own.
                channels.ForEachEnumerable(new Action<MagChannel, int>(state.AddChannel), 1, ct);
            }
        }
        return new PlaylistData(null, state.Entries, null, null, null, PortalType.Mac, null);
    }

    /// <summary>
    /// Turns a stored command into a playable link, plus EPG for channels. It returns null when
    /// there is no MAC address, the command is empty, no token is held, or the portal returns no
    /// link.
    /// </summary>
    public async Task<PlayEntry> BuildPlayEntryAsync(UrlTypeEnum type, string cmd, string series, string channelId, CancellationToken ct)
    {
        if (this.MacAddress.IsNullOrEmpty() || cmd.IsNullOrEmpty())
        {
            return null;
        }
        string link = null;
        List<MagEpgItem> epg = null;
        try
        {
            // Unlike the loaders, this path runs the profile check even when the token fetch
            // returned nothing, and a failed check sets Token to null rather than empty.
            if (this.Token.IsNullOrEmpty())
            {
                MagToken magToken = await this.FetchTokenAsync(ct);
                if (magToken != null)
                {
                    this.Token = magToken.token;
                }
                if (await this.GetProfileStatusAsync(ct) != null)
                {
                    this.Token = null;
                }
            }
            if (this.Token.Any())
            {
                // Non-VOD commands go through EscapeCommand over their full length. VOD commands
                // only have one substring replaced.
                bool notVod = type != UrlTypeEnum.Vod;
                string command = notVod ? this.EscapeCommand(cmd, cmd.Length) : cmd.Replace(StringDecoder.DecodeString(-1409456140), StringDecoder.DecodeString(-1409455470));
                link = await this.CreateStreamLinkAsync(type, command, series, ct);
                if (notVod)
                {
                    // EPG is requested for every type other than Vod, Series included, using the
                    // given channelId.
                    epg = await this.FetchEpgAsync(channelId, ct);
                }
            }
        }
        catch
        {
        }
        // A missing link discards any EPG that was fetched, since the whole result is then null.
        return (!link.IsNullOrEmpty()) ? new PlayEntry(link, epg) : null;
    }

    /// <summary>
    /// Loads the films of one category after making sure a token exists and the profile check
    /// passes. Any exception leaves the result as the empty list created first.
    /// </summary>
    public async Task<PlaylistData> LoadVodPageAsync(string category, int page, CancellationToken ct)
    {
        if (!this.ServerUrl.IsHttp() || category.IsNullOrEmpty())
        {
            return new PlaylistData(null, null, null, null, null, PortalType.Mac, null);
        }
        List<M3UEntry> items = new List<M3UEntry>();
        try
        {
            if (this.Token.IsNullOrEmpty())
            {
                MagToken magToken = await this.FetchTokenAsync(ct);
                if (magToken != null)
                {
                    this.Token = magToken.token;
                }
            }
            if (this.Token.Any() && await this.GetProfileStatusAsync(ct) == null)
            {
                // FetchVodListAsync requests every page itself, starting from page 1.
                items = await this.FetchVodListAsync(category, ct);
            }
        }
        catch
        {
        }
        return new PlaylistData(null, items, null, null, null, PortalType.Mac, null);
    }

    /// <summary>
    /// depth picks the browsing level. Depth 1 lists a category's series using a fixed id, depth 2
    /// lists the seasons of movieId, and depth 3 lists the episodes. Any other depth returns an
    /// empty list.
    /// </summary>
    public async Task<PlaylistData> LoadPlaylistPageAsync(string title, string movieId, string category, int depth, CancellationToken ct)
    {
        if (!this.ServerUrl.IsHttp() || category.IsNullOrEmpty())
        {
            return new PlaylistData(null, null, null, null, null, PortalType.Mac, null);
        }
        List<M3UEntry> items = new List<M3UEntry>();
        if (this.Token.IsNullOrEmpty())
        {
            MagToken magToken = await this.FetchTokenAsync(ct);
            if (magToken != null)
            {
                this.Token = magToken.token;
            }
        }
        if (this.Token.Any() && await this.GetProfileStatusAsync(ct) == null)
        {
            switch (depth)
            {
                case 3:
                    // The season id is movieId with the same substring replacement that
                    // GetProfileStatusAsync applies to the MAC address, while the unchanged
                    // movieId is passed as well.
                    items = await this.FetchSeriesPageAsync(title, movieId.Replace(StringDecoder.DecodeString(-1409455203), StringDecoder.DecodeString(-1409455534)), movieId, ct);
                    break;
                case 2:
                    items = await this.FetchSeriesListAsync(movieId, category, ct);
                    break;
                case 1:
                    items = await this.FetchSeriesListAsync(StringDecoder.DecodeString(-1409461036), category, ct);
                    break;
            }
        }
        return new PlaylistData(null, items, null, null, null, PortalType.Mac, null);
    }

    /// <summary>
    /// Loads the live channels of one genre through the paged FetchLiveChannelsAsync, after the
    /// usual token and profile checks.
    /// </summary>
    public async Task<PlaylistData> LoadGenrePlaylistAsync(string genre, CancellationToken ct)
    {
        if (!this.ServerUrl.IsHttp() || genre.IsNullOrEmpty())
        {
            return new PlaylistData(null, null, null, null, null, PortalType.Mac, null);
        }
        List<M3UEntry> items = new List<M3UEntry>();
        if (this.Token.IsNullOrEmpty())
        {
            MagToken magToken = await this.FetchTokenAsync(ct);
            if (magToken != null)
            {
                this.Token = magToken.token;
            }
        }
        if (this.Token.Any() && await this.GetProfileStatusAsync(ct) == null)
        {
            items = await this.FetchLiveChannelsAsync(genre, ct);
        }
        return new PlaylistData(null, items, null, null, null, PortalType.Mac, null);
    }

    /// <summary>
    /// Reads user and password from a stream URL's path and asks the same host for account info. It
    /// tries two query shapes and returns null if both fail or any step throws.
    /// </summary>
    public async Task<MagUserInfo> GetUserInfoAsync(string url, CancellationToken ct)
    {
        MagUserInfo userInfo = null;
        try
        {
            if (url.IsHttp())
            {
                string[] segments = url.Split('/');
                if (segments.Length > 2)
                {
                    string user = segments[segments.Length - 3];
                    string password = segments[segments.Length - 2];
                    Uri uri = new Uri(url);
                    string queryString = StringDecoder.DecodeString(-1409460110) + user + StringDecoder.DecodeString(-1409455798) + password;
                    string address = string.Format(StringDecoder.DecodeString(-1409454680), uri.Scheme, uri.Host, uri.Port);
                    // The first shape is accepted only when the returned user info has a non-empty
                    // status.
                    MagPlayerApi magPlayerApi = await this.FetchJsonAsync<MagPlayerApi>(address + queryString, null, ct);
                    if (magPlayerApi?.user_info != null && magPlayerApi.user_info.status.Any())
                    {
                        userInfo = magPlayerApi.user_info;
                    }
                    if (userInfo == null)
                    {
                        queryString = StringDecoder.DecodeString(-1409460077) + user + StringDecoder.DecodeString(-1409455798) + password;
                        // The fallback uses another query prefix and accepts any user info, even
                        // without a status.
                        magPlayerApi = await this.FetchJsonAsync<MagPlayerApi>(address, queryString, ct);
                        if (magPlayerApi?.user_info != null)
                        {
                            userInfo = magPlayerApi.user_info;
                        }
                    }
                }
            }
        }
        catch
        {
        }
        return userInfo;
    }

    /// <summary>
    /// Fetches the programme guide of one channel. It returns null when the request fails or the
    /// list is empty, never an empty list.
    /// </summary>
    public async Task<List<MagEpgItem>> FetchEpgAsync(string channelId, CancellationToken ct)
    {
        List<MagEpgItem> result = null;
        try
        {
            string queryString = (this.protocolMode == ProtocolMode.Extended) ? (StringDecoder.DecodeString(-1409454846) + this.AccountLogin + StringDecoder.DecodeString(-1409454798) + this.MacAddress + StringDecoder.DecodeString(-1409454816) + this.ServerPath + StringDecoder.DecodeString(-1409454763) + this.ApiBaseUrl + StringDecoder.DecodeString(-1409460615) + channelId + StringDecoder.DecodeString(-1409460652)) : (StringDecoder.DecodeString(-1409460721) + channelId + StringDecoder.DecodeString(-1409460652));
            MagResponse<List<MagEpgItem>> magResponse = await this.FetchJsonAsync<MagResponse<List<MagEpgItem>>>(this.ServerUrl, queryString, ct);
            if (magResponse?.Payload != null && magResponse.Payload.Count > 0)
            {
                result = magResponse.Payload;
            }
        }
        catch
        {
        }
        return result;
    }

    /// <summary>
    /// Checks the account profile and returns null when the portal accepts it, or a message when it
    /// does not. It also settles protocolMode: Extended is tried alone, Standard falls back to
    /// Basic, and any failure leaves Basic set.
    /// </summary>
    private async Task<string> GetProfileStatusAsync(CancellationToken ct)
    {
        // The MAC address with one substring replaced, used as an extra field of the profile
        // queries.
        string mac = this.MacAddress.Replace(StringDecoder.DecodeString(-1409455203), StringDecoder.DecodeString(-1409455534));
        long seconds = StringExtensions.CurrentUnixTimestamp();
        // Sentinel default. LoadPlaylistAsync compares the result against this exact string to
        // tell that the check failed with no reason from the portal.
        string message = StringDecoder.DecodeString(-1409462168);
        MagResponse<MagProfile> magResponse = null;
        string queryString;
        if (this.protocolMode == ProtocolMode.Extended)
        {
            // The template takes 17 arguments, repeating login, server path and ApiBaseUrl. The
            // argument order must match the template's placeholders exactly.
            queryString = string.Format(StringDecoder.DecodeString(-1409462122), new object[]
            {
                this.AccountLogin,
                this.MacAddress,
                this.ServerPath,
                this.ApiBaseUrl,
                this.ApiBaseUrl,
                this.AccountLogin,
                this.ServerPath,
                this.DeviceSerial,
                this.DeviceModel,
                this.RandomHash,
                mac,
                this.AccountLogin,
                this.ServerPath,
                this.ServerRandom,
                this.ClientSignature,
                seconds,
                this.ClientId
            });
            try
            {
                magResponse = await this.FetchJsonAsync<MagResponse<MagProfile>>(this.ServerUrl, queryString, ct);
                // Success means the payload has an id, or has status 0 with no block message.
                if (magResponse?.Payload != null && (magResponse.Payload.id.HasValue || (magResponse.Payload.status.HasValue && magResponse.Payload.status.Value == 0 && magResponse.Payload.block_msg.IsNullOrEmpty())))
                {
                    this.protocolMode = ProtocolMode.Extended;
                    return null;
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
        }
        else
        {
            // Skipped when the mode is already Basic, for example after an earlier failed check.
            // In that case only the Basic query is tried.
            if (this.protocolMode == ProtocolMode.Standard)
            {
                queryString = string.Format(StringDecoder.DecodeString(-1409461679), new object[]
                {
                    this.ApiBaseUrl,
                    this.AccountLogin,
                    this.DeviceSerial,
                    this.DeviceModel,
                    this.RandomHash,
                    mac,
                    this.AccountLogin,
                    this.ServerPath,
                    this.DeviceModel,
                    this.ServerRandom,
                    this.ClientSignature,
                    seconds,
                    this.ClientId
                });
                try
                {
                    magResponse = await this.FetchJsonAsync<MagResponse<MagProfile>>(this.ServerUrl, queryString, ct);
                    // Stricter than the other shapes: an id alone is not enough, and status must
                    // be 0 with no block message.
                    if (magResponse?.Payload != null && magResponse.Payload.status.HasValue && magResponse.Payload.status.Value == 0 && magResponse.Payload.block_msg.IsNullOrEmpty())
                    {
                        this.protocolMode = ProtocolMode.Standard;
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                }
            }
            // Set before the request, so the Basic query is always tried after a failed or skipped
            // Standard attempt.
            this.protocolMode = ProtocolMode.Basic;
            // The Basic query carries only ClientSignature, so it depends on the last
            // FetchTokenAsync having computed one.
            queryString = StringDecoder.DecodeString(-1409460797) + this.ClientSignature + StringDecoder.DecodeString(-1409461248);
            try
            {
                magResponse = await this.FetchJsonAsync<MagResponse<MagProfile>>(this.ServerUrl, queryString, ct);
                if (magResponse?.Payload != null && (magResponse.Payload.id.HasValue || (magResponse.Payload.status.HasValue && magResponse.Payload.status.Value == 0 && magResponse.Payload.block_msg.IsNullOrEmpty())))
                {
                    this.protocolMode = ProtocolMode.Basic;
                    return null;
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
        }
        // Builds the failure message from the last response's payload. An exception message from a
        // failed request may already be in message and gets combined below.
        try
        {
            if (magResponse?.Payload != null)
            {
                if (magResponse.Payload.block_msg.Any())
                {
                    // A block message is followed by a fixed suffix so that a later msg can be
                    // appended to it.
                    message = magResponse.Payload.block_msg + StringDecoder.DecodeString(-1409461187);
                }
                if (magResponse.Payload.msg.Any())
                {
                    // msg is appended to an earlier real message, but replaces the sentinel or an
                    // empty message.
                    message = ((!message.IsNullOrEmpty() && message != StringDecoder.DecodeString(-1409462168)) ? (message + magResponse.Payload.msg) : magResponse.Payload.msg);
                }
                if (message.Any())
                {
                    // Two substrings are rewritten to the same suffix used after block messages.
                    message = message.Replace(StringDecoder.DecodeString(-1409461212), StringDecoder.DecodeString(-1409461187)).Replace(StringDecoder.DecodeString(-1409461167), StringDecoder.DecodeString(-1409461187));
                }
            }
        }
        catch (Exception ex)
        {
            message = ex.Message;
        }
        // Reached only on failure. This includes a failed Extended attempt, after which the next
        // check goes straight to the Basic query.
        this.protocolMode = ProtocolMode.Basic;
        return message;
    }

    /// <summary>
    /// Fetches the full channel list in one request. It returns the payload's data list, which may
    /// itself be null, or null on failure.
    /// </summary>
    private async Task<List<MagChannel>> FetchAllChannelsAsync(CancellationToken ct)
    {
        List<MagChannel> result = null;
        try
        {
            string queryString = (this.protocolMode == ProtocolMode.Extended) ? (StringDecoder.DecodeString(-1409454846) + this.AccountLogin + StringDecoder.DecodeString(-1409454798) + this.MacAddress + StringDecoder.DecodeString(-1409454816) + this.ServerPath + StringDecoder.DecodeString(-1409454763) + this.ApiBaseUrl + StringDecoder.DecodeString(-1409454485)) : StringDecoder.DecodeString(-1409454533);
            MagResponse<MagChannels> magResponse = await this.FetchJsonAsync<MagResponse<MagChannels>>(this.ServerUrl, queryString, ct);
            if (magResponse?.Payload != null)
            {
                result = magResponse.Payload.data;
            }
        }
        catch
        {
        }
        return result;
    }

    /// <summary>
    /// Fetches the genre list. It returns null when the request fails or the portal sends no
    /// genres.
    /// </summary>
    private async Task<List<MagGenre>> FetchGenresAsync(CancellationToken ct)
    {
        List<MagGenre> result = null;
        try
        {
            string queryString = (this.protocolMode == ProtocolMode.Extended) ? (StringDecoder.DecodeString(-1409454846) + this.AccountLogin + StringDecoder.DecodeString(-1409454798) + this.MacAddress + StringDecoder.DecodeString(-1409454816) + this.ServerPath + StringDecoder.DecodeString(-1409454763) + this.ApiBaseUrl + StringDecoder.DecodeString(-1409461856)) : StringDecoder.DecodeString(-1409461907);
            MagResponse<List<MagGenre>> magResponse = await this.FetchJsonAsync<MagResponse<List<MagGenre>>>(this.ServerUrl, queryString, ct);
            if (magResponse?.Payload != null && magResponse.Payload.Count > 0)
            {
                result = magResponse.Payload;
            }
        }
        catch
        {
        }
        return result;
    }

    /// <summary>
    /// Asks the portal for a token and, on any payload, updates ServerRandom, RandomHash and
    /// ClientSignature. It returns the payload even when its token is empty, so callers can read a
    /// cut-off message.
    /// </summary>
    private async Task<MagToken> FetchTokenAsync(CancellationToken ct)
    {
        MagToken result = null;
        try
        {
            // A new client id is made for every attempt, and the same value is sent in the later
            // profile query.
            this.ClientId = HashHelper.GenerateRandomString(40, StringDecoder.DecodeString(-1409460603));
            this.Hash = HashHelper.Sha1Hex(this.MacAddress, 32, 'a', StringDecoder.DecodeString(-1409454653));
            // Random request id that goes only into this token query.
            string requestId = HashHelper.GenerateRandomString(32, StringDecoder.DecodeString(-1409460546));
            string tokenQuery = (this.protocolMode == ProtocolMode.Extended) ? (StringDecoder.DecodeString(-1409454846) + this.AccountLogin + StringDecoder.DecodeString(-1409454798) + this.MacAddress + StringDecoder.DecodeString(-1409454816) + this.ServerPath + StringDecoder.DecodeString(-1409454763) + this.ApiBaseUrl + StringDecoder.DecodeString(-1409460504) + requestId + StringDecoder.DecodeString(-1409460488) + this.ClientId + StringDecoder.DecodeString(-1409461248)) : (StringDecoder.DecodeString(-1409460521) + requestId + StringDecoder.DecodeString(-1409460488) + this.ClientId + StringDecoder.DecodeString(-1409461248));
            // Cleared before the request, so the token request carries no stale bearer token,
            // since RunContext reads Token at send time.
            this.Token = StringExtensions.Empty;
            MagResponse<MagToken> magResponse = await this.FetchJsonAsync<MagResponse<MagToken>>(this.ServerUrl, tokenQuery, ct);
            // No payload or no token triggers one second request with a different query shape.
            if (magResponse?.Payload == null || magResponse.Payload.token.IsNullOrEmpty())
            {
                string queryString = (this.protocolMode == ProtocolMode.Extended) ? (StringDecoder.DecodeString(-1409454846) + this.AccountLogin + StringDecoder.DecodeString(-1409454798) + this.MacAddress + StringDecoder.DecodeString(-1409454816) + this.ServerPath + StringDecoder.DecodeString(-1409454763) + this.ApiBaseUrl + StringDecoder.DecodeString(-1409459900)) : StringDecoder.DecodeString(-1409459920);
                magResponse = await this.FetchJsonAsync<MagResponse<MagToken>>(this.ServerUrl, queryString, ct);
            }
            if (magResponse?.Payload != null)
            {
                // An empty random value is stored as empty, which keeps the previous RandomHash
                // because of the check below.
                this.ServerRandom = (magResponse.Payload.random.Any() ? magResponse.Payload.random : StringExtensions.Empty);
                result = magResponse.Payload;
                this.Token = magResponse.Payload.token;
                if (!this.ServerRandom.IsNullOrEmpty())
                {
                    this.RandomHash = HashHelper.Sha256Hex(this.ServerRandom, -1, 'A', StringDecoder.DecodeString(-1409459809));
                }
                string signatureInput = StringDecoder.DecodeString(-1409459776) + this.MacAddress + StringDecoder.DecodeString(-1409459719) + this.AccountLogin + StringDecoder.DecodeString(-1409459734) + this.DeviceModel + StringDecoder.DecodeString(-1409460219) + this.ServerRandom + StringDecoder.DecodeString(-1409460166);
                // ServerRandom appears twice in the signed text, once inside the input and once
                // appended. With no random value, the signature depends only on MAC, login and
                // model.
                this.ClientSignature = HashHelper.Sha1Hex(signatureInput + this.ServerRandom, -1, 'a', StringDecoder.DecodeString(-1409460191));
            }
        }
        catch
        {
        }
        return result;
    }

    /// <summary>
    /// Returns the first non-empty field of the account info, checked in the order end_date, phone,
    /// expirydate, date. It returns null when all are empty or the request fails.
    /// </summary>
    private async Task<string> FetchAccountExpiryAsync(CancellationToken ct)
    {
        string result = null;
        try
        {
            string queryString = (this.protocolMode == ProtocolMode.Extended) ? (StringDecoder.DecodeString(-1409454846) + this.AccountLogin + StringDecoder.DecodeString(-1409454798) + this.MacAddress + StringDecoder.DecodeString(-1409454816) + this.ServerPath + StringDecoder.DecodeString(-1409454763) + this.ApiBaseUrl + StringDecoder.DecodeString(-1409454769)) : StringDecoder.DecodeString(-1409455421);
            MagResponse<MagAccountInfo> magResponse = await this.FetchJsonAsync<MagResponse<MagAccountInfo>>(this.ServerUrl, queryString, ct);
            if (magResponse?.Payload != null)
            {
                if (magResponse.Payload.end_date.Any())
                {
                    result = magResponse.Payload.end_date;
                }
                else if (magResponse.Payload.phone.Any())
                {
                    result = magResponse.Payload.phone;
                }
                else if (magResponse.Payload.expirydate.Any())
                {
                    result = magResponse.Payload.expirydate;
                }
                else if (magResponse.Payload.date.Any())
                {
                    result = magResponse.Payload.date;
                }
            }
        }
        catch
        {
        }
        return result;
    }

    /// <summary>
    /// Fetches the VOD categories. It returns null on failure or an empty payload.
    /// </summary>
    private async Task<List<MagCategory>> FetchVodCategoriesAsync(CancellationToken ct)
    {
        List<MagCategory> result = null;
        try
        {
            string queryString = (this.protocolMode == ProtocolMode.Extended) ? (StringDecoder.DecodeString(-1409454846) + this.AccountLogin + StringDecoder.DecodeString(-1409454798) + this.MacAddress + StringDecoder.DecodeString(-1409454816) + this.ServerPath + StringDecoder.DecodeString(-1409454763) + this.ApiBaseUrl + StringDecoder.DecodeString(-1409459982)) : StringDecoder.DecodeString(-1409460037);
            MagResponse<List<MagCategory>> magResponse = await this.FetchJsonAsync<MagResponse<List<MagCategory>>>(this.ServerUrl, queryString, ct);
            if (magResponse?.Payload != null && magResponse.Payload.Count > 0)
            {
                result = magResponse.Payload;
            }
        }
        catch
        {
        }
        return result;
    }

    /// <summary>
    /// Fetches the series categories with the same null-on-empty rule as the VOD categories.
    /// </summary>
    private async Task<List<MagCategory>> FetchSeriesCategoriesAsync(CancellationToken ct)
    {
        List<MagCategory> result = null;
        try
        {
            string queryString = (this.protocolMode == ProtocolMode.Extended) ? (StringDecoder.DecodeString(-1409454846) + this.AccountLogin + StringDecoder.DecodeString(-1409454798) + this.MacAddress + StringDecoder.DecodeString(-1409454816) + this.ServerPath + StringDecoder.DecodeString(-1409454763) + this.ApiBaseUrl + StringDecoder.DecodeString(-1409461095)) : StringDecoder.DecodeString(-1409461155);
            MagResponse<List<MagCategory>> magResponse = await this.FetchJsonAsync<MagResponse<List<MagCategory>>>(this.ServerUrl, queryString, ct);
            if (magResponse?.Payload != null && magResponse.Payload.Count > 0)
            {
                result = magResponse.Payload;
            }
        }
        catch
        {
        }
        return result;
    }

    /// <summary>
    /// Pages through a genre's channels until a page comes back empty, the page count is reached, a
    /// request throws, or ct is cancelled. Entries gathered from earlier pages are kept in every
    /// case.
    /// </summary>
    private async Task<List<M3UEntry>> FetchLiveChannelsAsync(string genre, CancellationToken ct)
    {
        ChannelEntryState state = new ChannelEntryState();
        state.Entries = new List<M3UEntry>(1024);
        try
        {
            int page = 1;
            // Entry indexes start at 1 and run on across pages, because AddChannel post-increments
            // this one counter.
            state.Index = 1;
            state.LogoSize = ConfigMng.Instance.LogoSize;
            state.LogoVisibility = (ConfigMng.Instance.IsLogo ? Visibility.Visible : Visibility.Collapsed);
            // The page number is filled in later by string.Format, so the template must carry a
            // placeholder for it.
            string queryFormat = StringDecoder.DecodeString(-1409461766) + genre + StringDecoder.DecodeString(-1409462268);
            if (this.protocolMode == ProtocolMode.Extended)
            {
                // In Extended mode the session prefix goes in front of the template, and the page
                // placeholder stays intact.
                queryFormat = StringDecoder.DecodeString(-1409454846) + this.AccountLogin + StringDecoder.DecodeString(-1409454798) + this.MacAddress + StringDecoder.DecodeString(-1409454816) + this.ServerPath + StringDecoder.DecodeString(-1409454763) + this.ApiBaseUrl + StringDecoder.DecodeString(-1409462176) + queryFormat;
            }
            while (!ct.IsCancellationRequested)
            {
                string queryString = string.Format(queryFormat, page);
                try
                {
                    MagResponse<MagChannels> response = await this.FetchJsonAsync<MagResponse<MagChannels>>(this.ServerUrl, queryString, ct);
                    if (response?.Payload?.data == null || response.Payload.data.Count <= 0)
                    {
                        break;
                    }
                    // Total page count from total_items and max_page_items; a missing total_items
                    // counts as 0. For example, if total comes out as 3, pages 1 to 3 are
                    // requested and the loop stops once page reaches 4.
                    int total = FastNumber.Ceiling(response.Payload.total_items.GetValueOrDefault(), response.Payload.max_page_items);
                    response.Payload.data.ForEachEnumerable(new Action<MagChannel>(state.AddChannel), ct);
                    page++;
                    if (page > total)
                    {
                        break;
                    }
                }
                catch
                {
                    // A failed page ends paging quietly, without discarding the entries already
                    // added.
                    break;
                }
            }
        }
        catch
        {
        }
        return state.Entries;
    }

    /// <summary>
    /// Pages through a VOD category the same way as the live channel loader, adding Vod entries
    /// that are numbered from 1 across pages.
    /// </summary>
    private async Task<List<M3UEntry>> FetchVodListAsync(string category, CancellationToken ct)
    {
        VodEntryState state = new VodEntryState();
        state.Entries = new List<M3UEntry>(1024);
        try
        {
            int page = 1;
            state.Index = 1;
            state.LogoSize = ConfigMng.Instance.LogoSize;
            state.LogoVisibility = (ConfigMng.Instance.IsLogo ? Visibility.Visible : Visibility.Collapsed);
            // The category is inserted into the template, and string.Format fills in the page
            // number each round.
            string queryFormat = StringDecoder.DecodeString(-1409459448) + category + StringDecoder.DecodeString(-1409459361);
            if (this.protocolMode == ProtocolMode.Extended)
            {
                queryFormat = StringDecoder.DecodeString(-1409454846) + this.AccountLogin + StringDecoder.DecodeString(-1409454798) + this.MacAddress + StringDecoder.DecodeString(-1409454816) + this.ServerPath + StringDecoder.DecodeString(-1409454763) + this.ApiBaseUrl + StringDecoder.DecodeString(-1409462176) + queryFormat;
            }
            while (!ct.IsCancellationRequested)
            {
                string queryString = string.Format(queryFormat, page);
                try
                {
                    MagResponse<MagSeriesList> response = await this.FetchJsonAsync<MagResponse<MagSeriesList>>(this.ServerUrl, queryString, ct);
                    if (response?.Payload?.data == null || response.Payload.data.Count <= 0)
                    {
                        break;
                    }
                    int total = FastNumber.Ceiling(response.Payload.total_items.GetValueOrDefault(), response.Payload.max_page_items);
                    response.Payload.data.ForEachEnumerable(new Action<MagSeries>(state.AddVod), ct);
                    page++;
                    if (page > total)
                    {
                        break;
                    }
                }
                catch
                {
                    break;
                }
            }
        }
        catch
        {
        }
        return state.Entries;
    }

    /// <summary>
    /// Pages through a category's series, or a series' seasons, keyed by movieId and category. Each
    /// item becomes a Series entry that carries its category in StreamType.
    /// </summary>
    private async Task<List<M3UEntry>> FetchSeriesListAsync(string movieId, string category, CancellationToken ct)
    {
        SeriesEntryState state = new SeriesEntryState();
        state.Entries = new List<M3UEntry>(1024);
        try
        {
            int page = 1;
            state.Index = 1;
            state.LogoSize = ConfigMng.Instance.LogoSize;
            state.LogoVisibility = (ConfigMng.Instance.IsLogo ? Visibility.Visible : Visibility.Collapsed);
            string queryFormat = StringDecoder.DecodeString(-1409461028) + movieId + StringDecoder.DecodeString(-1409460464) + category + StringDecoder.DecodeString(-1409460337);
            if (this.protocolMode == ProtocolMode.Extended)
            {
                queryFormat = StringDecoder.DecodeString(-1409454846) + this.AccountLogin + StringDecoder.DecodeString(-1409454798) + this.MacAddress + StringDecoder.DecodeString(-1409454816) + this.ServerPath + StringDecoder.DecodeString(-1409454763) + this.ApiBaseUrl + StringDecoder.DecodeString(-1409462176) + queryFormat;
            }
            while (!ct.IsCancellationRequested)
            {
                string queryString = string.Format(queryFormat, page);
                try
                {
                    MagResponse<MagSeriesList> response = await this.FetchJsonAsync<MagResponse<MagSeriesList>>(this.ServerUrl, queryString, ct);
                    if (response?.Payload?.data == null || response.Payload.data.Count <= 0)
                    {
                        break;
                    }
                    int total = FastNumber.Ceiling(response.Payload.total_items.GetValueOrDefault(), response.Payload.max_page_items);
                    response.Payload.data.ForEachEnumerable(new Action<MagSeries>(state.AddSeries), ct);
                    page++;
                    if (page > total)
                    {
                        break;
                    }
                }
                catch
                {
                    break;
                }
            }
        }
        catch
        {
        }
        return state.Entries;
    }

    /// <summary>
    /// Pages through the episodes of one season. Each season item expands into one entry per
    /// episode number, and cancellation is checked between episodes as well as between pages.
    /// </summary>
    private async Task<List<M3UEntry>> FetchSeriesPageAsync(string title, string seasonId, string movieId, CancellationToken ct)
    {
        SeriesPageState state = new SeriesPageState();
        state.Title = title;
        // Copied into the shared state so the per-page contexts and their builders can check it.
        state.Cancellation = ct;
        state.Entries = new List<M3UEntry>(1024);
        try
        {
            int page = 1;
            state.Index = 1;
            state.LogoSize = ConfigMng.Instance.LogoSize;
            state.LogoVisibility = (ConfigMng.Instance.IsLogo ? Visibility.Visible : Visibility.Collapsed);
            string queryFormat = StringDecoder.DecodeString(-1409461028) + seasonId + StringDecoder.DecodeString(-1409460464) + movieId + StringDecoder.DecodeString(-1409460473);
            if (this.protocolMode == ProtocolMode.Extended)
            {
                queryFormat = StringDecoder.DecodeString(-1409454846) + this.AccountLogin + StringDecoder.DecodeString(-1409454798) + this.MacAddress + StringDecoder.DecodeString(-1409454816) + this.ServerPath + StringDecoder.DecodeString(-1409454763) + this.ApiBaseUrl + StringDecoder.DecodeString(-1409462176) + queryFormat;
            }
            while (!state.Cancellation.IsCancellationRequested)
            {
                string queryString = string.Format(queryFormat, page);
                try
                {
                    MagResponse<MagSeriesList> response = await this.FetchJsonAsync<MagResponse<MagSeriesList>>(this.ServerUrl, queryString, state.Cancellation);
                    if (response?.Payload?.data == null || response.Payload.data.Count <= 0)
                    {
                        break;
                    }
                    // A new context is made per page, with Stopped reset to false. All contexts
                    // share one state, so episode indexes continue across pages.
                    SeriesPageContext context = new SeriesPageContext();
                    context.Page = state;
                    int total = FastNumber.Ceiling(response.Payload.total_items.GetValueOrDefault(), response.Payload.max_page_items);
                    context.Stopped = false;
                    // context.IsStopped is the stop check handed to ForEachStoppable. AddSeries
                    // sets it once cancellation is seen mid-season.
                    response.Payload.data.ForEachStoppable(new Action<MagSeries>(context.AddSeries), new Func<bool>(context.IsStopped), context.Page.Cancellation);
                    page++;
                    if (page > total)
                    {
                        break;
                    }
                }
                catch
                {
                    break;
                }
            }
        }
        catch
        {
        }
        return state.Entries;
    }

    /// <summary>
    /// Asks the portal for the playable link of a command. Vod and Series use one kind value and
    /// every other type uses another. It returns null when the request fails or the response has no
    /// cmd.
    /// </summary>
    private async Task<string> CreateStreamLinkAsync(UrlTypeEnum type, string command, string series, CancellationToken ct)
    {
        string kind = (type == UrlTypeEnum.Vod || type == UrlTypeEnum.Series) ? StringDecoder.DecodeString(-1409454400) : StringDecoder.DecodeString(-1409454374);
        string link = null;
        try
        {
            string queryString = (this.protocolMode == ProtocolMode.Extended) ? (StringDecoder.DecodeString(-1409454846) + this.AccountLogin + StringDecoder.DecodeString(-1409454798) + this.MacAddress + StringDecoder.DecodeString(-1409454816) + this.ServerPath + StringDecoder.DecodeString(-1409454763) + this.ApiBaseUrl + StringDecoder.DecodeString(-1409461918) + kind + StringDecoder.DecodeString(-1409454342) + command + StringDecoder.DecodeString(-1409461989) + series + StringDecoder.DecodeString(-1409462012)) : (StringDecoder.DecodeString(-1409454386) + kind + StringDecoder.DecodeString(-1409454342) + command + StringDecoder.DecodeString(-1409461989) + series + StringDecoder.DecodeString(-1409462012));
            MagResponse<MagChannel> magResponse = await this.FetchJsonAsync<MagResponse<MagChannel>>(this.ServerUrl, queryString, ct);
            if (magResponse?.Payload != null && magResponse.Payload.cmd.Any())
            {
                // Removes one substring from the returned command and then keeps a single token.
                string cmd = magResponse.Payload.cmd.Replace(StringDecoder.DecodeString(-1409452033), StringExtensions.Empty);
                string[] parts = cmd.Split(' ');
                // For "a b" the link is "b", and for "a b c" it is also "b", so later tokens are
                // dropped. A command without a space is used whole after trimming spaces.
                link = ((parts.Length > 1) ? parts[1].TrimFast(' ') : cmd.TrimFast(' '));
            }
        }
        catch
        {
        }
        return link;
    }

    /// <summary>
    /// Replaces four characters of a URL with fixed strings. Empty input, or an exception, yields a
    /// default built around serverPathTail with its own suffix.
    /// </summary>
    private string EscapeUrl(string url)
    {
        if (url.IsNullOrEmpty())
        {
            return StringDecoder.DecodeString(-1409458717) + this.serverPathTail + StringDecoder.DecodeString(-1409458413);
        }
        int length = url.Length;
        // 320 is only the initial capacity; longer URLs grow the builder.
        StringBuilder stringBuilder = new StringBuilder(320);
        try
        {
            for (int i = 0; i < length; i++)
            {
                switch (url[i])
                {
                    case ' ':
                        stringBuilder.Append(StringDecoder.DecodeString(-1409455470));
                        break;
                    case ':':
                        stringBuilder.Append(StringDecoder.DecodeString(-1409455534));
                        break;
                    case ';':
                        stringBuilder.Append(StringDecoder.DecodeString(-1409458215));
                        break;
                    case '+':
                        stringBuilder.Append(StringDecoder.DecodeString(-1409458233));
                        break;
                    default:
                        stringBuilder.Append(url[i]);
                        break;
                }
            }
        }
        catch
        {
            // On an exception, partial output is discarded in favour of the same default used for
            // empty input.
            stringBuilder.Length = 0;
            stringBuilder.Append(StringDecoder.DecodeString(-1409458717) + this.serverPathTail + StringDecoder.DecodeString(-1409458413));
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Rewrites the first count characters of a command: backslashes are dropped, and whitespace,
    /// '+', '/' and ':' are replaced with fixed strings. The caller passes the full length.
    /// </summary>
    private string EscapeCommand(string command, int count)
    {
        if (command.IsNullOrEmpty())
        {
            return StringExtensions.Empty;
        }
        // Capacity is twice count, since each replacement may be longer than the character it
        // replaces.
        StringBuilder stringBuilder = new StringBuilder(count * 2);
        try
        {
            for (int i = 0; i < count; i++)
            {
                switch (command[i])
                {
                    case '\\':
                        break;
                    case '\r':
                    case '\n':
                    case '\t':
                    case ' ':
                    case '+':
                        stringBuilder.Append(StringDecoder.DecodeString(-1409455470));
                        break;
                    case '/':
                        stringBuilder.Append(StringDecoder.DecodeString(-1409458699));
                        break;
                    case ':':
                        stringBuilder.Append(StringDecoder.DecodeString(-1409455534));
                        break;
                    default:
                        stringBuilder.Append(command[i]);
                        break;
                }
            }
        }
        catch
        {
            // A count larger than the command's length makes the indexer throw. The catch then
            // returns the command unchanged.
            stringBuilder.Length = 0;
            stringBuilder.Append(command);
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Fetches url plus queryString and deserializes the body as T. A null body, a failed request
    /// or bad JSON all give default(T), which is null for the response classes used here.
    /// </summary>
    private async Task<T> FetchJsonAsync<T>(string url, string queryString, CancellationToken ct)
    {
        try
        {
            string content = await this.FetchStringAsync(url, queryString, ct);
            if (content == null)
            {
                return default(T);
            }
            return JsonSerializer.DeserializeObject<T>(content);
        }
        catch
        {
        }
        return default(T);
    }

    /// <summary>
    /// Runs the blocking fetch on a thread pool thread. The token only stops the task if it is
    /// cancelled before the task starts, and a running request is not interrupted.
    /// </summary>
    private async Task<string> FetchStringAsync(string url, string queryString, CancellationToken ct)
    {
        RunContext context = new RunContext
        {
            Client = this,
            Query = queryString,
            Url = url
        };
        // The client's properties are read inside Fetch when it runs, so Token or proxy changes
        // made before then are picked up.
        return await Task.Run<string>(new Func<string>(context.Fetch), ct).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Builds one episode entry from a season item, numbering it from the shared page state.
    /// </summary>
    private sealed class SeriesEntryBuilder
    {
        public MagSeries series;

        public SeriesPageContext context;

        internal void AddSeriesEntry(int number)
        {
            List<M3UEntry> entries = this.context.Page.Entries;
            M3UEntry entry = new M3UEntry();
            // Reads and advances the counter shared by every season and page of one
            // FetchSeriesPageAsync call, so indexes never repeat within it.
            int index = this.context.Page.Index;
            this.context.Page.Index = index + 1;
            entry.Index = index;
            // The title is a fixed prefix followed by the episode number, and the same number
            // becomes the Id.
            entry.Title = StringDecoder.DecodeString(-1409455519) + number.ToString();
            entry.Url = this.series.cmd;
            entry.LogoUrl = this.series.screenshot_uri;
            entry.LogoSize = this.context.Page.LogoSize;
            entry.Logo = null;
            entry.LogoVisible = this.context.Page.LogoVisibility;
            entry.Id = number.ToString();
            entry.Series = this.series.series;
            // Left null, unlike the series-list entries whose StreamType holds the category.
            entry.StreamType = null;
            entry.Description = this.series.description;
            // The season item's accessed value decides whether playback asks for a temporary link.
            entry.UseHttpTmpLink = this.series.accessed;
            entry.UrlType = UrlTypeEnum.Series;
            entries.Add(entry);
        }
    }

    private sealed partial class ChannelListState
    {
        /// <summary>
        /// Pre-sized by LoadChannelPlaylistAsync before any channel is added.
        /// </summary>
        public List<M3UEntry> Entries;

        public double LogoSize;

        public Visibility LogoVisibility;

        /// <summary>
        /// Uses the index it is given, so numbering depends entirely on the caller.
        /// </summary>
        internal void AddChannel(MagChannel channel, int index)
        {
            this.Entries.Add(NewChannelEntry(channel, index, this.LogoSize, this.LogoVisibility));
        }
    }

    /// <summary>
    /// Entry for a live channel; cmd becomes the link and use_http_tmp_link is kept so playing it
    /// asks the portal for a temporary link.
    /// </summary>
    internal static M3UEntry NewChannelEntry(MagChannel channel, int index, double logoSize, Visibility logoVisibility)
    {
        return new M3UEntry
        {
            Index = index,
            Title = channel.name,
            Url = channel.cmd,
            LogoUrl = channel.logo,
            LogoSize = logoSize,
            LogoVisible = logoVisibility,
            Id = channel.id,
            UseHttpTmpLink = channel.use_http_tmp_link,
            UrlType = UrlTypeEnum.Live
        };
    }

    /// <summary>
    /// Entry for a film or a series item; its episode numbers go to Series.
    /// </summary>
    private static M3UEntry NewVideoEntry(MagSeries video, int index, double logoSize, Visibility logoVisibility, UrlTypeEnum urlType)
    {
        return new M3UEntry
        {
            Index = index,
            Title = video.name,
            Url = video.cmd,
            LogoUrl = video.screenshot_uri,
            LogoSize = logoSize,
            LogoVisible = logoVisibility,
            Id = video.id,
            Series = video.series,
            Description = video.description,
            UseHttpTmpLink = video.accessed,
            UrlType = urlType
        };
    }

    private sealed partial class ChannelEntryState
    {
        public List<M3UEntry> Entries;

        public int Index;

        public double LogoSize;

        public Visibility LogoVisibility;

        /// <summary>
        /// The post-increment gives the first channel the starting Index set by the caller, then
        /// advances the counter for the next.
        /// </summary>
        internal void AddChannel(MagChannel channel)
        {
            this.Entries.Add(NewChannelEntry(channel, this.Index++, this.LogoSize, this.LogoVisibility));
        }
    }

    private sealed partial class SeriesEntryState
    {
        public List<M3UEntry> Entries;

        public int Index;

        public double LogoSize;

        public Visibility LogoVisibility;

        /// <summary>
        /// The series' category goes to StreamType, from which the next level asks for its seasons.
        /// </summary>
        internal void AddSeries(MagSeries series)
        {
            M3UEntry entry = NewVideoEntry(series, this.Index++, this.LogoSize, this.LogoVisibility, UrlTypeEnum.Series);
            entry.StreamType = series.category_id;
            this.Entries.Add(entry);
        }
    }

    private sealed partial class VodEntryState
    {
        public List<M3UEntry> Entries;

        public int Index;

        public double LogoSize;

        public Visibility LogoVisibility;

        internal void AddVod(MagSeries vod)
        {
            // Numbered like the channels, and tagged Vod so that BuildPlayEntryAsync skips EPG for
            // these entries.
            this.Entries.Add(NewVideoEntry(vod, this.Index++, this.LogoSize, this.LogoVisibility, UrlTypeEnum.Vod));
        }
    }

    /// <summary>
    /// Shared by every page context of one season fetch. It holds the output list, the episode
    /// counter, and the token that AddSeries checks.
    /// </summary>
    private sealed class SeriesPageState
    {
        public string Title;

        public List<M3UEntry> Entries;

        public CancellationToken Cancellation;

        public int Index;

        public double LogoSize;

        public Visibility LogoVisibility;
    }

    private sealed partial class SeriesPageContext
    {
        /// <summary>
        /// Set only when cancellation is seen during a season. It is reset for each new page
        /// context.
        /// </summary>
        public bool Stopped;

        public SeriesPageState Page;

        /// <summary>
        /// Adds one entry per episode number of a season; a cancelled page stops the rest.
        /// </summary>
        internal void AddSeries(MagSeries series)
        {
            // A season item without episode numbers adds nothing.
            if (series.series == null)
            {
                return;
            }
            // One builder per season item is reused for all of its episode numbers.
            SeriesEntryBuilder builder = new SeriesEntryBuilder { series = series, context = this };
            foreach (int number in series.series)
            {
                // Checked before each episode, so a cancelled request stops within a season and
                // flags the stop to ForEachStoppable.
                if (this.Page.Cancellation.IsCancellationRequested)
                {
                    this.Stopped = true;
                    return;
                }
                builder.AddSeriesEntry(number);
            }
        }

        internal bool IsStopped()
        {
            return this.Stopped;
        }
    }

    private sealed partial class RunContext
    {
        /// <summary>
        /// The owning client, whose agent, proxy, referer and token are read when Fetch runs.
        /// </summary>
        public PortalClient Client;

        public string Query;

        public string Url;

        /// <summary>
        /// GET of Url followed by Query, sent with the client's agent, proxy, referer and token.
        /// </summary>
        internal string Fetch()
        {
            // A new client is made per request and disposed when the request ends, so no
            // connection state is kept between requests.
            using (HttpWebClient httpWebClient = new HttpWebClient())
            {
                httpWebClient.UserAgent = this.Client.StbName;
                httpWebClient.HttpProxy = this.Client.ProxyUrl;
                httpWebClient.Referer = this.Client.BaseUrl;
                httpWebClient.BearerToken = this.Client.Token;
                // Plain concatenation; a null Query appends nothing, which is how probe and
                // single-URL fetches are sent.
                return httpWebClient.GetString(this.Url + this.Query);
            }
        }
    }
}
