/*
 * Starts playback of one playlist entry in the page's media player and keeps the page's playback
 * state in step with it. PlayChannel blocks re-entry with a loading flag and configures the player
 * once: event handlers, headers, referrer, user agent, timeout and proxy. It then clears the
 * previous channel's logos, recording, timer and titles, and resolves a playable URL by portal
 * type and entry kind, retrying portal lookups once after a token refresh. After a successful load
 * it reapplies picture settings and the configured repeat mode, shows the logo and fills the EPG
 * list. The nested types hold batch data for adding favourite channels and for loading series
 * categories, whose LoadAsync overloads start state-machine structs.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using belreren.Controls;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream;
using belreren.M3U.Xtream.Entities;
using static belreren.MainWindow;
using libmpv.Extensions;

namespace Player
{
    public sealed partial class PlaylistPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Runs as async void, so callers cannot await it and every exception must be handled
        /// inside; the loading flag set here and cleared in the finally block is what serializes
        /// calls.
        /// </summary>
        private async void PlayChannel(M3UEntry entry)
        {
            // The return happens before the try block, so a rejected call never reaches the
            // finally that would clear another call's loading flag.
            if (IsLoadingEntry()) return;
            IsBuffering = false;
            SetLoadingEntry(true);
            subtitleSearchMenuItem.IsEnabled = false;
            // Handlers and network options are applied only while the initialized flag is false;
            // setting it at the end stops later calls from subscribing the same handlers again.
            if (!IsPlayerInitialized())
            {
                mediaPlayer.MediaPaused += OnPlayerPaused;
                mediaPlayer.MediaResumed += OnPlayerResumed;
                mediaPlayer.MediaLoaded += OnPlayerLoaded;
                mediaPlayer.MediaError += OnPlayerError;
                mediaPlayer.MediaFinished += OnPlaybackStopped;
                // Commas and spaces are trimmed from the configured header fields; an empty result
                // leaves the player's header setting unchanged.
                var headerFields = ConfigMng.Instance.HeaderFields.TrimFast(',', ' ');
                if (headerFields.Any()) mediaPlayer.HeaderFields = headerFields;
                var referrer = ConfigMng.Instance.Referrer.TrimFast();
                if (referrer.Any()) mediaPlayer.Referrer = referrer;
                // The page's own user agent is used only when forcing is on and it is non-empty;
                // otherwise the configured agent is used.
                var userAgent = forceUserAgent && this.userAgent.Any() ? this.userAgent : ConfigMng.Instance.PlayerUserAgent.TrimFast();
                // When neither source yields a value, a fixed default is used and written back
                // into config so later reads see the same agent.
                if (userAgent.IsNullOrEmpty()) 
                {
                    userAgent = "libmpv player";
                    ConfigMng.Instance.PlayerUserAgent = userAgent;
                }
                mediaPlayer.UserAgent = userAgent;
                mediaPlayer.NetworkTimeout = ConfigMng.Instance.NetworkTimeout;
                var httpProxy = ConfigMng.Instance.HttpProxy.TrimFast();
                // The proxy is handed to the player only when it passes the IsHttp check; any
                // other value is ignored.
                if (httpProxy.IsHttp()) mediaPlayer.HttpProxy = httpProxy;
                SetPlayerInitialized(true);
            }
            // Logos in all three views are hidden and emptied before resolving, so the previous
            // channel's image is not shown during a slow lookup.
            channelLogo.Visibility = Visibility.Collapsed;
            GuideView.LogoImage.Visibility = Visibility.Collapsed;
            channelLogo.Source = null;
            GuideView.LogoImage.Source = null;
            ChannelGuideView.LogoChannelView.Source = null;
            ChannelGuideView.LogoChannelView.Visibility = Visibility.Collapsed;
            // Repeat mode, selection, recording and the status timer are reset first; repeat mode
            // is restored from config only if a URL is later resolved.
            SetRepeatMode(RepeatMode.None);
            SetSelectedEntry(null);
            StopRecording(null, new RoutedEventArgs());
            if (statusTimer != null && statusTimer.IsEnabled)
                statusTimer.Stop();
            // When something is playing, its state is reset and a 100 ms pause follows before the
            // new load; otherwise only the EPG notification is cleared.
            if (mediaPlayer.IsPlaying) 
            {
                ResetPlayerState();
                await Task.Delay(100);
            }
            else EpgNotification = null;
            // The title properties are overwritten before the new load, and any error from the
            // player API here is ignored.
            try
            {
                mediaPlayer.Api.SetPropertyString("force-media-title", "null");
                mediaPlayer.Api.SetPropertyString("media-title", "null");
            }
            catch { }
            try
            {
                // For a null entry or an empty URL nothing is loaded, and the views cleared above
                // stay cleared.
                if (entry != null && entry.Url.Any())
                {
                    SetSelectedEntry(entry);
                    // Each play gets a new cancellation source, and the previous one is disposed
                    // first.
                    playCancellation?.Dispose();
                    playCancellation = new CancellationTokenSource();
                    PlayEntry playEntry = null;
                    string url = null;
                    // Non-Mac portals use the stored URL, or an Xtream-built URL for user/password
                    // portals unless the entry came from the clipboard; Mac portals resolve live
                    // entries and non-HTTP VOD and series through PortalClient, and everything
                    // else falls through to TrimLeadingToken.
                    if (GetPortalType() != PortalType.Mac)
                    {
                        if (GetPortalType() == PortalType.UserPass && entry.UrlType != UrlTypeEnum.Clipboard)
                        {
                            url = XtreamPortalClient.GetInstance().BuildUrl(entry.Url, entry.UrlType, entry.StreamType, entry.Id);
                        }
                        else
                        {
                            url = entry.Url.TrimFast();
                        }
                    }
                    else if (entry.UrlType == UrlTypeEnum.Live)
                    {
                        // Live entries flagged for temporary links, or whose URL contains any
                        // listed path fragment, ask the portal for a play entry; other live
                        // entries use the stored URL and fetch their EPG separately.
                        if (entry.UseHttpTmpLink != 0 || (entry.Url.IndexOfAnyArray(new[] { "/play/live.php", "/live/", "ch_" }) != -1))
                        {
                            playEntry = await PortalClient.GetInstance().BuildPlayEntryAsync(UrlTypeEnum.Live, entry.Url, "Live TV", entry.Id, playCancellation.Token);
                            if (playEntry != null)
                            {
                                url = playEntry.Link;
                            }
                            else
                            {
                                // After a failed lookup a fresh token source is made, the token is
                                // ensured and the lookup runs once more; if that also fails, the
                                // trimmed stored URL is played.
                                playCancellation?.Dispose();
                                playCancellation = new CancellationTokenSource();
                                await PortalClient.GetInstance().EnsureTokenAsync(playCancellation.Token);
                                playEntry = await PortalClient.GetInstance().BuildPlayEntryAsync(UrlTypeEnum.Live, entry.Url, "Live TV", entry.Id, playCancellation.Token);
                                url = playEntry != null ? playEntry.Link : TrimLeadingToken(entry.Url);
                            }
                        }
                        else
                        {
                            url = TrimLeadingToken(entry.Url);
                            var epgItems = await PortalClient.GetInstance().FetchEpgAsync(entry.Id, playCancellation.Token);
                            // A PlayEntry is created only for a non-empty EPG list, so the EPG
                            // step further down sees null otherwise.
                            if (epgItems != null && epgItems.Count > 0)
                                playEntry = new PlayEntry(url, epgItems);
                        }
                    }
                    else if (entry.UrlType == UrlTypeEnum.Vod && !entry.Url.IsHttp())
                    {
                        // For VOD, if the retry after the token refresh also returns null, the URL
                        // stays null and nothing is loaded.
                        playEntry = await PortalClient.GetInstance().BuildPlayEntryAsync(UrlTypeEnum.Vod, entry.Url, "Live TV", entry.Id, playCancellation.Token);
                        if (playEntry != null)
                            url = playEntry.Link;
                        else
                        {
                            await PortalClient.GetInstance().EnsureTokenAsync(playCancellation.Token);
                            playEntry = await PortalClient.GetInstance().BuildPlayEntryAsync(UrlTypeEnum.Vod, entry.Url, "Live TV", entry.Id, playCancellation.Token);
                            if (playEntry != null)
                                url = playEntry.Link;
                        }
                    }
                    else if (entry.UrlType == UrlTypeEnum.Series && !entry.Url.IsHttp())
                    {
                        // Series lookups pass the entry id in the title position where the live
                        // and VOD lookups pass "Live TV".
                        playEntry = await PortalClient.GetInstance().BuildPlayEntryAsync(UrlTypeEnum.Series, entry.Url, entry.Id, entry.Id, playCancellation.Token);
                        if (playEntry != null)
                        {
                            url = playEntry.Link;
                        }
                        else
                        {
                            await PortalClient.GetInstance().EnsureTokenAsync(playCancellation.Token);
                            playEntry = await PortalClient.GetInstance().BuildPlayEntryAsync(UrlTypeEnum.Series, entry.Url, entry.Id, entry.Id, playCancellation.Token);
                            if (playEntry != null)
                                url = playEntry.Link;
                        }
                    }
                    else url = TrimLeadingToken(entry.Url);
                    // The EPG state is cleared before the URL check, so it is also empty when no
                    // URL was resolved.
                    currentEpgItem = null;
                    if (EpgListItems != null && EpgListItems.Count > 0)
                        EpgListItems.Clear();
                    // A null or empty URL skips loading without any notification.
                    if (!url.IsNullOrEmpty())
                    {
                        if (!controlsPanel.IsEnabled)
                            controlsPanel.IsEnabled = true;
                        // Volume and the four picture sliders are reapplied on every load, with
                        // slider values truncated to long.
                        mediaPlayer.Volume = VolumePlayer;
                        mediaPlayer.Contrast = (long)contrastSlider.Value;
                        mediaPlayer.Brightness = (long)brightnessSlider.Value;
                        mediaPlayer.Saturation = (long)saturationSlider.Value;
                        mediaPlayer.Hue = (long)hueSlider.Value;
                        try
                        {
                            // Config value 0 selects None, 1 selects One and any other value
                            // selects All, each with its own icon; if parsing an icon throws, the
                            // mode has already been set and the error is swallowed.
                            switch (ConfigMng.Instance.RepeatMode)
                            {
                                case 0:
                                    SetRepeatMode(RepeatMode.None);
                                    repeatIcon.Data = ConvertFromString<Geometry>("F1 M12,16.5L14.25,13.5H9.75L12,16.5M20,8V20H4V8H8L10,5H14L16,8H20M17,12A5,5 0 1 0 12,17A5,5 0 0 0 17,12Z");
                                    break;
                                case 1:
                                    SetRepeatMode(RepeatMode.One);
                                    repeatIcon.Data = ConvertFromString<Geometry>("F1 M 20.02 20.02 v -4 h 2 v 6 h -16 v -6 h 2 v 2.41 c 1.84 -1.84 4.4 -2.97 7.23 -2.97 c 5.1 0 9.31 3.79 9.99 8.7 h -2.02 c -0.69 -3.39 -3.7 -5.94 -7.31 -5.94 c -2.12 0 -4.03 0.87 -5.39 2.28 h 2.71 v 2 z");
                                    break;
                                default:
                                    SetRepeatMode(RepeatMode.All);
                                    repeatIcon.Data = ConvertFromString<Geometry>("F1M3.51,4.07l-.7-.7L3.4,2,2.69,2.76,1.29,4.16,0,5.42l.7.7L2.78,4.49,7.05,8.76,9.37,6.44ZM14,5.33a7.61,7.61,0,0,1,1.35.14L9.42,1.55,5.87,5.1l.14.14Zm0,13.42c-5.150-9.42-3.79-10.1-8.72H.08c.68,5.18,5.1,9.19,10.42,9.19a10.33,10.33,0,0,0,3.56-.63L12,16.43A7.63,7.63,0,0,1,14,16.75ZM15,15a1.79,1.79,0,0,0,0,.23l3.5,3.5.71-.71L12,9.37l-.23-.23L9.44,6.79,7.9,10.63Zm2-3.15,4.52,4.52.7-.71-5.19-5.18a10.45,10.45,0,0,0,.06-1.1C20,5.73,17.66,3,14.53,2.39Z");
                                    break;
                            }
                        }
                        catch
                        {
                        }
                        // Load runs before Resume, and the status text, notification and flags are
                        // updated only after both calls return.
                        mediaPlayer.Load(url, entry.Title, true);
                        mediaPlayer.Resume();
                        statusText.Text = entry.Title;
                        NotificationMessage = "Playing...";
                        MediaLoadedVisibility = Visibility.Visible;
                        ToggleIsPlaying = true;
                        IsBuffering = true;
                        if (GetShowLogo())
                        {
                            channelLogo.Visibility = Visibility.Visible;
                            // The logo is fetched once with the same user agent and token, and
                            // that one image source is shared with both guide views.
                            channelLogo.Source = await ImageAssets.LoadImageAsync(entry.LogoUrl, userAgent, playCancellation.Token);
                            GuideView.LogoImage.Source = channelLogo.Source;
                            GuideView.LogoImage.Visibility = Visibility.Visible;
                            ChannelGuideView.LogoChannelView.Source = channelLogo.Source;
                            ChannelGuideView.LogoChannelView.Visibility = Visibility.Visible;
                        }
                        if (entry.UrlType == UrlTypeEnum.Live)
                        {
                            if (playEntry?.Epg != null && playEntry.Epg.Count > 0)
                            {
                                var now = StringExtensions.CurrentUnixTimestamp();
                                // Picks the programme with start strictly before now and stop
                                // strictly after now; at now=1000 with items 900–1000 and
                                // 1000–1100 neither matches, so the first item is used.
                                currentEpgItem = playEntry.EpgFirstOrDefault(item => item.start_timestamp < now && item.stop_timestamp > now);
                                if (currentEpgItem == null)
                                    currentEpgItem = playEntry.Epg[0];
                                EpgListItems = new System.Collections.ObjectModel.ObservableCollection<MagEpgItem>(playEntry.Epg);
                            }
                            else if (GetPortalType() == PortalType.UserPass)
                            {
                                // For user/password portals without an embedded EPG, Xtream
                                // listings are added through AddEpgItem, and the first added item
                                // becomes current even if it is not on air.
                                var listings = await XtreamPortalClient.GetInstance().GetEpgListingsAsync(entry.Url, playCancellation.Token);
                                if (listings != null)
                                {
                                    EpgListItems = new System.Collections.ObjectModel.ObservableCollection<MagEpgItem>();
                                    listings.epg_listings.ForEachEnumerable(AddEpgItem, playCancellation.Token);
                                    if (EpgListItems != null && EpgListItems.Count > 0) currentEpgItem = EpgListItems[0];
                                }
                            }
                        }
                        else if (entry.UrlType != UrlTypeEnum.Clipboard && entry.Id.Any())
                        {
                            // Non-live entries that have an id and did not come from the clipboard
                            // get a one-item guide built from their title and description.
                            currentEpgItem = new MagEpgItem { name = entry.Title, descr = entry.Description };
                            EpgListItems = new System.Collections.ObjectModel.ObservableCollection<MagEpgItem> { currentEpgItem };
                        }
                        // The source is disposed and set to null once the load steps finish, so
                        // the next call begins with no live token.
                        if (playCancellation != null)
                        {
                            playCancellation.Dispose();
                            playCancellation = null;
                        }
                        playEntry = null;
                        url = null;
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure during resolution or loading stops the player, clears buffering,
                // logs the message and shows it to the user.
                mediaPlayer.Stop();
                IsBuffering = false;
                var message = exception.Message.TrimFast();
                Log.Write("Unable to append. " + message);
                // Messages over 70 characters are split at the first space among their first 70
                // characters, so "Connection refused by ..." becomes
                // "Connection.\nDetails:\nrefused by ..."; if those characters contain no space,
                // the message is kept whole.
                if (message.Length > 70)
                {
                    var spaceIndex = message.UnsafeSubstring(0, 70).IndexOfQuick(' ', 0);
                    if (spaceIndex != -1) message = message.UnsafeSubstring(0, spaceIndex) + ".\nDetails:\n" + message.UnsafeSubstring(spaceIndex + 1, message.Length - (spaceIndex + 1));
                }
                NotificationMessage = message;
            }
            finally
            {
                // Clears the loading flag after success, failure or an early skip, so the next
                // PlayChannel call is not blocked.
                SetLoadingEntry(false);
            }
        }

        /// <summary>
        /// Awaits ClearTrackMenus through DispatcherHelper.RunAsyncOnUI, so the menus are changed
        /// on the UI thread whichever thread raises the event.
        /// </summary>
        private async void ClearTrackMenusOnUi(object sender, EventArgs e)
        {
            await DispatcherHelper.RunAsyncOnUI(ClearTrackMenus);
        }

        /// <summary>
        /// Captures one channel, its position and the shared batch context, so AddEntry can be used
        /// as a parameterless callback.
        /// </summary>
        private sealed class ChannelClosure
        {
            public int Index;
            public MagChannel Channel;
            public ChannelLoadContext Scope;

            /// <summary>
            /// Adds the channel to the favourites with the batch's logo size and visibility.
            /// </summary>
            internal void AddEntry()
            {
                Scope.Source.Page.favoriteEntries.Add(PortalClient.NewChannelEntry(Channel, Index, Scope.LogoSize, Scope.LogoVisibility));
            }
        }

        private sealed partial class SeriesCategoryLoader
        {
            /// <summary>
            /// Batch data shared by the LoadAsync overloads: the owning page, the target item list
            /// and the logo size, image and visibility.
            /// </summary>
            public PlaylistPage Page;
            public System.Collections.IList Items;
            public double LogoSize;
            public ImageSource Logo;
            public Visibility LogoVisibility;

            internal partial struct CategoryLoadState
            {
                /// <summary>
                /// Set to -1 before Builder.Start, which runs the state machine synchronously until
                /// its first pending await.
                /// </summary>
                public int State;
                public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
                /// <summary>
                /// Gives the running state machine access to the loader's page and batch fields.
                /// </summary>
                public SeriesCategoryLoader Owner;
                private System.Runtime.CompilerServices.TaskAwaiter awaiter;
            }

            [System.Runtime.CompilerServices.AsyncStateMachine(typeof(CategoryLoadState))]
            internal Task LoadAsync()
            {
                // The struct is filled with its owner and started in place, and the builder's Task
                // completes when the state machine finishes.
                CategoryLoadState stateMachine = default(CategoryLoadState);
                stateMachine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
                stateMachine.Owner = this;
                stateMachine.State = -1;
                stateMachine.Builder.Start(ref stateMachine);
                return stateMachine.Builder.Task;
            }

            [System.Runtime.CompilerServices.AsyncStateMachine(typeof(XtreamCategoryDispatchState))]
            internal Task LoadAsync(XtreamCategory category, int index)
            {
                XtreamCategoryDispatchState stateMachine = default(XtreamCategoryDispatchState);
                stateMachine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
                stateMachine.Owner = this;
                // The category and its index are copied into the state before it starts, so the
                // running work can read them.
                stateMachine.Category = category;
                stateMachine.CategoryIndex = index;
                stateMachine.State = -1;
                stateMachine.Builder.Start(ref stateMachine);
                return stateMachine.Builder.Task;
            }

            [System.Runtime.CompilerServices.AsyncStateMachine(typeof(MagCategoryDispatchState))]
            internal Task LoadAsync(MagCategory category, int index)
            {
                MagCategoryDispatchState stateMachine = default(MagCategoryDispatchState);
                stateMachine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
                stateMachine.Owner = this;
                // Same pattern as the Xtream overload, but the state carries a MAG category.
                stateMachine.Category = category;
                stateMachine.CategoryIndex = index;
                stateMachine.State = -1;
                stateMachine.Builder.Start(ref stateMachine);
                return stateMachine.Builder.Task;
            }

            internal void SnapshotEntries()
            {
                // Copies the current series entries into a new list, so later changes to
                // seriesEntries do not alter the snapshot; an empty source gives an empty list
                // rather than null.
                Page.seriesSnapshot = Page.seriesEntries.Count > 0 ? new System.Collections.Generic.List<M3UEntry>(Page.seriesEntries) : new System.Collections.Generic.List<M3UEntry>();
                // The series tab is enabled only after the snapshot is in place.
                Page.SeriesTab.IsEnabled = true;
            }
        }
    }
}
