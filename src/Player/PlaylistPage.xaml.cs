/*
 * Runs the player page: on load it creates the mpv player once, styles its on-screen display,
 * loads its config and scripts, and restores audio device, playlist width, repeat mode, clock,
 * picture sliders and menu checks from the shared ConfigMng settings. It then wires mouse,
 * keyboard, wheel and drag-drop events, with most mouse and timer work going to a single
 * ControlsVisibilityHandlers object. Grid double-clicks and PlaySelectedItem send the current
 * M3UEntry either straight to PlayEntry or, when it has no URL, to async loaders. The vodPage
 * and seriesDepth counters track those drill-downs, and OnClearSearchClick resets them. Player
 * events are moved onto the UI thread through DispatcherHelper, and overlay pages stack in
 * overlayGrid with the last child on top.
 */
using libmpv.Extensions;
using libmpv.Host;
using libmpv.Host.Types;
using libmpv.Player;
using libmpv.Player.AudioDevice;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Player
{
    public sealed partial class PlaylistPage : Page, INotifyPropertyChanged, IComponentConnector
    {
        /// <summary>
        /// A single handlers object is shared by every mouse, idle, timer and drop subscription
        /// below, so all of them see this page and the sender of this Loaded call.
        /// </summary>
        private void PlaylistPage_Loaded(object sender, RoutedEventArgs e)
        {
            ControlsVisibilityHandlers handlers = new ControlsVisibilityHandlers();
            handlers.Page = this;
            handlers.Sender = sender;
            // The video and notification views stay hidden while setup runs, and are shown again
            // near the end of this method once the player, clock and panel are in place.
            this.copyUrlMenuItem.IsEnabled = false;
            this.VideoView.Visibility = Visibility.Hidden;
            this.notifications.Visibility = Visibility.Collapsed;

            // The player is built only when none exists, so a repeated Loaded reuses the existing
            // instance and keeps its state. The saved volume is cast to int, which drops any
            // fraction, for example 57.9 becomes 57.
            if (this.mediaPlayer == null)
            {
                this.mediaPlayer = new MpvPlayer
                {
                    Loop = false,
                    MaxVolume = this.maxVolumeLevel,
                    Volume = (int)belreren.MainWindow.ConfigMng.Instance.Volume,
                    AutoPlay = true,
                    KeepOpen = KeepOpen.Yes
                };
            }

            if (this.mediaPlayer != null)
            {
                // Display styling, config and scripts are applied before the player is handed to
                // VideoView. Both paths are resolved against the executable's folder, not the
                // current working directory.
                this.mediaPlayer.OsdFontSize = 25L;
                this.mediaPlayer.OsdColor = "#ffaca8ad";
                this.mediaPlayer.OsdBorderSize = 2L;
                this.mediaPlayer.OsdBorderColor = "#ff1c1b1c";
                this.mediaPlayer.LoadConfig(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "player\\mpv.conf"));
                this.mediaPlayer.LoadScripts(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "player\\mpv\\scripts"));
                this.VideoView.Player = this.mediaPlayer;
            }

            // audioDeviceMenu holds the output-device submenu (OnAudioDeviceClick walks its
            // Items). It stays disabled unless at least one device is listed and added below.
            IList<AudioDeviceEntry> audioDevices = this.mediaPlayer.AudioDeviceList();
            this.audioDeviceMenu.IsEnabled = false;
            this.audioDeviceMenu.Items.Clear();
            if (audioDevices != null && audioDevices.Count > 0)
            {
                // With no saved device, the player's current device is adopted, or a fallback name
                // if that is empty, and written back to config. A saved device is trimmed and
                // pushed to the player instead. In both branches selectedAudioDevice ends up
                // non-empty or trimmed before it is handed to the menu builder.
                string selectedAudioDevice = belreren.MainWindow.ConfigMng.Instance.AudioDevice;
                if (selectedAudioDevice.IsNullOrEmpty())
                {
                    selectedAudioDevice = this.mediaPlayer.AudioDevice.TrimFast();
                    if (selectedAudioDevice.IsNullOrEmpty())
                    {
                        selectedAudioDevice = StringDecoder.DecodeString(-1409463760);
                    }
                    belreren.MainWindow.ConfigMng.Instance.AudioDevice = selectedAudioDevice;
                }
                else
                {
                    selectedAudioDevice = selectedAudioDevice.TrimFast();
                    this.mediaPlayer.AudioDevice = selectedAudioDevice;
                }

                // The builder receives the chosen device so it can compare each listed entry with
                // it while AddDeviceMenuItem runs once per device, in list order.
                AudioDeviceMenuBuilder audioMenuBuilder = new AudioDeviceMenuBuilder
                {
                    CurrentDevice = selectedAudioDevice,
                    Context = handlers
                };
                audioDevices.ForEachEnumerable(new Action<AudioDeviceEntry>(audioMenuBuilder.AddDeviceMenuItem), default(CancellationToken));
                this.audioDeviceMenu.IsEnabled = true;
            }

            // Each grid's second column is 50 units narrower than the panel, for example a 320
            // panel gives 270-wide title columns.
            double playlistWidth = belreren.MainWindow.ConfigMng.Instance.PlaylistWidth;
            this.playlistGrid.Width = playlistWidth;
            this.liveList.Columns[1].Width = new DataGridLength(playlistWidth - 50.0);
            this.vodList.Columns[1].Width = new DataGridLength(playlistWidth - 50.0);
            this.seriesList.Columns[1].Width = new DataGridLength(playlistWidth - 50.0);
            this.favoriteList.Columns[1].Width = new DataGridLength(playlistWidth - 50.0);
            // hiddenMargin works out to minus the width, for example 320 gives -320, so the panel gets a
            // negative right margin equal to its own width.
            double hiddenMargin = playlistWidth - (playlistWidth * 2.0);

            this.playlistGrid.Margin = new Thickness(0.0, 0.0, hiddenMargin, 0.0);

            try
            {
                // Saved codes map 0 to Off and 1 to On, and any other value maps to Auto. A
                // failure here, such as a missing geometry resource, is swallowed, so loading goes
                // on and the icon may keep its previous shape.
                switch (belreren.MainWindow.ConfigMng.Instance.RepeatMode)
                {
                    case 0:
                        this.SetRepeatMode(RepeatMode.None);
                        this.repeatIcon.Data = this.FindTypedResource<Geometry>("McOff");
                        break;
                    case 1:
                        this.SetRepeatMode(RepeatMode.One);
                        this.repeatIcon.Data = this.FindTypedResource<Geometry>("McLoop");
                        break;
                    default:
                        this.SetRepeatMode(RepeatMode.All);
                        this.repeatIcon.Data = this.FindTypedResource<Geometry>("McOn");
                        break;
                }
            }
            catch
            {
            }

            // Resetting the last pointer position and move time to now makes the idle check count
            // from page load rather than from an old value.
            this.lastMousePosition = new Point(0.0, 0.0);
            this.lastMouseMoveTime = DateTime.UtcNow;
            // Events are subscribed on the first Loaded only, which is the one that finds no
            // timer yet; a repeated Loaded would add every handler a second time.
            bool firstLoad = this.controlsVisibilityTimer == null;
            if (firstLoad)
            {
                // Video mouse down is routed to OnVideoMouseDown and mouse up to OnVideoMouseUp,
                // exactly as bound here.
                this.VideoView.VideoMouseDown += new VideoMouseEventHandler<MouseStateEventArgs>(handlers.OnVideoMouseDown);
                this.VideoView.VideoMouseUp += new VideoMouseEventHandler<MouseStateEventArgs>(handlers.OnVideoMouseUp);
                this.VideoView.VideoMouseMove += new VideoMouseEventHandler<MouseStateEventArgs>(handlers.OnVideoMouseMove);
                this.VideoView.VideoMouseLeave += handlers.ResetIdleTimer;
            }
            // Checks control visibility every 500 ms at background priority, so the checks yield
            // to input and rendering. It runs whether or not media is loaded. The timers of an
            // earlier Loaded are stopped before new ones replace them.
            this.controlsVisibilityTimer?.Stop();
            this.controlsVisibilityTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromMilliseconds(500.0),
                IsEnabled = true
            };
            this.controlsVisibilityTimer.Tick += handlers.UpdateControlsVisibility;
            this.controlsVisibilityTimer.Start();
            // Created disabled, and started only in the branch below, so with the digital clock
            // turned off UpdateClock never ticks from this setup.
            this.clockTimer?.Stop();
            this.clockTimer = new DispatcherTimer(DispatcherPriority.Background) {
                Interval = TimeSpan.FromSeconds(1.0),
                IsEnabled = false };
            this.clockTimer.Tick += handlers.UpdateClock;

            if (belreren.MainWindow.ConfigMng.Instance.IsDigitalClock)
            {
                // Seeding the clock with the current local time shows the right time immediately
                // instead of waiting for the first one-second tick.
                DateTime dateTime = DateTime.Now;
                this.digitalClock.Hours = dateTime.Hour;
                this.digitalClock.Minutes = dateTime.Minute;
                this.digitalClock.Seconds = dateTime.Second;
                this.FindTypedResource<Storyboard>("DigitalClockSb").Clone().Begin(this.digitalClock);
                this.clockTimer.Start();
            }

            // Alignment codes: 0 is top-right, 1 bottom-right, 2 top-left, 3 bottom-left. Bottom
            // placements use a 110 bottom margin against 50 at the top, which keeps the clock
            // clear of the lower area. Any other code leaves the XAML placement unchanged.
            var clockAlignment = belreren.MainWindow.ConfigMng.Instance.DigitalClockAlignment;
            switch (clockAlignment)
            {
                case 0:
                    this.digitalClock.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    this.digitalClock.VerticalAlignment = VerticalAlignment.Top;
                    this.digitalClock.Margin = new Thickness(0.0, 50.0, 50.0, 0.0);
                    break;
                case 1:
                    this.digitalClock.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    this.digitalClock.VerticalAlignment = VerticalAlignment.Bottom;
                    this.digitalClock.Margin = new Thickness(0.0, 0.0, 50.0, 110.0);
                    break;
                case 2:
                    this.digitalClock.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    this.digitalClock.VerticalAlignment = VerticalAlignment.Top;
                    this.digitalClock.Margin = new Thickness(50.0, 50.0, 0.0, 0.0);
                    break;
                case 3:
                    this.digitalClock.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    this.digitalClock.VerticalAlignment = VerticalAlignment.Bottom;
                    this.digitalClock.Margin = new Thickness(50.0, 0.0, 0.0, 110.0);
                    break;
            }

            // The clock's context menu items are assumed to follow the same 0 to 3 order as the
            // codes. The range check stops an out-of-range saved code from indexing past them.
            if (this.digitalClock.ContextMenu != null && clockAlignment >= 0 && clockAlignment < 4)
            {
                ((MenuItem)this.digitalClock.ContextMenu.Items[clockAlignment]).IsChecked = true;
            }

            // The playlist is collapsed before TogglePlaylistPanel runs, so the toggle always
            // starts from the collapsed state on load.
            this.VideoView.Visibility = Visibility.Visible;
            this.playlistGrid.Visibility = Visibility.Collapsed;
            this.TogglePlaylistPanel();
            this.notifications.Visibility = Visibility.Visible;

            if (firstLoad)
            {
                // All four grids use separate double-click handlers because each one reads its own
                // collection view's current item.
                this.liveList.MouseDoubleClick += this.OnLiveDoubleClick;
                this.vodList.MouseDoubleClick += this.OnVodDoubleClick;
                this.seriesList.MouseDoubleClick += this.OnSeriesDoubleClick;
                this.favoriteList.MouseDoubleClick += this.OnFavoriteDoubleClick;

                // One key handler serves every grid and the video surface, so shortcuts behave the
                // same wherever focus is.
                this.liveList.PreviewKeyDown += this.OnPreviewKeyDownAsync;
                this.vodList.PreviewKeyDown += this.OnPreviewKeyDownAsync;
                this.seriesList.PreviewKeyDown += this.OnPreviewKeyDownAsync;
                this.favoriteList.PreviewKeyDown += this.OnPreviewKeyDownAsync;

                this.VideoView.VideoPreviewKeyDown += this.OnPreviewKeyDownAsync;
                this.VideoView.VideoDragDrop += new VideoMouseEventHandler<MouseDragDropEventArgs>(handlers.OnFilesDropped);

                // Wheel input over the page goes to the shared aspect-ratio menu handler, while wheel
                // input over the video changes the volume in OnVideoMouseWheel.
                this.PreviewMouseWheel += AspectRatioMenuCache.Instance.OnPreviewMouseWheel;
                this.VideoView.VideoMouseWheel += new VideoMouseEventHandler<MouseWheelDeltaEventArgs>(this.OnVideoMouseWheel);

                // Both the page and the live grid accept file drops, and both go through the same
                // OnDragEnter/OnDrop pair.
                this.AllowDrop = true;
                this.Drop += this.OnDrop;
                this.DragEnter += this.OnDragEnter;

                this.liveList.AllowDrop = true;
                this.liveList.Drop += this.OnDrop;
                this.liveList.DragEnter += this.OnDragEnter;
            }

            // Picture sliders are restored from config. Any ValueChanged handlers bound to them
            // will fire with these values.
            this.contrastSlider.Value = belreren.MainWindow.ConfigMng.Instance.Contrast;
            this.brightnessSlider.Value = belreren.MainWindow.ConfigMng.Instance.Brightness;
            this.saturationSlider.Value = belreren.MainWindow.ConfigMng.Instance.Saturation;
            this.hueSlider.Value = belreren.MainWindow.ConfigMng.Instance.Hue;

            // Pre-checks the first entry under aspectRatioMenu. If that menu is empty or its first
            // item is not a MenuItem, the exception is swallowed and nothing is checked.
            try
            {
                ((MenuItem)this.aspectRatioMenu.Items[0]).IsChecked = true;
            }
            catch
            {
            }

            belreren.MainWindow.DisableScreenSaver(); // prevent screenlock...
            belreren.MainWindow.HideContent();
            // Making the page a focus scope and focusing it lets its preview key handlers receive
            // keystrokes straight after load.
            FocusManager.SetIsFocusScope(this, true);
            FocusManager.SetFocusedElement(this, this);
        }

        private void OnVideoMouseWheel(object sender, MouseWheelDeltaEventArgs e)
        {
            // Volume is left alone while the pointer is over the playlist, playback overlay,
            // on-screen keyboard or guide, so scrolling those panels does not also change
            // loudness.
            if (!this.playlistGrid.IsMouseOver && !this.subtitleSearchPanel.IsMouseOver && !this.keyboardControl.IsMouseOver && !this.ChannelGuideView.IsMouseOver)
            {
                // Each wheel event moves the volume by a fixed 5 whatever the delta size: Delta
                // 120 adds 5, and Delta -240 subtracts only 5.
                this.VolumePlayer = ((e.Delta > 0) ? (this.VolumePlayer + 5.0) : (this.VolumePlayer - 5.0));
            }
        }
        #region Content

        public void PushPage(Page page)
        {
            // Each pushed page gets its own Frame spanning two rows, starting fully transparent. A
            // clone of fadeInStoryboard is started on that frame, so the shared storyboard resource
            // itself is never targeted.
            System.Windows.Controls.Frame frame = new System.Windows.Controls.Frame();
            Grid.SetRowSpan(frame, 2);
            frame.Opacity = 0.0;
            frame.Content = page;
            Storyboard storyboard = this.fadeInStoryboard.Clone();
            this.overlayGrid.Visibility = Visibility.Visible;
            // New frames are appended, which makes the newest page the last child. PopPage relies
            // on that order to find the top page.
            this.overlayGrid.Children.Add(frame);
            storyboard.Begin(frame);
        }

        public void PopPage()
        {
            // Only the topmost child is animated, using a clone of fadeOutStoryboard. Its
            // Completed event goes to the context, which carries the element. With no children the
            // method only refocuses the playlist. Errors are swallowed.
            ElementClickContext context = new ElementClickContext();
            context.Page = this;
            try
            {
                if (this.overlayGrid.Children.Count > 0)
                {
                    context.Element = this.overlayGrid.Children[this.overlayGrid.Children.Count - 1] as System.Windows.FrameworkElement;
                    if (context.Element != null)
                    {
                        Storyboard storyboard = this.fadeOutStoryboard.Clone();
                        storyboard.Completed += context.OnElementClicked;
                        storyboard.Begin(context.Element);
                    }
                }
                this.playlistPage.Focus();
            }
            catch
            {
            }
        }

        private void RemovePage(UIElement element)
        {
            // The overlay grid is collapsed once its last pushed frame is removed.
            this.overlayGrid.Children.Remove(element);
            if (this.overlayGrid.Children.Count == 0)
                this.overlayGrid.Visibility = Visibility.Collapsed;
            this.playlistPage.Focus();
        }
        #endregion /Content

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            // Only file drops are accepted, as copies, so dragged text or other formats show the
            // no-drop cursor.
            e.Effects = (e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None);
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            // Drops are ignored until the player exists, because opening media needs it.
            if (this.mediaPlayer != null && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                this.AddDroppedFiles(e.Data.GetData(DataFormats.FileDrop) as string[]);
                e.Handled = true;
            }
        }

        private void AddDroppedFiles(string[] files)
        {
            if (files != null && files.Length != 0)
            {
                // Each dropped path goes to OpenMedia in array order. The int argument is seeded
                // with liveEntries.Count + 1, for example 11 when the live list already holds 10
                // items.
                files.ForEachEnumerable(new Action<string, int>(this.OpenMedia), this.liveEntries.Count + 1, default(CancellationToken));
            }
        }

        #region FindSource

        private void OnClearSearchClick(object sender, RoutedEventArgs e)
        {
            // Any unfinished list reload is cancelled and the field cleared, so the reload below
            // runs with a fresh token that a later clear can cancel in turn.
            if (this.restoreCancellation != null && !this.restoreCancellation.IsCancellationRequested)
            {
                this.restoreCancellation.Cancel();
                this.restoreCancellation = null;
            }

            if (this.FilterText.Any())
            {
                this.ClearFilter();
            }

            // The active tab's full list is restored from its snapshot. The list is
            // emptied first so that ReplaceRange rebuilds it from scratch under the new token.
            if (this.LiveTab.IsSelected)
            {
                if (this.liveSnapshot != null && this.liveSnapshot.Count > 0)
                {
                    this.restoreCancellation = new CancellationTokenSource();
                    this.liveEntries.Clear();
                    this.liveEntries.ReplaceRange(this.liveSnapshot, this.restoreCancellation.Token);
                }
            }
            else if (this.VodTab.IsSelected)
            {
                if (this.vodSnapshot != null && this.vodSnapshot.Count > 0)
                {
                    this.restoreCancellation = new CancellationTokenSource();
                    this.vodEntries.Clear();
                    this.vodEntries.ReplaceRange(this.vodSnapshot, this.restoreCancellation.Token);
                }
                // Going back to the full VOD list resets the drill-down counter to 1, even when
                // the snapshot was empty and no reload took place.
                this.vodPage = 1;
            }
            else if (this.SeriesTab.IsSelected)
            {
                if (this.seriesSnapshot != null && this.seriesSnapshot.Count > 0)
                {
                    this.restoreCancellation = new CancellationTokenSource();
                    this.seriesEntries.Clear();
                    this.seriesEntries.ReplaceRange(this.seriesSnapshot, this.restoreCancellation.Token);
                }
                // The series drill-down counter is reset here the same way. Live has no counter to
                // reset.
                this.seriesDepth = 1;
            }
        }
        #endregion /FindSource

        #region FindEpg

        private void OpenLiveChannel(string source, string keyword)
        {
            // Opens a live item by source and keyword. OpenPlaylist is async void, so the caller
            // continues before it finishes.
            OpenPlaylist(source, keyword);
        }

        private void OpenVodItem(string categoryId, string title, int pageNumber)
        {
            // Same async-void pattern: category id, title and page number are carried into the state
            // machine, and the caller does not wait for it.
            OpenVodItemState stateMachine = default(OpenVodItemState);
            stateMachine.Builder = AsyncVoidMethodBuilder.Create();
            stateMachine.Page = this;
            stateMachine.CategoryId = categoryId;
            stateMachine.Title = title;
            stateMachine.PageNumber = pageNumber;
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
        }

        private void OpenSeriesItem(string entryId, string categoryId, string title, int depth)
        {
            // Callers pass an entry's Id, its category (Id or StreamType) and its Title; the
            // category is what the clients ask for, at the given depth.
            ReloadPlaylist(depth, categoryId, title, entryId);
        }

        private Task LoadPlaylistAsync(UrlTypeEnum urlType, CancellationToken token)
        {
            // Unlike the async-void starters around it, this returns the builder's Task, so
            // callers can await the load and observe cancellation through the token.
            UrlLoadStateMachine stateMachine = default(UrlLoadStateMachine);
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.Page = this;
            stateMachine.UrlType = urlType;
            stateMachine.Token = token;
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        private void RestartUi()
        {
            // Async-void start with no inputs besides the page. Exceptions surface on the
            // synchronization context rather than to the caller.
            RestartUiState stateMachine = default(RestartUiState);
            stateMachine.Builder = AsyncVoidMethodBuilder.Create();
            stateMachine.Page = this;
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
        }
        #endregion /FindEpg

        private void OnVideoTrackClick(object sender, RoutedEventArgs e)
        {
            TrackMenuContext context = new TrackMenuContext();
            context.Page = this;
            MenuItem menuItem = (MenuItem)sender;
            // Clicking the already-checked track does nothing, which avoids reselecting the same
            // track. Video track items are listed under videoTrackMenu.
            if (menuItem == null || menuItem.IsChecked)
            {
                return;
            }
            context.Label = (string)menuItem.Header;
            // The header text is the only key: CheckMenuItem runs on every sibling to set the
            // check marks, and the track switch is then posted to the UI thread.
            this.videoTrackMenu.Items.ForEachEnumerable(new Action<object>(context.CheckMenuItem), default(CancellationToken));
            DispatcherHelper.CheckBeginInvokeOnUI(new Action(context.SetVideoTrack));
        }

        private void OnAudioTrackClick(object sender, RoutedEventArgs e)
        {
            AudioTrackMenuHandler context = new AudioTrackMenuHandler();
            context.Page = this;
            MenuItem menuItem = (MenuItem)sender;
            // Audio track items are listed under audioTrackMenu and are matched by header
            // text, in the same way as video tracks.
            if (menuItem == null || menuItem.IsChecked)
            {
                return;
            }
            context.TrackName = (string)menuItem.Header;
            this.audioTrackMenu.Items.ForEachEnumerable(new Action<object>(context.CheckMenuItem), default(CancellationToken));
            DispatcherHelper.CheckBeginInvokeOnUI(new Action(context.SetAudioTrack));
        }

        private void OnAudioDeviceClick(object sender, RoutedEventArgs e)
        {
            AudioDeviceMenuClosure context = new AudioDeviceMenuClosure();
            context.Page = this;
            MenuItem menuItem = (MenuItem)sender;
            if (menuItem == null || menuItem.IsChecked)
            {
                return;
            }
            // Output devices are matched by Uid rather than header text. The choice is saved to
            // config before it is applied, so it persists even if applying fails.
            context.Uid = menuItem.Uid;
            this.audioDeviceMenu.Items.ForEachEnumerable(new Action<object>(context.UpdateChecked), default(CancellationToken));
            belreren.MainWindow.ConfigMng.Instance.AudioDevice = context.Uid;
            DispatcherHelper.CheckBeginInvokeOnUI(new Action(context.ApplyAudioDevice));
        }

        private void OnSubtitleTrackClick(object sender, RoutedEventArgs e)
        {
            SubtitleTrackMenu context = new SubtitleTrackMenu();
            context.Page = this;
            MenuItem menuItem = (MenuItem)sender;
            if (menuItem == null || menuItem.IsChecked)
            {
                // Subtitle items are listed under subtitleTrackMenu. Check marks are updated
                // before the change is queued for the UI thread.
                return;
            }
            context.Track = (string)menuItem.Header;
            this.subtitleTrackMenu.Items.ForEachEnumerable(new Action<object>(context.UpdateChecked), default(CancellationToken));
            DispatcherHelper.CheckBeginInvokeOnUI(new Action(context.ApplySubtitleTrack));
        }

        private void RefreshUi()
        {
            // The list views are refreshed on the UI thread. Callers return immediately.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                LiveSourceCollectionView?.Refresh();
                VodSourceCollectionView?.Refresh();
                SeriesSourceCollectionView?.Refresh();
                FavoriteSourceCollectionView?.Refresh();
            });
        }

        private void OnPlaybackStopped(object sender, EventArgs e)
        {
            // Stop handling is started as async void, so the player's event thread is not blocked
            // by it.
            PlaybackStopState stateMachine = default(PlaybackStopState);
            stateMachine.Builder = AsyncVoidMethodBuilder.Create();
            stateMachine.Page = this;
            stateMachine.state = -1;
            stateMachine.Builder.Start(ref stateMachine);
        }

        private void OnPlayerError(object sender, MpvErrorEventArgs e)
        {
            // The error arguments are handed to the state machine so the error can be handled
            // after this handler returns.
            PlayerErrorStateMachine stateMachine = default(PlayerErrorStateMachine);
            stateMachine.Builder = AsyncVoidMethodBuilder.Create();
            stateMachine.Page = this;
            stateMachine.ErrorArgs = e;
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
        }

        private void OnPlayerLoaded(object sender, EventArgs e)
        {
            PageLoadStateMachine stateMachine = default(PageLoadStateMachine);
            stateMachine.Builder = AsyncVoidMethodBuilder.Create();
            stateMachine.Page = this;
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
        }

        private void OnPlayerTimeChanged(object sender, EventArgs e)
        {
            // Time updates use InvokeOnUI, not the BeginInvoke variants used elsewhere, so the
            // playback tick runs on the UI thread each time the player reports a new time.
            DispatcherHelper.InvokeOnUI(new Action(this.OnPlaybackTick));
        }

        private void OnMediaOpened(object sender, EventArgs e)
        {
            DispatcherHelper.CheckInvokeOnUI(new Action(this.ShowMediaInfo));
        }

        private void OnPlayerResumed(object sender, EventArgs e)
        {
            // The null-conditional allows a resume before statusTimer exists. Pause stops
            // the same timer below, so it runs only while playing.
            this.statusTimer?.Start();
            DispatcherHelper.CheckBeginInvokeOnUI(new Action(this.OnPlayRequested));
        }

        private void OnPlayerPaused(object sender, EventArgs e)
        {
            this.statusTimer?.Stop();
            DispatcherHelper.CheckBeginInvokeOnUI(new Action(this.OnPauseRequested));
        }

        private void ToggleFullscreen()
        {
            this.resizeGrip.Visibility = Visibility.Collapsed;
            // The message is picked from the state before switching. The new state comes from
            // SwitchState's result: a mode of 1 counts as fullscreen, and the value is also kept
            // in windowMode.
            this.NotificationMessage = (!this.ToggleFullscreenState ? StringDecoder.DecodeString(-1409470107) : StringDecoder.DecodeString(-1409470093));
            this.windowMode = belreren.MainWindow.SwitchState(belreren.MainWindow.SwitchTarget.FullScreenMode);
            this.ToggleFullscreenState = (this.windowMode == 1);
            // The page is refocused after the switch so keyboard shortcuts keep working in the new
            // window mode.
            FocusManager.SetIsFocusScope(this, true);
            FocusManager.SetFocusedElement(this, this);
        }

        public void ClearFilter()
        {
            this.FilterText = "";
        }

        private void OnHideEpgClick(object sender, RoutedEventArgs e)
        {
            this.FindTypedResource<Storyboard>("EpgWindowHideSb").Begin(this.ChannelGuideView);
        }

        private void OnShowEpgClick(object sender, RoutedEventArgs e)
        {
            // The guide opens only when it has entries and is not already visible, with its header
            // made from a prefix plus the current media title. When visible, it is hidden. When
            // hidden but empty, nothing happens.
            if (this.EpgListItems != null && this.ChannelGuideView.Visibility != Visibility.Visible && this.EpgListItems.Count > 0)
            {
                this.ChannelGuideView.EpgChannelName = StringDecoder.DecodeString(-1409470053) + this.mediaPlayer.MediaTitle;
                this.FindTypedResource<Storyboard>("EpgWindowShowSb").Begin(this.ChannelGuideView);
                return;
            }
            if (this.ChannelGuideView.Visibility == Visibility.Visible)
            {
                this.OnHideEpgClick(sender, new RoutedEventArgs());
            }
        }

        #region SeriesParse

        private static string TrimLeadingToken(string text)
        {
            // Drops everything before the first space and trims the rest: "101 News HD" becomes
            // "News HD". Text with no space is only trimmed, so "News" stays "News".
            int spaceIndex = text.IndexOfQuick(' ', 0);
            if (spaceIndex == -1)
            {
                return text.TrimFast();
            }
            return text.UnsafeSubstring(spaceIndex, text.Length - spaceIndex).TrimFast();
        }

        private void PlayEntry(M3UEntry entry)
        {
            // Every path that plays an entry with a URL ends here; PlayChannel is async void.
            PlayChannel(entry);
        }

        private void OnFavoriteDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid dataGrid = sender as DataGrid;
                // Acts only when exactly one row is selected. The entry comes from the collection
                // view's CurrentItem, not from the grid's selection. Favourites are always played
                // directly, and any exception is swallowed.
                if (dataGrid != null && dataGrid.SelectedItems.Count == 1)
                {
                    M3UEntry entry = this.FavoriteSourceCollectionView.CurrentItem as M3UEntry;

                    if (entry != null)
                    {
                        this.PlayEntry(entry);
                    }
                }
            }
            catch
            {
            }
        }

        private void OnLiveDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid dataGrid = sender as DataGrid;
                if (dataGrid != null && dataGrid.SelectedItems.Count == 1)
                {
                    M3UEntry entry = this.LiveSourceCollectionView.CurrentItem as M3UEntry;

                    if (entry != null)
                    {
                        // A live entry with no URL is resolved through OpenLiveChannel using its
                        // Id and Title. Otherwise it plays at once.
                        if (entry.Url.IsNullOrEmpty())
                        {
                            this.OpenLiveChannel(entry.Id, entry.Title);
                        }
                        else
                        {
                            this.PlayEntry(entry);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void OnVodDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid dataGrid = sender as DataGrid;

                if (dataGrid != null && dataGrid.SelectedItems.Count == 1)
                {
                    M3UEntry entry = this.VodSourceCollectionView.CurrentItem as M3UEntry;
                    if (entry != null)
                    {
                        // A URL-less VOD entry is opened with the current vodPage, which is
                        // then incremented. For example the first open passes 1 and the next
                        // passes 2, until clearing the search resets it to 1.
                        if (entry.Url.IsNullOrEmpty())
                        {
                            this.OpenVodItem(entry.Id, entry.Title, this.vodPage);
                            this.vodPage++;
                        }
                        else
                        {
                            this.PlayEntry(entry);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void OnSeriesDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid dataGrid = sender as DataGrid;

                if (dataGrid != null && dataGrid.SelectedItems.Count == 1)
                {
                    M3UEntry entry = this.SeriesSourceCollectionView.CurrentItem as M3UEntry;

                    if (entry != null)
                    {
                        // UserPass portals open a URL-less entry only while seriesDepth is below
                        // 3. At 3 the entry is played even without a URL. The entry Id fills both
                        // of the first two arguments.
                        if (this.GetPortalType() == PortalType.UserPass && entry.Url.IsNullOrEmpty() && this.seriesDepth < 3)
                        {
                            this.OpenSeriesItem(entry.Id, entry.Id, entry.Title, this.seriesDepth);
                            this.seriesDepth++;
                        }
                        else if (this.GetPortalType() == PortalType.Mac)
                        {
                            // Mag portals open the entry with its StreamType while seriesDepth is
                            // below 4, or whenever it has no URL. For example seriesDepth 4 with a
                            // URL plays it, and seriesDepth 4 without a URL still opens it.
                            if (entry.Url.IsNullOrEmpty() || this.seriesDepth < 4)
                            {
                                this.OpenSeriesItem(entry.Id, entry.StreamType, entry.Title, this.seriesDepth);
                                this.seriesDepth++;
                            }
                            else
                            {
                                this.PlayEntry(entry);
                            }
                        }
                        else
                        {
                            this.PlayEntry(entry);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        #endregion /FavoriteSourceCollectionView

        #region InvokePlay

        private void OnSeekBarMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Pausing the search debounce timer and the player while dragging keeps position
            // updates from fighting the drag. The 500 ms SyncPosition timer is created once and
            // reused, and is stopped first if it already exists.
            this.statusTimer.Stop();
            if (this.seekSyncTimer == null)
            {
                this.seekSyncTimer = new DispatcherTimer
                {
                    Interval = new TimeSpan(0, 0, 0, 0, 500),
                    IsEnabled = false
                };
                this.seekSyncTimer.Tick += this.SyncPosition;
            }
            else
            {
                this.seekSyncTimer.Stop();
            }
            this.mediaPlayer.Pause();
            this.seekSyncTimer.Start();
        }

        private void OnSeekBarMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The dragged position is applied before resuming, so playback continues from where
            // the thumb was released and not from where it was grabbed.
            this.mediaPlayer.Position = this.PositionPlayer;
            this.seekSyncTimer?.Stop();
            this.mediaPlayer.Resume();
            this.statusTimer.Start();
        }

        private void OnMuteClick(object sender, RoutedEventArgs e)
        {
            // The new state is the inverse of the player's own mute flag, not of ToggleIsMuted, so
            // the two are brought back into line if they had drifted.
            this.ToggleIsMuted = !this.mediaPlayer.IsMuted;
            this.mediaPlayer.IsMuted = this.ToggleIsMuted;
            this.NotificationMessage = (this.ToggleIsMuted ? StringDecoder.DecodeString(-1409470035) : StringDecoder.DecodeString(-1409470020));
        }

        private void OnPlayPauseClick(object sender, RoutedEventArgs e)
        {
            // Toggles on the player's actual playing state, so a paused or stopped player resumes.
            if (this.mediaPlayer.IsPlaying)
            {
                this.mediaPlayer.Pause();
                return;
            }
            this.mediaPlayer.Resume();
        }

        private void PlaySelectedItem()
        {
            if (this.LiveTab.IsSelected)
            {
                if (this.liveList.Items.Count > 0)
                {
                    M3UEntry entry = this.LiveSourceCollectionView.CurrentItem as M3UEntry;

                    // Runs only when the current row differs by Index from GetSelectedEntry, or is
                    // the same entry while not playing. For example, if entry 5 is already
                    // playing, Enter on it does nothing, but if it is paused it is reopened.
                    if (entry != null && (this.GetSelectedEntry() == null || entry.Index != this.GetSelectedEntry().Index || (entry.Index == this.GetSelectedEntry().Index && !this.mediaPlayer.IsPlaying)))
                    {
                        if (entry.Url.IsNullOrEmpty())
                        {
                            this.OpenLiveChannel(entry.Id, entry.Title);
                            return;
                        }
                        this.PlayEntry(entry);
                        return;
                    }
                }
            }
            else if (this.VodTab.IsSelected)
            {
                if (this.vodList.Items.Count > 0)
                {
                    M3UEntry entry = this.VodSourceCollectionView.CurrentItem as M3UEntry;

                    if (entry != null && (this.GetSelectedEntry() == null || entry.Index != this.GetSelectedEntry().Index || (entry.Index == this.GetSelectedEntry().Index && !this.mediaPlayer.IsPlaying)))
                    {
                        if (entry.Url.IsNullOrEmpty())
                        {
                            // Same VOD drill-down as double-click: the counter is passed and then
                            // incremented.
                            this.OpenVodItem(entry.Id, entry.Title, this.vodPage);
                            this.vodPage++;
                            return;
                        }
                        this.PlayEntry(entry);
                        return;
                    }
                }
            }
            else if (this.SeriesTab.IsSelected && this.seriesList.Items.Count > 0)
            {
                M3UEntry entry = this.SeriesSourceCollectionView.CurrentItem as M3UEntry;

                if (entry != null && (this.GetSelectedEntry() == null || entry.Index != this.GetSelectedEntry().Index || (entry.Index == this.GetSelectedEntry().Index && !this.mediaPlayer.IsPlaying)))
                {
                    // Same rules as series double-click. A UserPass entry at seriesDepth 3 or
                    // above, and a Mag entry with a URL at 4 or above, fall through to PlayEntry.
                    if (this.GetPortalType() == PortalType.UserPass && this.seriesDepth < 3 && entry.Url.IsNullOrEmpty())
                    {
                        this.OpenSeriesItem(entry.Id, entry.Id, entry.Title, this.seriesDepth);
                        this.seriesDepth++;
                        return;
                    }
                    if (this.GetPortalType() == PortalType.Mac)
                    {
                        if (entry.Url.IsNullOrEmpty() || this.seriesDepth < 4)
                        {
                            this.OpenSeriesItem(entry.Id, entry.StreamType, entry.Title, this.seriesDepth);
                            this.seriesDepth++;
                            return;
                        }
                    }
                    this.PlayEntry(entry);
                    return;
                }
            }
            else if (this.favoriteTab.IsSelected && this.favoriteList.Items.Count > 0)
            {
                M3UEntry entry = this.FavoriteSourceCollectionView.CurrentItem as M3UEntry;

                // Favourites skip all drill-down checks and always go to PlayEntry once the index
                // and playing test passes.
                if (entry != null && (this.GetSelectedEntry() == null || entry.Index != this.GetSelectedEntry().Index || (entry.Index == this.GetSelectedEntry().Index && !this.mediaPlayer.IsPlaying)))
                {
                    this.PlayEntry(entry);
                }
            }
        }
        #endregion /InvokePlay
    }
}
