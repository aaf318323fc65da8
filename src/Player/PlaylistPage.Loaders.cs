/*
 * Helper objects of the playlist page that carry the state of one load or menu build across awaits
 * and UI-thread calls, each holding a reference back to the page. The VOD and favorite-channel
 * loaders walk an untyped item list with ForEachAsync, hand each item to a builder that runs on
 * the UI thread through DispatcherHelper, and refresh the page at the end. ReloadPlaylist creates
 * fresh cancellation sources, pushes a PleaseWait overlay and starts the portal load on the thread
 * pool. The file loader's cancel and completion paths stop the overlay's arcs and call RefreshUi.
 * The menu builders add MenuItems to the audio device and audio track menus and check the current
 * one.
 */
namespace Player
{
    public sealed partial class PlaylistPage : System.Windows.Controls.Page, System.ComponentModel.INotifyPropertyChanged
    {
        private sealed partial class VodCategoryLoader
        {
            public PlaylistPage Page;
            /// <summary>
            /// Untyped list that ForEachAsync reads as XtreamCategory or MagCategory, depending on
            /// the portal type tested in StartLoad, so its elements must match the page's portal
            /// type.
            /// </summary>
            public System.Collections.IList Items;
            public double LogoSize;
            public System.Windows.Media.ImageSource Logo;
            public System.Windows.Visibility LogoVisibility;

            /// <summary>
            /// UserPass portals take the Xtream category path and every other portal type takes the
            /// MAG path. RefreshList runs at Send priority only after the whole walk has been
            /// awaited.
            /// </summary>
            internal async System.Threading.Tasks.Task StartLoad()
            {
                if (Page.GetPortalType() == belreren.M3U.Models.PortalType.UserPass)
                {
                    await libmpv.Extensions.AsyncEnumerableExtensions.ForEachAsync<belreren.M3U.Xtream.Entities.XtreamCategory>(Items, new System.Func<belreren.M3U.Xtream.Entities.XtreamCategory, int, System.Threading.Tasks.Task>(StartXtreamCategoryLoad), 1, default(System.Threading.CancellationToken));
                }
                else
                {
                    await libmpv.Extensions.AsyncEnumerableExtensions.ForEachAsync<belreren.M3U.Xtream.Entities.MagCategory>(Items, new System.Func<belreren.M3U.Xtream.Entities.MagCategory, int, System.Threading.Tasks.Task>(StartMagCategoryLoad), 1, default(System.Threading.CancellationToken));
                }
                belreren.Helpers.DispatcherHelper.InvokeOnUI(new System.Action(Page.RefreshList), System.Windows.Threading.DispatcherPriority.Send);
            }

            internal async System.Threading.Tasks.Task StartXtreamCategoryLoad(belreren.M3U.Xtream.Entities.XtreamCategory category, int index)
            {
                // The builder captures this loader as Context, together with the index from
                // ForEachAsync and the category, and its AddCategoryEntry is queued on the UI
                // thread at Send priority.
                await belreren.Helpers.DispatcherHelper.RunAsyncOnUI(new System.Action(new PlaylistPage.XtreamVodEntryBuilder
                {
                    Context = this,
                    EntryIndex = index,
                    Category = category
                }.AddCategoryEntry), System.Windows.Threading.DispatcherPriority.Send);
            }

            internal async System.Threading.Tasks.Task StartMagCategoryLoad(belreren.M3U.Xtream.Entities.MagCategory category, int index)
            {
                // This is the same step as the Xtream path, but the MAG builder takes the loader
                // as Owner and the position as Index, and it adds its item through AddEntry.
                await belreren.Helpers.DispatcherHelper.RunAsyncOnUI(new System.Action(new PlaylistPage.MagVodEntryBuilder
                {
                    Owner = this,
                    Index = index,
                    Category = category
                }.AddEntry), System.Windows.Threading.DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// The page and the sender of its Loaded call, shared by the mouse, idle, timer and drop
        /// subscriptions made there; each handler runs the page's own.
        /// </summary>
        private sealed class ControlsVisibilityHandlers
        {
            public PlaylistPage Page;
            public object Sender;

            internal void OnVideoMouseDown(object sender, libmpv.Host.Types.MouseStateEventArgs e) => Page.OnVideoMouseDown(sender, e);
            internal void OnVideoMouseUp(object sender, libmpv.Host.Types.MouseStateEventArgs e) => Page.OnVideoMouseUp(sender, e);
            internal void OnVideoMouseMove(object sender, libmpv.Host.Types.MouseStateEventArgs e) => Page.OnVideoMouseMove(sender, e);
            internal void ResetIdleTimer(object sender, System.EventArgs e) => Page.ResetIdleTimer(sender, e);
            internal void UpdateControlsVisibility(object sender, System.EventArgs e) => Page.UpdateControlsVisibility(sender, e);
            internal void UpdateClock(object sender, System.EventArgs e) => Page.UpdateClock(sender, e);
            internal void OnFilesDropped(object sender, libmpv.Host.Types.MouseDragDropEventArgs e) => Page.OnFilesDropped(sender, e);
        }

        /// <summary>The page and the wait overlay of a playlist load.</summary>
        private sealed class PlaylistLoadContext
        {
            public PlaylistPage Page;
            public belreren.Pages.Other.PleaseWait WaitView;
        }

        /// <summary>
        /// Called once per audio device, it adds one item to the page's audio device menu.
        /// </summary>
        private sealed class AudioDeviceMenuBuilder
        {
            public string CurrentDevice;
            public PlaylistPage.ControlsVisibilityHandlers Context;
            public AudioDeviceMenuBuilder()
            {
            }

            internal void AddDeviceMenuItem(libmpv.Player.AudioDevice.AudioDeviceEntry device)
            {
                // A device is skipped unless StringExtensions.Any accepts its name.
                if (libmpv.Extensions.StringExtensions.Any(device.name))
                {
                    System.Windows.Controls.MenuItem item = new System.Windows.Controls.MenuItem
                    {
                        Header = device.description,
                        Uid = libmpv.Extensions.StringExtensions.TrimFast(device.name)
                    };
                    if (libmpv.Extensions.StringExtensions.EqualsFast(CurrentDevice, device.name))
                    {
                        item.IsChecked = true;
                    }
                    // Both the handler and the menu are reached through Context.Page, so Context
                    // must be set before the first call.
                    item.Click += Context.Page.OnAudioDeviceClick;
                    Context.Page.audioDeviceMenu.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Runs after a playlist load: it puts the loaded entries into the page and then closes the
        /// wait overlay.
        /// </summary>
        private sealed class PlaylistRefresher
        {
            public belreren.M3U.Models.PlaylistData Playlist;
            public PlaylistPage.PlaylistLoadContext Context;

            public PlaylistRefresher()
            {
            }

            internal async System.Threading.Tasks.Task RefreshEntriesAsync()
            {
                // The short delay makes the rest run as a continuation after an await instead of
                // inside the caller's synchronous part.
                await System.Threading.Tasks.Task.Delay(5);
                // A null or empty playlist leaves liveEntries as they were. The overlay is still
                // stopped and popped.
                if (Playlist?.Entry != null && Playlist.Entry.Count > 0)
                {
                    Context.Page.liveEntries.ReplaceRange(Playlist.Entry, Context.Page.loadCancellation.Token);
                }
                Context.WaitView.IsArcsActive = false;
                // PopPage runs whether or not entries were replaced, so the wait overlay never
                // stays up after this method.
                Context.Page.PopPage();
                Context.Page.RefreshUi();
                // A hidden playlist panel is toggled open so that the finished load can be seen.
                if (Context.Page.playlistGrid.Visibility != System.Windows.Visibility.Visible)
                {
                    Context.Page.TogglePlaylistPanel();
                }
            }
        }

        private sealed class AudioTrackMenuBuilder
        {
            public string SelectedValue;
            public PlaylistPage Page;

            public AudioTrackMenuBuilder()
            {
            }

            internal void AddTrackMenuItem(System.Collections.Generic.KeyValuePair<string, string> track)
            {
                if (libmpv.Extensions.StringExtensions.Any(track.Key))
                {
                    System.Windows.Controls.MenuItem item = new System.Windows.Controls.MenuItem
                    {
                        Header = track.Key
                    };
                    // The header shows the key, but the check compares the value. String equality
                    // with == means a null SelectedValue matches only a null value.
                    if (SelectedValue == track.Value)
                    {
                        item.IsChecked = true;
                    }
                    item.Click += Page.OnAudioTrackClick;
                    Page.audioTrackMenu.Items.Add(item);
                }
            }
        }

        private sealed class EpgTimeFilter
        {
            public long Timestamp;

            public EpgTimeFilter()
            {
            }

            /// <summary>
            /// Timestamp must lie in the half-open range from start to stop. For example, an item
            /// with start 100 and stop 200 is airing at 100 and at 199 but not at 200.
            /// </summary>
            internal bool IsAiringAt(belreren.M3U.Xtream.Entities.MagEpgItem item)
            {
                return item.start_timestamp <= Timestamp && item.stop_timestamp > Timestamp;
            }
        }

        /// <summary>
        /// Holds the state of loading an M3U playlist from a file or URL, plus the values that
        /// AddEntry puts into a single live entry.
        /// </summary>
        private sealed class FileOutputContext
        {
            public PlaylistPage Page;
            /// <summary>
            /// The value 1 selects LoadFromFileAsync. Any other value loads Source as a URL with
            /// the page's user agent.
            /// </summary>
            public int SourceKind;
            public string Source;
            public string Label;
            public belreren.Pages.Other.PleaseWait WaitPage;
            public int Index;
            public string Title;
            public double LogoSize;
            public System.Windows.Media.ImageSource Logo;
            public System.Windows.Visibility LogoVisibility;

            public FileOutputContext()
            {
            }

            internal void OnCancelClick(object sender, System.Windows.RoutedEventArgs e)
            {
                // The page's load token is cancelled at most once. LoadPlaylistAsync passes this
                // same token to the loader.
                if (Page.loadCancellation != null && !Page.loadCancellation.IsCancellationRequested)
                {
                    Page.loadCancellation.Cancel();
                }
                // The overlay is stopped and the page refreshed even when there was nothing left
                // to cancel.
                belreren.Helpers.DispatcherHelper.CheckBeginInvokeOnUI(HideWaitAndRefresh);
            }

            internal void HideWaitAndRefresh()
            {
                WaitPage.IsArcsActive = false;
                Page.RefreshUi();
            }

            internal async System.Threading.Tasks.Task LoadPlaylistAsync()
            {
                // The replace context holds this object and, once the await finishes, the loaded
                // entries, so ReplaceEntries can read both on the UI thread.
                PlaylistPage.ReplaceEntriesContext replace = new PlaylistPage.ReplaceEntriesContext();
                replace.Context = this;
                if (SourceKind == 1)
                {
                    replace.Entries = await belreren.M3U.M3UFile.Instance.LoadFromFileAsync(Source, Page.loadCancellation.Token);
                }
                else
                {
                    replace.Entries = await belreren.M3U.M3UFile.Instance.LoadFromUrlAsync(Source, Page.userAgent, Page.loadCancellation.Token);
                }
                // Entries replace the list only when at least one was loaded. A null or empty
                // result still reaches CompleteLoading. If the loader throws, none of the code
                // below runs.
                if (replace.Entries != null && replace.Entries.Count > 0)
                {
                    await belreren.Helpers.DispatcherHelper.RunAsyncOnUI(new System.Action(replace.ReplaceEntries));
                }
                belreren.Helpers.DispatcherHelper.InvokeOnUI(CompleteLoading);
            }

            internal void CompleteLoading()
            {
                WaitPage.IsArcsActive = false;
                Page.RefreshUi();
            }

            /// <summary>
            /// Adds one live entry built from Index, Title, Source and the logo fields. LogoUrl is
            /// left null, so the entry shows only the image given in Logo.
            /// </summary>
            internal void AddEntry()
            {
                Page.liveEntries.Add(new belreren.M3U.Models.M3UEntry
                {
                    Index = Index,
                    Title = Title,
                    Url = Source,
                    LogoUrl = null,
                    LogoSize = LogoSize,
                    Logo = Logo,
                    LogoVisible = LogoVisibility,
                    Id = null,
                    Series = null,
                    StreamType = null,
                    Description = null,
                    UseHttpTmpLink = 0,
                    UrlType = belreren.M3U.UrlTypeEnum.Live
                });
            }
        }

        private async void ReloadPlaylist(int depth, string categoryId, string title, string entryId)
        {
            // The context carries the arguments into LoadPortalDataAsync, which runs on the thread
            // pool below.
            PlaylistPage.PlaylistDataContext context = new PlaylistPage.PlaylistDataContext();
            context.Page = this;
            context.Depth = depth;
            context.CategoryId = categoryId;
            context.Title = title;
            context.EntryId = entryId;
            // A running logo load is cancelled before a new one starts. The field is cleared so
            // that a later call does not cancel the same source again.
            if (logoCancellation != null && !logoCancellation.IsCancellationRequested)
            {
                logoCancellation.Cancel();
                logoCancellation = null;
            }
            // An active filter is cleared before the new list is loaded.
            if (libmpv.Extensions.StringExtensions.Any(FilterText))
            {
                ClearFilter();
            }
            // Without a category id nothing is loaded; the pending action is recorded and no wait overlay
            // is shown.
            if (libmpv.Extensions.StringExtensions.IsNullOrEmpty(context.CategoryId))
            {
                pendingAction = 1;
                return;
            }
            if (!libmpv.Extensions.StringExtensions.IsNullOrEmpty(context.Title))
            {
                NotificationMessage = StringDecoder.DecodeString(-1409462480) + context.Title;
            }
            // Fresh sources are created for every load, so a cancel made during an earlier load
            // does not affect this one.
            loadCancellation = new System.Threading.CancellationTokenSource();
            logoCancellation = new System.Threading.CancellationTokenSource();
            context.Dialog = new belreren.Pages.Other.PleaseWait();
            context.Dialog.CancelClick += context.OnCancelClicked;
            PushPage(context.Dialog);
            // The load token is also passed to Task.Run, so if it is already cancelled when the
            // task is scheduled, the delegate never starts.
            await System.Threading.Tasks.Task.Run(new System.Func<System.Threading.Tasks.Task>(context.LoadPortalDataAsync), loadCancellation.Token);
        }

        private sealed partial class FavoriteChannelLoader
        {
            public PlaylistPage Page;
            public System.Collections.IList Channels;

            public FavoriteChannelLoader()
            {
            }

            internal async System.Threading.Tasks.Task LoadChannelsAsync()
            {
                PlaylistPage.ChannelLoadContext context = new PlaylistPage.ChannelLoadContext();
                context.Source = this;
                // Logo size and visibility are read once here and shared by every channel item
                // that the context adds.
                context.LogoSize = belreren.MainWindow.ConfigMng.Instance.LogoSize;
                context.LogoVisibility = (!Page.GetShowLogo() ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible);
                await libmpv.Extensions.AsyncEnumerableExtensions.ForEachAsync<belreren.M3U.Xtream.Entities.MagChannel>(Channels, new System.Func<belreren.M3U.Xtream.Entities.MagChannel, int, System.Threading.Tasks.Task>(context.AddChannelItemAsync), 1, default(System.Threading.CancellationToken));
                // The page is refreshed after every channel has been added. Logos are fetched
                // afterwards, and only when the page shows logos.
                belreren.Helpers.DispatcherHelper.InvokeOnUI(Page.RefreshUi);
                if (!Page.GetShowLogo())
                {
                    return;
                }
                try
                {
                    // Logo loading is queued on the UI thread at Background priority, so it waits
                    // behind more urgent UI work.
                    await belreren.Helpers.DispatcherHelper.RunAsyncOnUI(LoadFavoriteLogos, System.Windows.Threading.DispatcherPriority.Background);
                }
                catch
                {
                }
            }

            internal async void LoadFavoriteLogos()
            {
                // With no favorite entries, nothing is loaded.
                if (Page.favoriteEntries == null || Page.favoriteEntries.Count <= 0)
                {
                    return;
                }
                await libmpv.Extensions.AsyncEnumerableExtensions.ParallelForEachAsync<belreren.M3U.Models.M3UEntry>(Page.favoriteEntries, new System.Func<belreren.M3U.Models.M3UEntry, System.Threading.CancellationToken, System.Threading.Tasks.Task>(LoadEntryLogoAsync), 2, default(System.Threading.CancellationToken)).ConfigureAwait(false);
            }

            internal async System.Threading.Tasks.Task LoadEntryLogoAsync(belreren.M3U.Models.M3UEntry entry, System.Threading.CancellationToken token)
            {
                // Each entry's Logo is replaced by the image loaded from its LogoUrl, using the
                // page's user agent and the token from the parallel walk.
                entry.Logo = await ImageAssets.LoadImageAsync(entry.LogoUrl, Page.userAgent, token);
            }
        }
    }
}
