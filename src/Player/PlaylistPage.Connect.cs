using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using libmpv.Extensions;
using libmpv.Player;
using belreren.Helpers;
using belreren.M3U.Lib;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using static belreren.MainWindow;
using belreren.Pages.Other;
using belreren.Scheduling;

namespace Player
{
    public sealed partial class PlaylistPage : System.Windows.Controls.Page, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector
    {
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode]
        void System.Windows.Markup.IComponentConnector.Connect(int e, object s)
        {
            switch (e)
            {
                case 1:
                    playlistPage = (PlaylistPage)s;
                    playlistPage.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(OnPreviewKeyDownAsync);
                    playlistPage.SizeChanged += new System.Windows.SizeChangedEventHandler(OnPageSizeChanged);
                    return;
                case 2:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnClockAlignmentClick);
                    return;
                case 3:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnClockAlignmentClick);
                    return;
                case 4:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnClockAlignmentClick);
                    return;
                case 5:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnClockAlignmentClick);
                    return;
                case 6:
                    MainGrid = (System.Windows.Controls.Grid)s;
                    return;
                case 7:
                    VideoView = (libmpv.Host.VideoView)s;
                    VideoView.Loaded += new System.Windows.RoutedEventHandler(PlaylistPage_Loaded);
                    VideoView.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(OnPreviewKeyDownAsync);
                    return;
                case 8:
                    PlayerContextMenu = (System.Windows.Controls.ContextMenu)s;
                    return;
                case 9:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnOpenFileClick);
                    return;
                case 10:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnPasteUrlClick);
                    return;
                case 11:
                    copyUrlMenuItem = (System.Windows.Controls.MenuItem)s;
                    copyUrlMenuItem.Click += new System.Windows.RoutedEventHandler(OnCopyUrlClick);
                    return;
                case 12:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(ShowPlaylistHandle);
                    return;
                case 13:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(ResetPlaybackClick);
                    return;
                case 14:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnReloadClick);
                    return;
                case 15:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnSnapshotClick);
                    return;
                case 16:
                    aspectRatioMenu = (System.Windows.Controls.MenuItem)s;
                    return;
                case 17:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnAspectRatioMenuClick);
                    return;
                case 18:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnAspectRatioMenuClick);
                    return;
                case 19:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnAspectRatioMenuClick);
                    return;
                case 20:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnAspectRatioMenuClick);
                    return;
                case 21:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnAspectRatioMenuClick);
                    return;
                case 22:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnAspectRatioMenuClick);
                    return;
                case 23:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnAspectRatioMenuClick);
                    return;
                case 24:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnAspectRatioMenuClick);
                    return;
                case 25:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnAspectRatioMenuClick);
                    return;
                case 26:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnAspectRatioMenuClick);
                    return;
                case 27:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnCycleAspectRatioClick);
                    return;
                case 28:
                    recordMenu = (System.Windows.Controls.MenuItem)s;
                    return;
                case 29:
                    recordMenuItem = (System.Windows.Controls.MenuItem)s;
                    recordMenuItem.Click += new System.Windows.RoutedEventHandler(StartRecording);
                    return;
                case 30:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(StopRecording);
                    return;
                case 31:
                    audioTrackMenu = (System.Windows.Controls.MenuItem)s;
                    return;
                case 32:
                    audioDeviceMenu = (System.Windows.Controls.MenuItem)s;
                    return;
                case 33:
                    videoTrackMenu = (System.Windows.Controls.MenuItem)s;
                    return;
                case 34:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnLoadSubtitleClick);
                    return;
                case 35:
                    subtitleTrackMenu = (System.Windows.Controls.MenuItem)s;
                    return;
                case 36:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnInfoClick);
                    return;
                case 37:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnPlaylistButtonClick);
                    return;
                case 38:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(ToggleDigitalClock);
                    return;
                case 39:
                    subtitleSearchMenuItem = (System.Windows.Controls.MenuItem)s;
                    subtitleSearchMenuItem.Click += new System.Windows.RoutedEventHandler(ShowSubtitleSearch);
                    return;
                case 40:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(ToggleKeyboardControl);
                    return;
                case 41:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnStopClick);
                    return;
                case 42:
                    HeaderGrid = (System.Windows.Controls.Grid)s;
                    return;
                case 43:
                    titleGrid = (System.Windows.Controls.Grid)s;
                    titleGrid.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnPlayerMouseDown);
                    return;
                case 44:
                    channelLogo = (System.Windows.Controls.Image)s;
                    return;
                case 45:
                    statusText = (System.Windows.Controls.TextBlock)s;
                    return;
                case 46:
                    syncButton = (System.Windows.Controls.Button)s;
                    syncButton.Click += new System.Windows.RoutedEventHandler(SyncPosition);
                    return;
                case 47:
                    playlistBorder = (System.Windows.Controls.Border)s;
                    playlistBorder.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnPlaylistHandleClick);
                    return;
                case 48:
                    playlistHandleIcon = (System.Windows.Shapes.Path)s;
                    return;
                case 49:
                    playlistGrid = (System.Windows.Controls.Grid)s;
                    return;
                case 50:
                    hidePlaylistButton = (System.Windows.Controls.Button)s;
                    hidePlaylistButton.Click += new System.Windows.RoutedEventHandler(HidePlaylist);
                    return;
                case 51:
                    LiveHeaderText = (System.Windows.Controls.TextBlock)s;
                    return;
                case 52:
                    ChannelNameText = (System.Windows.Controls.TextBlock)s;
                    return;
                case 53:
                    addFavoriteButton = (System.Windows.Controls.Button)s;
                    addFavoriteButton.Click += (sender, e) => AddCurrentToFavorites();
                    return;
                case 54:
                    FavoriteIconPath = (System.Windows.Shapes.Path)s;
                    return;
                case 55:
                    LiveTab = (System.Windows.Controls.TabItem)s;
                    return;
                case 56:
                    LiveHeaderButton = (System.Windows.Controls.Button)s;
                    LiveHeaderButton.Click += new System.Windows.RoutedEventHandler(OnClearSearchClick);
                    return;
                case 57:
                    liveList = (System.Windows.Controls.DataGrid)s;
                    return;
                case 58:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnOpenFileClick);
                    return;
                case 59:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnPasteUrlClick);
                    return;
                case 60:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnRemoveLiveClick);
                    return;
                case 61:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnClearLiveClick);
                    return;
                case 62:
                    VodTab = (System.Windows.Controls.TabItem)s;
                    return;
                case 63:
                    VodHeaderButton = (System.Windows.Controls.Button)s;
                    VodHeaderButton.Click += new System.Windows.RoutedEventHandler(OnClearSearchClick);
                    return;
                case 64:
                    vodList = (System.Windows.Controls.DataGrid)s;
                    return;
                case 65:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnRemoveVodClick);
                    return;
                case 66:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnClearVodClick);
                    return;
                case 67:
                    SeriesTab = (System.Windows.Controls.TabItem)s;
                    return;
                case 68:
                    SeriesHeaderButton = (System.Windows.Controls.Button)s;
                    SeriesHeaderButton.Click += new System.Windows.RoutedEventHandler(OnClearSearchClick);
                    return;
                case 69:
                    seriesList = (System.Windows.Controls.DataGrid)s;
                    return;
                case 70:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnRemoveSeriesClick);
                    return;
                case 71:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnClearSeriesClick);
                    return;
                case 72:
                    favoriteTab = (System.Windows.Controls.TabItem)s;
                    return;
                case 73:
                    favoriteList = (System.Windows.Controls.DataGrid)s;
                    return;
                case 74:
                    ((System.Windows.Controls.MenuItem)s).Click += new System.Windows.RoutedEventHandler(OnRemoveFavoriteClick);
                    return;
                case 75:
                    recordingIndicator = (libthemes.Controls.Loaders.LoadingIndicator)s;
                    return;
                case 76:
                    scheduleText = (System.Windows.Controls.TextBlock)s;
                    return;
                case 77:
                    controlsGrid = (System.Windows.Controls.Grid)s;
                    controlsGrid.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(OnPageMouseDown);
                    return;
                case 78:
                    progressBar = (System.Windows.Controls.Slider)s;
                    progressBar.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(OnSeekBarMouseDown);
                    progressBar.PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(OnSeekBarMouseUp);
                    return;
                case 79:
                    ((System.Windows.Controls.Grid)s).PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(OnPageMouseDown);
                    return;
                case 80:
                    volumeButton = (System.Windows.Controls.Button)s;
                    volumeButton.Click += new System.Windows.RoutedEventHandler(OnMuteClick);
                    return;
                case 81:
                    volumeSlider = (System.Windows.Controls.Slider)s;
                    return;
                case 82:
                    controlsPanel = (System.Windows.Controls.StackPanel)s;
                    return;
                case 83:
                    previousButton = (System.Windows.Controls.Button)s;
                    previousButton.Click += new System.Windows.RoutedEventHandler(OnPreviousItemClick);
                    return;
                case 84:
                    playPauseButton = (System.Windows.Controls.Button)s;
                    playPauseButton.Click += new System.Windows.RoutedEventHandler(OnPlayPauseClick);
                    return;
                case 85:
                    nextButton = (System.Windows.Controls.Button)s;
                    nextButton.Click += new System.Windows.RoutedEventHandler(OnNextItemClick);
                    return;
                case 86:
                    resetButton = (System.Windows.Controls.Button)s;
                    resetButton.Click += new System.Windows.RoutedEventHandler(ResetPlaybackClick);
                    return;
                case 87:
                    repeatButton = (System.Windows.Controls.Button)s;
                    repeatButton.Click += new System.Windows.RoutedEventHandler(ToggleRepeatMode);
                    return;
                case 88:
                    repeatIcon = (System.Windows.Shapes.Path)s;
                    return;
                case 89:
                    recordToggleButton = (System.Windows.Controls.Button)s;
                    recordToggleButton.Click += new System.Windows.RoutedEventHandler(ToggleRecording);
                    return;
                case 90:
                    recordIcon = (System.Windows.Shapes.Path)s;
                    return;
                case 91:
                    pictureButton = (System.Windows.Controls.Button)s;
                    pictureButton.Click += new System.Windows.RoutedEventHandler(ToggleSettingsPopup);
                    return;
                case 92:
                    settingsPopup = (System.Windows.Controls.Primitives.Popup)s;
                    return;
                case 93:
                    contrastSlider = (System.Windows.Controls.Slider)s;
                    contrastSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(OnContrastChanged);
                    return;
                case 94:
                    ((System.Windows.Controls.Button)s).Click += new System.Windows.RoutedEventHandler(ResetContrast);
                    return;
                case 95:
                    brightnessSlider = (System.Windows.Controls.Slider)s;
                    brightnessSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(OnBrightnessChanged);
                    return;
                case 96:
                    ((System.Windows.Controls.Button)s).Click += new System.Windows.RoutedEventHandler(ResetBrightness);
                    return;
                case 97:
                    saturationSlider = (System.Windows.Controls.Slider)s;
                    saturationSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(OnSaturationChanged);
                    return;
                case 98:
                    ((System.Windows.Controls.Button)s).Click += new System.Windows.RoutedEventHandler(ResetSaturation);
                    return;
                case 99:
                    hueSlider = (System.Windows.Controls.Slider)s;
                    hueSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(OnHueChanged);
                    return;
                case 100:
                    ((System.Windows.Controls.Button)s).Click += new System.Windows.RoutedEventHandler(ResetHue);
                    return;
                case 101:
                    alwaysOnTopButton = (System.Windows.Controls.Button)s;
                    alwaysOnTopButton.Click += new System.Windows.RoutedEventHandler(OnSwitchStateClick);
                    return;
                case 102:
                    reloadButton = (System.Windows.Controls.Button)s;
                    reloadButton.Click += new System.Windows.RoutedEventHandler(OnReloadClick);
                    return;
                case 103:
                    resizeGrip = (System.Windows.Controls.Grid)s;
                    resizeGrip.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(BeginWindowDrag);
                    resizeGrip.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(EndWindowDrag);
                    resizeGrip.MouseMove += new System.Windows.Input.MouseEventHandler(ResizeWindowOnDrag);
                    return;
                case 104:
                    digitalClock = (belreren.Controls.Clock.DigitalClock)s;
                    return;
                case 105:
                    notifications = (belreren.Controls.Notification.PlayerNotifications)s;
                    return;
                case 106:
                    keyboardControl = (belreren.Controls.Notification.KeyboardControl)s;
                    return;
                case 107:
                    ChannelGuideView = (belreren.Controls.Epg.GuideChannelView)s;
                    ChannelGuideView.CancelEpgClick += new System.Windows.RoutedEventHandler(OnHideEpgClick);
                    return;
                case 108:
                    GuideView = (belreren.Controls.Epg.GuideView)s;
                    GuideView.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(OnShowEpgClick);
                    return;
                case 109:
                    recordingSchedule = (belreren.Controls.Schedule.RecordingSchedule)s;
                    recordingSchedule.OkRecClick += new System.Windows.RoutedEventHandler(ScheduleRecording);
                    recordingSchedule.CancelRecClick += new System.Windows.RoutedEventHandler(OnScheduleStopRequested);
                    return;
                case 110:
                    subtitleSearchPanel = (SubtitleSearchPanel)s;
                    subtitleSearchPanel.DownloadFinished += new belreren.Controls.Subtitles.DownloadedSubEventHandler(OnSubtitleDownloaded);
                    subtitleSearchPanel.CancelSubDownloaderClick += new System.Windows.RoutedEventHandler(HideSubtitleSearch);
                    return;
                case 111:
                    BufferingIndicator = (libthemes.Controls.Loaders.LoadingIndicator)s;
                    return;
                case 112:
                    overlayGrid = (System.Windows.Controls.Grid)s;
                    return;
                default:
                    contentLoaded = true;
                    return;
            }
        }

        private bool IsMatchingLive(object item)
        {
            return !(((M3UEntry)item).Title.FastIndexOfIgnoreCase(filterText) == -1);
        }

        private bool IsMatchingVod(object item)
        {
            return !(((M3UEntry)item).Title.FastIndexOfIgnoreCase(filterText) == -1);
        }

        private bool IsMatchingSeries(object item)
        {
            return !(((M3UEntry)item).Title.FastIndexOfIgnoreCase(filterText) == -1);
        }

        private bool IsMatchingFavorite(object item)
        {
            return !(((M3UEntry)item).Title.FastIndexOfIgnoreCase(filterText) == -1);
        }

        private void UpdateNotifications()
        {
            if (notificationText.IsNullOrEmpty())
            {
                notifications.Opacity = 0;
                return;
            }
            if (notifications.Opacity > 0)
            {
                FindTypedResource<Storyboard>(StringDecoder.DecodeString(-1409464151)).Begin(notifications);
            }
            else
            {
                FindTypedResource<Storyboard>(StringDecoder.DecodeString(-1409469714)).Begin(notifications);
            }
            OnPropertyChanged(StringDecoder.DecodeString(-1409469177));
        }

        private void OpenMedia(string path, int index)
        {
            var context = new OpenMediaContext();
            context.Page = this;
            context.FilePath = path;
            context.Index = index;
            context.Extension = context.FilePath.SafeExtension().FastToUpper();
            var loader = new PlaylistFileLoader();
            loader.Media = context;
            var extension = loader.Media.Extension;

            if (extension == StringDecoder.DecodeString(-1409470396)
                || extension == StringDecoder.DecodeString(-1409470351))
            {
                loadCancellation = new CancellationTokenSource();
                loader.WaitDialog = new PleaseWait();
                loader.WaitDialog.CancelClick += loader.OnCancelClicked;
                PushPage(loader.WaitDialog);
                liveEntries.Clear();
                Task.Run(new Func<Task>(loader.LoadEntriesAsync), loadCancellation.Token);
                return;
            }

            if (extension == StringDecoder.DecodeString(-1409470339)
                || extension == StringDecoder.DecodeString(-1409470358)
                || extension == StringDecoder.DecodeString(-1409470313)
                || extension == StringDecoder.DecodeString(-1409470308)
                || extension == StringDecoder.DecodeString(-1409469123)
                || extension == StringDecoder.DecodeString(-1409469142))
            {
                if (!mediaPlayer.IsMediaLoaded)
                {
                    return;
                }

                mediaPlayer.RemoveSubtitle();
                mediaPlayer.AddSubtitle(loader.Media.FilePath);
                NotificationMessage = (StringDecoder.DecodeString(-1409463436) + loader.Media.FilePath.SafeFileName());
                return;
            }

            if (StringTable.MediaExtensions.AnyEnumerable(loader.Media.MatchesExtension))
            {
                var builder = new LiveEntryBuilder { Context = loader };
                builder.Title = builder.Context.Media.FilePath.SafeFileName();
                builder.LogoSize = ConfigMng.Instance.LogoSize;
                builder.LogoVisible = !GetShowLogo() ? Visibility.Collapsed : Visibility.Visible;
                builder.Logo = !GetShowLogo() ? null : ImageAssets.FallbackImage;
                DispatcherHelper.CheckBeginInvokeOnUI(builder.AddLiveEntry);
            }
        }

        private void RebuildTrackMenus()
        {
            ClearTrackMenus();
            var trackList = mediaPlayer.TrackList;
            if (trackList != null && trackList.Count > 0)
            {
                if (trackList.TryGetValue(TrackType.Video, out var videoTracks) && videoTracks != null && videoTracks.Count > 1)
                {
                    var videoItems = new VideoTrackMenuBuilder();
                    videoItems.Page = this;
                    videoItems.SelectedValue = mediaPlayer.VideoTrack;
                    videoTracks.ForEachEnumerable(videoItems.AddMenuItem);

                    videoTrackMenu.IsEnabled = true;
                }

                if (trackList.TryGetValue(TrackType.Audio, out var audioTracks) && audioTracks != null && audioTracks.Count > 1)
                {
                    var audioItems = new AudioTrackMenuBuilder();
                    audioItems.Page = this;
                    audioItems.SelectedValue = mediaPlayer.AudioTrack;
                    audioTracks.ForEachEnumerable(audioItems.AddTrackMenuItem);

                    audioTrackMenu.IsEnabled = true;
                }

                if (trackList.TryGetValue(TrackType.Subtitle, out var subtitleTracks) && subtitleTracks != null && subtitleTracks.Count > 1)
                {
                    var subtitleItems = new SubtitleTrackMenuBuilder();
                    subtitleItems.Page = this;
                    subtitleItems.SelectedValue = mediaPlayer.SubtitleTrack;
                    subtitleTracks.ForEachEnumerable(subtitleItems.AddMenuItem);

                    subtitleTrackMenu.IsEnabled = true;
                }
            }
        }

        private void ClearTrackMenus()
        {
            var count = videoTrackMenu.Items.Count;
            if (count > 0)
            {
                for (var i = 0; i < count; ++i)
                {
                    if (videoTrackMenu.Items[i] is MenuItem item)
                    {
                        item.Click -= this.OnVideoTrackClick;
                    }
                }

                videoTrackMenu.Items.Clear();
                videoTrackMenu.IsEnabled = false;
            }

            count = audioTrackMenu.Items.Count;
            if (count > 0)
            {
                for (var i = 0; i < count; ++i)
                {
                    if (audioTrackMenu.Items[i] is MenuItem item)
                    {
                        item.Click -= this.OnAudioTrackClick;
                    }
                }

                audioTrackMenu.Items.Clear();
                audioTrackMenu.IsEnabled = false;
            }

            count = subtitleTrackMenu.Items.Count;
            if (count > 0)
            {
                for (var i = 0; i < count; ++i)
                {
                    if (subtitleTrackMenu.Items[i] is MenuItem item)
                    {
                        item.Click -= this.OnSubtitleTrackClick;
                    }
                }

                subtitleTrackMenu.Items.Clear();
                subtitleTrackMenu.IsEnabled = false;
            }
        }

        private void ResetTitle()
        {
            statusText.Text = string.Empty;
            NotificationMessage = StringDecoder.DecodeString(-1409469097);
            Log.Write(StringDecoder.DecodeString(-1409469106));
            this.ResetPlayerState();
        }

        private void DisableAndPlayCurrent()
        {
            subtitleSearchMenuItem.IsEnabled = false;
            CheckAspectRatioMenu(currentAspectRatio);
            PlayEntry(GetSelectedEntry());
            NotificationMessage = StringDecoder.DecodeString(-1409463513);
        }

        /// <summary>
        /// The entry after the current one in the selected tab's list, or null at the end of the list.
        /// </summary>
        private M3UEntry GetNextEntry()
        {
            DataGrid list = LiveTab.IsSelected ? liveList : VodTab.IsSelected ? vodList : SeriesTab.IsSelected ? seriesList : favoriteList;
            int next = list.Items.CurrentPosition + 1;
            return next < list.Items.Count ? list.Items.GetItemAt(next) as M3UEntry : null;
        }

        private void DisableAndPlayNext()
        {
            subtitleSearchMenuItem.IsEnabled = false;
            SelectNextSourceItem(true);
            NotificationMessage = StringDecoder.DecodeString(-1409463467);
        }

        private void OnMediaLoaded()
        {
            recordMenu.IsEnabled = true;
            copyUrlMenuItem.IsEnabled = true;
            MediaLoadedVisibility = Visibility.Visible;
            if (currentEpgItem != null)
            {
                EpgNotification = currentEpgItem;
            }

            NotificationMessage = (StringDecoder.DecodeString(-1409469047) + mediaPlayer.MediaTitle);
            subtitleSearchMenuItem.IsEnabled = true;
            Log.Write(StringDecoder.DecodeString(-1409468998) + mediaPlayer.MediaTitle + StringDecoder.DecodeString(-1409468985) + StringDecoder.DecodeString(-1409465586));
        }

        private void OnPlaybackTick()
        {
            if (mediaPlayer.IsPausedForCache)
            {
                IsBuffering = true;
            }
            else if (IsBuffering)
            {
                IsBuffering = false;
            }

            DurationPlayer = mediaPlayer.Duration;
            PositionPlayer = mediaPlayer.PlaybackTime;
            DurationTime = FormatTimeHelper.ConvertSecToTime(DurationPlayer);
            PositionTime = FormatTimeHelper.ConvertSecToTime(PositionPlayer);
        }

        private void ShowMediaInfo()
        {
            if (mediaPlayer.IsMediaLoaded)
            {
                mediaPlayer.ShowInfo();
                return;
            }

            infoTimer.Stop();
            mediaPlayer.ShowText(string.Empty, StringDecoder.DecodeString(-1409469992));
        }

        private void OnPlayRequested()
        {
            if (!ToggleIsPlaying)
            {
                ToggleIsPlaying = true;
                NotificationMessage = StringDecoder.DecodeString(-1409468980);
            }
        }

        private void OnPauseRequested()
        {
            if (ToggleIsPlaying)
            {
                ToggleIsPlaying = false;
                NotificationMessage = StringDecoder.DecodeString(-1409468956);
            }
        }

        private void AddEpgItem(XtreamEpgItems item)
        {
            if (item.description.TryGetFromBase64String(out var description))
            {
                var cut = description.FastIndexOfString(StringDecoder.DecodeString(-1409469411));
                if (cut != -1)
                {
                    description = description.UnsafeSubstring(0, cut);
                }

                item.description = description;
            }

            if (item.title.TryGetFromBase64String(out var title))
            {
                item.title = title;
            }

            EpgListItems.Add(new MagEpgItem() { name = item.title, descr = item.description, start_timestamp = item.start_timestamp, stop_timestamp = item.stop_timestamp, t_time = item.start, t_time_to = item.end });
        }

        private void SyncPosition(object sender, EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(this.SeekToPosition);
        }

        private void SeekToPosition()
        {
            mediaPlayer.Position = PositionPlayer;
        }

        private void OnRecordingStopped()
        {
            Log.Write(StringDecoder.DecodeString(-1409469391));
            StopRecording(null, new RoutedEventArgs());
        }

        private void StartRecording()
        {
            Log.Write(StringDecoder.DecodeString(-1409469362));
            if (ConfigMng.Instance.RecordingLocation.IsNullOrEmpty())
            {
                ConfigMng.Instance.RecordingLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), StringDecoder.DecodeString(-1409452536), StringDecoder.DecodeString(-1409452419));
            }

            if (ConfigMng.Instance.IsDigitalClock)
            {
                recordingIndicator.Margin = new Thickness(0.0, 95.0, 30.0, 0.0);
                scheduleText.Margin = new Thickness(0.0, 160.0, 30.0, 0.0);
            }
            else
            {
                recordingIndicator.Margin = new Thickness(0.0, 55.0, 30.0, 0.0);
                scheduleText.Margin = new Thickness(0.0, 120.0, 30.0, 0.0);
            }

            recordMenuItem.IsChecked = true;
            mediaPlayer.StartRecording(FileExtensions.BuildTimestampedPath(ConfigMng.Instance.RecordingLocation, StringDecoder.DecodeString(-1409469303), StringDecoder.DecodeString(-1409463765)));
            NotificationMessage = StringDecoder.DecodeString(-1409469255);
            try
            {
                recordIcon.Fill = FindTypedResource<Brush>(StringDecoder.DecodeString(-1409469232));
            }
            catch
            {
            }

            recordingIndicator.IsActive = true;
            var nextEntry = SchedulerService.GetNextEntry();
            if (!recordingSchedule.IsEnd || nextEntry is null)
            {
                scheduleText.Text = string.Empty;
                scheduleText.Visibility = Visibility.Collapsed;
                scheduleTimer.Stop();
                return;
            }

            scheduleText.Text = nextEntry.ToString();
        }

        private void OnScheduleStopped()
        {
            StopRecording(null, new RoutedEventArgs());
            Log.Write(StringDecoder.DecodeString(-1409469391));
        }

        private void OnScheduleCleared()
        {
            if (!recordingSchedule.IsStart)
            {
                scheduleTimer.Stop();
                SchedulerService.ClearSchedules();
                StopRecording(null, new RoutedEventArgs());
                Log.Write(StringDecoder.DecodeString(-1409469391));
            }
        }

        private void HidePlaylistHandle(object sender, EventArgs e)
        {
            playlistBorder.Visibility = Visibility.Collapsed;
            playlistPage.Focus();
        }

        private void ShowPlaylistHandle(object sender, EventArgs e)
        {
            playlistGrid.Visibility = Visibility.Collapsed;
            TogglePlaylist = false;
            if (controlsGrid.Opacity > 0.0)
            {
                var myStoryboard = FindTypedResource<Storyboard>(StringDecoder.DecodeString(-1409464070)).Clone();
                playlistBorder.Visibility = Visibility.Visible;
                myStoryboard.Begin(playlistBorder);
                var animation = new ThicknessAnimation(new Thickness(0.0, 0.0, 0.0, 0.0), slideDuration);
                playlistBorder.BeginAnimation(MarginProperty, animation);
            }
        }
    }
}
