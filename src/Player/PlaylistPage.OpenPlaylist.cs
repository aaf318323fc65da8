/*
 * Opens a playlist source, loads channels, handles mouse input on the video, and auto-hides the
 * overlay controls. OpenPlaylist may first ask for a PIN, then shows a cancellable wait page and
 * loads the playlist on a worker thread. The result is applied on the UI thread, and a live load
 * follows unless it was cancelled or a newer call took over. The two token fields,
 * loadCancellation and logoCancellation, are shared between calls and checked by identity before
 * they are cleared. The mouse handlers and ResetIdleTimer set lastMouseMoveTime, which
 * UpdateControlsVisibility reads on each tick to fade the controls out after 3000 ms of idle time
 * or back in.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using libmpv.Extensions;
using libmpv.Host.Types;
using libmpv.Player;
using libthemes.Shells;
using belreren;
using belreren.Controls.MessageBox;
using belreren.Controls.OpenDialog;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using belreren.Pages.Other;
using FastNumber = libmpv.Extensions.FastNumber;
using MenuItem = System.Windows.Controls.MenuItem;

namespace Player
{
    public sealed partial class PlaylistPage
    {
        /// <summary>
        /// The token is passed on, so a cancelled logo load can stop before the entry's logo is
        /// replaced with the default image.
        /// </summary>
        private async Task LoadDefaultLogoAsync(M3UEntry entry, CancellationToken token)
        {
            entry.Logo = await ImageAssets.LoadDefaultImageAsync(token);
        }

        /// <summary>
        /// Only the index, title, id and logo settings come from the arguments; the URL, series,
        /// stream type and description stay null, so the entry stands for a genre rather than a
        /// playable address.
        /// </summary>
        private void AddEntry(int index, MagGenre genre, double logoSize, ImageSource logo,
                              Visibility logoVisibility)
        {
            liveEntries.Add(new M3UEntry
            {
                Index = index,
                Title = genre.title,
                Url = null,
                LogoUrl = null,
                LogoSize = logoSize,
                Logo = logo,
                LogoVisible = logoVisibility,
                Id = genre.id,
                Series = null,
                StreamType = null,
                Description = null,
                UseHttpTmpLink = 0,
                UrlType = UrlTypeEnum.Live
            });
        }

        /// <summary>
        /// The method is async void, so callers can't await it and it returns to them at its first
        /// await. Its steps run in this order: cancel the old logo load, default the source, clear
        /// the filter, check the PIN, cancel the old playlist load, then start the new one.
        /// </summary>
        public async void OpenPlaylist(string source, string keyword)
        {
            // The field is set to null after Cancel, so a later call does not cancel a token
            // source that is already cancelled.
            if (logoCancellation != null && !logoCancellation.IsCancellationRequested)
            {
                logoCancellation.Cancel();
                logoCancellation = null;
            }

            // A null or empty source becomes the same default value that the PIN check and
            // RunLoadAsync compare against, so both treat it as the default source.
            if (source.IsNullOrEmpty())
                source = StringDecoder.DecodeString(-1409463536);

            if (FilterText.Any())
                ClearFilter();

            var pin = MainWindow.ConfigMng.Instance.Pin;

            // The PIN is asked only when one is configured and either the source is the default
            // value or the keyword contains any of the four listed terms; a result of -1 from
            // IndexOfAnyArrayInsensitive means no term matched.
            if (pin.Any() && (source == StringDecoder.DecodeString(-1409463536) ||
                              keyword.IndexOfAnyArrayInsensitive(new[]
                              {
                                  StringDecoder.DecodeString(-1409463369),
                                  StringDecoder.DecodeString(-1409463363),
                                  StringDecoder.DecodeString(-1409463381),
                                  StringDecoder.DecodeString(-1409463337)
                              }) != -1))
            {
                MsgBoxResult result = await PinDialog.Show(pin, this);

                // Any answer other than Yes stops the call, but only No sets a notification; other
                // results return silently.
                if (result != MsgBoxResult.Yes)
                {
                    if (result == MsgBoxResult.No)
                        NotificationMessage = StringDecoder.DecodeString(-1409463332);
                    return;
                }
            }

            if (!keyword.IsNullOrEmpty())
                NotificationMessage = StringDecoder.DecodeString(-1409463322) + keyword;

            // The earlier call's RunLoadAsync checks that loadCancellation still equals its own
            // source, so replacing the field here keeps it from clearing this call's token.
            if (loadCancellation != null && !loadCancellation.IsCancellationRequested)
            {
                loadCancellation.Cancel();
                loadCancellation = null;
            }

            // This load keeps its own token sources, so a later call that replaces the fields
            // is neither cancelled nor cleared by this one.
            var load = loadCancellation = new CancellationTokenSource();
            var liveLoad = logoCancellation = new CancellationTokenSource();

            var waitView = new PleaseWait();
            // The handler cancels the captured sources of this call, not the fields, so pressing
            // Cancel cannot touch a newer call's load. Popping the page is queued on the UI
            // thread.
            waitView.CancelClick += (sender, e) =>
            {
                if (!load.IsCancellationRequested)
                    load.Cancel();

                if (!liveLoad.IsCancellationRequested)
                    liveLoad.Cancel();

                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    waitView.IsArcsActive = false;
                    PopPage();
                });
            };
            // The old entries are cleared before the background run starts, so the list is empty
            // while the wait page is shown.
            PushPage(waitView);
            liveEntries.Clear();
            // The await finishes only after RunLoadAsync has applied the playlist and run or
            // skipped the live load.
            await Task.Run(RunLoadAsync, load.Token);
            return;

            async Task RunLoadAsync()
            {
                PlaylistData playlist;
                // This gives four cases. For the default source, the Xtream client gets null and
                // the other client gets the source. For any other source, the Xtream client loads
                // it as a channel playlist and the other client as a genre playlist.
                if (source == StringDecoder.DecodeString(-1409463536))
                {
                    if (GetPortalType() == PortalType.UserPass)
                        playlist = await XtreamPortalClient.GetInstance()
                            .LoadChannelPlaylistAsync(null, load.Token);
                    else
                        playlist = await PortalClient.GetInstance()
                            .LoadChannelPlaylistAsync(source, load.Token);
                }
                else
                {
                    if (GetPortalType() == PortalType.UserPass)
                        playlist = await XtreamPortalClient.GetInstance()
                            .LoadChannelPlaylistAsync(source, load.Token);
                    else
                        playlist = await PortalClient.GetInstance()
                            .LoadGenrePlaylistAsync(source, load.Token);
                }

                // The refresh runs on the UI thread at Send priority and is awaited, so the token
                // checks below see the state after the entries were applied.
                await DispatcherHelper.InvokeSynchronouslyOnUI(new PlaylistRefresher { Playlist = playlist, Context = new PlaylistLoadContext { Page = this, WaitView = waitView } }.RefreshEntriesAsync,
                    DispatcherPriority.Send);

                // The playlist token is cancelled and dropped once the playlist has been applied,
                // so a later call does not cancel a finished load; a newer call's token is left.
                if (loadCancellation == load && !load.IsCancellationRequested)
                {
                    load.Cancel();
                    loadCancellation = null;
                }

                // The live load only runs if Cancel was not pressed and no newer call took over;
                // otherwise this load's second source is cancelled and cleared so the next call
                // starts fresh.
                if (!isDisposed && logoCancellation == liveLoad && !liveLoad.IsCancellationRequested)
                {
                    // The live load takes the second token, so Cancel on the wait page or a newer
                    // call can stop it.
                    await LoadPlaylistAsync(UrlTypeEnum.Live, liveLoad.Token);
                }
                else
                {
                    if (logoCancellation == liveLoad)
                    {
                        if (!liveLoad.IsCancellationRequested)
                            liveLoad.Cancel();
                        logoCancellation = null;
                    }
                }
            }
        }

        /// <summary>
        /// The wait page has its cancel button hidden, and EnsureTokenAsync gets no cancellation,
        /// so the page stays up until the token call finishes.
        /// </summary>
        private async void RefreshPortalToken()
        {
            var waitView = new PleaseWait();
            waitView.CancelButton.Visibility = Visibility.Collapsed;
            PushPage(waitView);

            // A clone is started so the shared resource itself is not the one animating; when no
            // resource is found, the animation is skipped.
            Storyboard storyboard = FindTypedResource<Storyboard>(StringDecoder.DecodeString(-1409462523));
            if (storyboard != null)
                storyboard.Clone().Begin(overlayGrid);

            await PortalClient.GetInstance().EnsureTokenAsync(default(CancellationToken));

            waitView.IsArcsActive = false;
            PopPage();
        }

        /// <summary>
        /// Items with an empty key are skipped. An item is checked when its value equals
        /// selectedValue, and every item uses the same OnVideoTrackClick handler.
        /// </summary>
        private void AddMenuItem(KeyValuePair<string, string> item, string selectedValue)
        {
            if (item.Key.Any())
            {
                var menuItem = new MenuItem { Header = item.Key };
                if (selectedValue == item.Value)
                    menuItem.IsChecked = true;
                menuItem.Click += OnVideoTrackClick;
                videoTrackMenu.Items.Add(menuItem);
            }
        }

        /// <summary>
        /// The error text is shown to the user and written to the log between two fixed strings
        /// before the player state is reset.
        /// </summary>
        private void ShowPlayerError(MpvErrorEventArgs e)
        {
            NotificationMessage = e.Text;
            MainWindow.Log.Error(StringDecoder.DecodeString(-1409463528) + e.Text +
                                  StringDecoder.DecodeString(-1409465586));
            statusText.Text = StringExtensions.Empty;
            ResetPlayerState();
        }

        /// <summary>
        /// The aspect ratio menu is checked again against currentAspectRatio, so its mark matches
        /// the current value while the new media loads.
        /// </summary>
        private void ShowLoadingMessage()
        {
            subtitleSearchMenuItem.IsEnabled = false;
            CheckAspectRatioMenu(currentAspectRatio);
            NotificationMessage = StringDecoder.DecodeString(-1409463513);
        }

        /// <summary>
        /// Subtitle search stays disabled, and the next source item is selected before the
        /// notification is set.
        /// </summary>
        private void DisableAndPlayNextAfterError()
        {
            subtitleSearchMenuItem.IsEnabled = false;
            SelectNextSourceItem(true);
            NotificationMessage = StringDecoder.DecodeString(-1409463467);
        }

        /// <summary>
        /// The replacement uses the current load's token, and VodTab stays disabled until
        /// RefreshList enables it again.
        /// </summary>
        private void ReplaceEntries(List<M3UEntry> entries)
        {
            liveEntries.ReplaceRange(entries, loadCancellation.Token);
            VodTab.IsEnabled = false;
            BufferingIndicator.Visibility = Visibility.Collapsed;
        }

        private void RefreshList()
        {
            // The copy is taken so that later edits to vodEntries do not change vodSnapshot.
            vodSnapshot = vodEntries.Count > 0
                ? new List<M3UEntry>(vodEntries)
                : new List<M3UEntry>();
            VodTab.IsEnabled = true;
        }

        /// <summary>
        /// The clock uses local time, not UTC, and shows hours, minutes and seconds.
        /// </summary>
        private void UpdateClock(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            digitalClock.Hours = now.Hour;
            digitalClock.Minutes = now.Minute;
            digitalClock.Seconds = now.Second;
        }

        /// <summary>
        /// The idle time restarts only when the screen position moves beyond the AboutEquals
        /// tolerance, so an event with an unchanged position does not keep the controls visible.
        /// The position is stored in either case.
        /// </summary>
        private void OnVideoMouseMove(object sender, MouseStateEventArgs e)
        {
            Point position = PointToScreen(e.Location);

            if (!FastNumber.AboutEquals(position.X, lastMousePosition.X) ||
                !FastNumber.AboutEquals(position.Y, lastMousePosition.Y))
            {
                lastMouseMoveTime = DateTime.UtcNow;
            }

            lastMousePosition = position;
        }

        private void OnVideoMouseUp(object sender, MouseStateEventArgs e)
        {
            if (e.Button == MouseInput.Right)
            {
                // Opening the menu is queued on the UI thread.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    PlayerContextMenu.IsOpen = true;
                });
            }
        }

        private void OnVideoMouseDown(object sender, MouseStateEventArgs e)
        {
            if (e.Button == MouseInput.Left)
            {
                // A double click toggles fullscreen and returns, so it neither hides the playlist
                // nor starts a drag. The first click of the pair has already gone through the
                // steps below.
                if (e.ClickCount == 2)
                {
                    ToggleFullscreen();
                    return;
                }

                if (TogglePlaylist && MainWindow.ConfigMng.Instance.AutohidePlaylist)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        HidePlaylist(sender, new RoutedEventArgs());
                    });
                }

                // Any other left click starts a window drag from the current screen point, unless
                // windowMode is 1.
                if (windowMode != 1)
                {
                    // The drag start point is also saved, so the next OnVideoMouseMove compares
                    // against it.
                    lastMousePosition = PointToScreen(e.Location);
                    SysCommands.CaptionDragMove(MainWindow.Instance, lastMousePosition);
                }
            }
        }

        private void ResetIdleTimer(object sender, EventArgs e)
        {
            // Setting the last move 10 seconds back puts it past the 3000 ms threshold, so the
            // next visibility tick hides the controls unless the mouse is over one of them.
            lastMouseMoveTime = DateTime.UtcNow.Subtract(TimeSpan.FromSeconds(10));
        }

        private void UpdateControlsVisibility(object sender, EventArgs e)
        {
            // For example, after 3.5 s of idle with the mouse over none of the five areas and the
            // menu closed, the controls fade out if the header opacity is not 0. If they are
            // already hidden, nothing happens, because the else branch is not reached. Otherwise
            // the controls fade in unless the header opacity is already 1.
            TimeSpan idleTime = DateTime.UtcNow.Subtract(lastMouseMoveTime);
            if (idleTime.TotalMilliseconds >= 3000 &&
                !playlistGrid.IsMouseOver && !HeaderGrid.IsMouseOver &&
                !controlsGrid.IsMouseOver &&
                !PlayerContextMenu.IsOpen && !playlistBorder.IsMouseOver)
            {
                if (!FastNumber.AboutEquals(HeaderGrid.Opacity, 0d))
                {
                    Storyboard hideStoryboard = fadeOutStoryboard.Clone();

                    // HideIdleCursor is attached to this clone only, so each fade-out that
                    // finishes collapses the playlist border and hides the cursor.
                    hideStoryboard.Completed += HideIdleCursor;
                    hideStoryboard.Begin(controlsGrid);
                    hideStoryboard.Begin(HeaderGrid);
                    hideStoryboard.Begin(playlistBorder);

                    // A right margin of -40 slides the playlist border 40 units outward over
                    // slideDuration; the fade-in path animates it back to zero.
                    ThicknessAnimation hideAnimation = new ThicknessAnimation(new Thickness(0, 0, -40, 0),
                        slideDuration);
                    playlistBorder.BeginAnimation(MarginProperty, hideAnimation);
                    return;
                }
            }
            else if (!FastNumber.AboutEquals(HeaderGrid.Opacity, 1d))
            {
                Storyboard showStoryboard = fadeInStoryboard.Clone();

                showStoryboard.Begin(controlsGrid);
                showStoryboard.Begin(HeaderGrid);
                // The playlist border is made visible and slid back in only when playlistGrid is
                // not visible.
                if (playlistGrid.Visibility != Visibility.Visible)
                {
                    Storyboard playlistStoryboard =
                        FindTypedResource<Storyboard>(StringDecoder.DecodeString(-1409464070)).Clone();
                    playlistBorder.Visibility = Visibility.Visible;
                    playlistStoryboard.Begin(playlistBorder);

                    ThicknessAnimation showAnimation = new ThicknessAnimation(new Thickness(0),
                        slideDuration);
                    playlistBorder.BeginAnimation(MarginProperty, showAnimation);
                }
            }
        }

        private void HideIdleCursor(object sender, EventArgs e)
        {
            // The fade-in path sets the border visible again, which undoes this collapse.
            playlistBorder.Visibility = Visibility.Collapsed;
            VideoView.HideCursor();
        }

        private void OnFilesDropped(object sender, MouseDragDropEventArgs e)
        {
            // The dropped file list is passed on as it arrives in the event arguments.
            AddDroppedFiles(e.Files);
        }
    }
}
