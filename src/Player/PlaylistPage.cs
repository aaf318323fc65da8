/*
 * Builds a WPF page that shows a playlist's live channels, films, series and favourites in four
 * filterable collection views and drives an mpv player. The constructor reads saved font, logo and
 * volume settings and adapts the user agent and expiry date from the account. Then, depending on
 * the portal type, it either starts a background loader for each non-empty section or wraps the
 * live entries directly and hides the other tabs. Every item collection and view exists once the
 * constructor returns, so bindings never see a null view. Settings-backed properties clamp their
 * values and write them straight back to the shared configuration.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using libmpv;
using libthemes.Controls;
using belreren;
using belreren.Classes;
using belreren.Controls.Clock;
using belreren.Controls.Epg;
using belreren.Controls.Notification;
using belreren.Controls.Schedule;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using belreren.Helpers;
using libmpv.Collections;
using libmpv.Extensions;
using libmpv.Host;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using libmpv.Player;
using System.Threading;
using System.Collections;
using System.ComponentModel;
using libthemes.Controls.Loaders;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;
using System.Windows.Shell;

#pragma warning disable
namespace Player
{
    public sealed partial class PlaylistPage : Page, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Length of a slide animation, 300 ms.
        /// </summary>
        private Duration slideDuration = new Duration(TimeSpan.FromMilliseconds(300d));

        /// <summary>
        /// Created near the end of the constructor, so any member that touches it must not run
        /// before that point.
        /// </summary>
        private IMpvPlayer mediaPlayer;

        /// <summary>
        /// The DispatcherTimer fields below are created disabled where they are built here, so they
        /// tick only after other code enables them.
        /// </summary>
        private DispatcherTimer seekSyncTimer;

        private DispatcherTimer statusTimer;

        private DispatcherTimer infoTimer;

        private DispatcherTimer clockTimer;

        private DateTime lastMouseMoveTime;

        private Point lastMousePosition;

        private DispatcherTimer controlsVisibilityTimer;

        private DispatcherTimer scheduleTimer;

        private CancellationTokenSource loadCancellation;

        private CancellationTokenSource restoreCancellation;

        private CancellationTokenSource logoCancellation;

        private CancellationTokenSource playCancellation;

        private MagEpgItem currentEpgItem;

        private IList<M3UEntry> liveSnapshot;

        private IList<M3UEntry> vodSnapshot;

        private IList<M3UEntry> seriesSnapshot;

        private ManualObservableCollection<M3UEntry> liveEntries;

        private ManualObservableCollection<M3UEntry> vodEntries;

        private ManualObservableCollection<M3UEntry> seriesEntries;

        private ManualObservableCollection<M3UEntry> favoriteEntries;

        private Storyboard fadeOutStoryboard;

        private Storyboard fadeInStoryboard;

        /// <summary>
        /// Initial text, taken from a decoded string constant.
        /// </summary>
        private string currentAspectRatio = StringDecoder.DecodeString(-1409462489);

        private int seriesDepth = 1;

        private int vodPage = 1;

        private int windowMode;

        private bool isDisposed;

        /// <summary>
        /// Default user agent. It is readonly, so only the constructor can swap it for the
        /// account's own agent; accounts with a blank agent keep this value.
        /// </summary>
        private readonly string userAgent = StringDecoder.DecodeString(-1409465705);

        private readonly bool forceUserAgent;

        /// <summary>
        /// loadingEntryLock, userInfoLock and snapshotLock each guard one flag, so the flags can be
        /// read and written from worker threads and the UI thread without torn or stale reads.
        /// </summary>
        private readonly object loadingEntryLock = new object();

        private readonly object userInfoLock = new object();

        private readonly object snapshotLock = new object();

        private string playbackUrl;

        private PortalType portalType;

        private readonly IRelayCommand clearSearchCommand;

        private RepeatMode repeatMode;

        private MagUserInfo userInfo;

        private M3UEntry selectedEntry;

        private bool showLogo;

        private bool playerInitialized;

        private bool loadingEntry;

        private bool takingSnapshot;

        private bool fetchingUserInfo;

        private ListCollectionView liveView;

        private ListCollectionView vodView;

        private ListCollectionView seriesView;

        private ListCollectionView favoriteView;

        private string filterText;

        private bool isFullscreen;

        private bool playlistOpen;

        private bool isPlaying;

        private Visibility mediaLoadedVisibility = Visibility.Collapsed;

        private bool isMuted;

        private double playerPosition;

        /// <summary>
        /// Placeholder length of 100 until real media reports its duration, so a seek slider bound
        /// to it has a non-zero range.
        /// </summary>
        private double playerDuration = 100D;

        /// <summary>
        /// Shown in place of a time until playback supplies one.
        /// </summary>
        private string positionLabel = @"--:--";

        private string durationLabel = @"--:--";

        /// <summary>
        /// Both volume fields start from the saved configuration when the page is created, before
        /// the constructor body runs.
        /// </summary>
        private double maxVolumeLevel = MainWindow.ConfigMng.Instance.MaxVolume;

        private double volumeLevel = MainWindow.ConfigMng.Instance.Volume;

        /// <summary>
        /// Default font sizes, replaced in the constructor by the saved values through the clamping
        /// setters.
        /// </summary>
        private double playerFontSize = 13.667D;

        private double clockFontSize = 26.667D;

        private string notificationText = string.Empty;

        private MagEpgItem epgItem;

        private ObservableCollection<MagEpgItem> epgItems;

        private bool buffering;

        private bool isDraggingWindow;

        private PropertyChangedEventHandler propertyChangedHandler;

        private bool contentLoaded;

        /// <summary>
        /// Set to 1 when a load finds no host to load from, and when a load is cancelled.
        /// </summary>
        private int pendingAction;

        private int loadStatus;

        /// <summary>
        /// Released each time the page closes.
        /// </summary>
        private static readonly SemaphoreSlim AppShutdown = new SemaphoreSlim(0);

        #endregion Fields

        #region Controls

        /// <summary>
        /// Elements named in the page's XAML, assigned by InitializeComponent before the
        /// constructor body uses them.
        /// </summary>
        internal PlaylistPage playlistPage;

        internal Grid MainGrid;

        internal VideoView VideoView;

        internal ContextMenu PlayerContextMenu;

        internal MenuItem copyUrlMenuItem;

        internal MenuItem aspectRatioMenu;

        internal MenuItem recordMenu;

        internal MenuItem recordMenuItem;

        internal MenuItem audioTrackMenu;

        internal MenuItem audioDeviceMenu;

        internal MenuItem videoTrackMenu;

        internal MenuItem subtitleTrackMenu;

        internal MenuItem subtitleSearchMenuItem;

        internal Grid HeaderGrid;

        internal Grid titleGrid;

        internal Image channelLogo;

        internal TextBlock statusText;

        internal Button syncButton;

        internal Border playlistBorder;

        internal Path playlistHandleIcon;

        internal Grid playlistGrid;

        internal Button hidePlaylistButton;

        internal TextBlock LiveHeaderText;

        internal TextBlock ChannelNameText;

        internal Button addFavoriteButton;

        internal Path FavoriteIconPath;

        internal TabItem LiveTab;

        internal Button LiveHeaderButton;

        internal DataGrid liveList;

        internal TabItem VodTab;

        internal Button VodHeaderButton;

        internal DataGrid vodList;

        internal TabItem SeriesTab;

        internal Button SeriesHeaderButton;

        internal DataGrid seriesList;

        internal TabItem favoriteTab;

        internal DataGrid favoriteList;

        internal LoadingIndicator recordingIndicator;

        internal TextBlock scheduleText;

        internal Grid controlsGrid;

        internal Slider progressBar;

        internal Button volumeButton;

        internal Slider volumeSlider;

        internal StackPanel controlsPanel;

        internal Button previousButton;

        internal Button playPauseButton;

        internal Button nextButton;

        internal Button resetButton;

        internal Button repeatButton;

        internal Path repeatIcon;

        internal Button recordToggleButton;

        internal Path recordIcon;

        internal Button pictureButton;

        internal Popup settingsPopup;

        internal Slider contrastSlider;

        internal Slider brightnessSlider;

        internal Slider saturationSlider;

        internal Slider hueSlider;

        internal Button alwaysOnTopButton;

        internal Button reloadButton;

        internal Grid resizeGrip;

        internal DigitalClock digitalClock;

        internal PlayerNotifications notifications;

        internal KeyboardControl keyboardControl;

        internal GuideChannelView ChannelGuideView;

        internal GuideView GuideView;

        internal RecordingSchedule recordingSchedule;

        internal SubtitleSearchPanel subtitleSearchPanel;

        internal LoadingIndicator BufferingIndicator;

        internal Grid overlayGrid;

        #endregion Controls

        #region Constructors

        public PlaylistPage(Account acc, PlaylistData entries)
        {
            // Must come first: every named control used below is null until this call assigns it.
            InitializeComponent();

            // Users configured the font
            PlayerFont = MainWindow.ConfigMng.Instance.PlayerFontSize;

            DigitalClockFontSize = MainWindow.ConfigMng.Instance.DigitalClockFontSize;
            SetShowLogo(MainWindow.ConfigMng.Instance.IsLogo);

            // The field is written, not MaxVolume, whose setter calls mediaPlayer, which does not
            // exist yet.
            if (MaxVolume == 0d)
                maxVolumeLevel = MainWindow.ConfigMng.Instance.MaxVolume;

            // Writes the field and the setting directly instead of using VolumePlayer, whose
            // setter calls mediaPlayer, which does not exist yet. It also shows no volume
            // notification. For example, a saved volume of 150 with a maximum of 130 becomes 130
            // in both places.
            if (VolumePlayer > MaxVolume)
            {
                MainWindow.ConfigMng.Instance.Volume = MaxVolume;
                volumeLevel = MaxVolume;
            }

            // FindResource throws when the key is missing, and the cast throws when the resource
            // is not a Storyboard, so both keys must exist in the page's resources.
            fadeOutStoryboard = FindTypedResource<Storyboard>(@"FadeOutAnimation");
            fadeInStoryboard = FindTypedResource<Storyboard>(@"FadeInAnimation");

            if (acc != null)
            {
                // A non-blank account agent replaces the default and brings its own force flag.
                // Its placeholders are filled with a fixed word, e.g. "App
                // ({devicemake}/{devicemodel})" becomes "App (Unknown/Unknown)".
                var ua = acc.UserAgent.TrimFast();
                if (ua.Any())
                {
                    forceUserAgent = acc.ForceUserAgent;
                    userAgent = ua.Replace(@"{devicemodel}", @"Unknown").Replace(@"{devicemake}", @"Unknown");
                }
                else forceUserAgent = false;

                SetUserInfo(entries.AccountInfo);
                SetPortalType(entries.EntryType);

                long timestamp;
                // An all-digit exp_date is treated as a Unix timestamp and replaced in place by
                // its formatted text. A value of 0 is left as it is. The change is made on the
                // MagUserInfo object received from the playlist data.
                if (GetUserInfo() != null && GetUserInfo().exp_date.IsDigit())
                {
                    timestamp = GetUserInfo().exp_date.ParseLong();
                    if (timestamp > 0) GetUserInfo().exp_date = timestamp.UnixTimeStampToString();
                }

                // Portal (Mac) and UserPass playlists start a loader for each section that has data and
                // hide the tab or header button of each empty section. Every other portal type
                // gets only its live entries, wrapped without a loader, with the film and series
                // tabs hidden.
                switch (GetPortalType())
                {
                    case PortalType.Mac:
                    case PortalType.UserPass: // Process the playlist...

                        // Each Load call below creates its collection and view before its
                        // background task starts, so the fallback creation after the switch skips
                        // the sections loaded here.
                        if (entries.Entry != null && entries.Entry.Count > 0) LoadLiveChannels(entries.Entry);
                        else LiveHeaderButton.Visibility = Visibility.Collapsed;

                        if (entries.VodCategories != null && entries.VodCategories.Count > 0) LoadVodItems(entries.VodCategories);
                        else
                        {
                            VodTab.Visibility = Visibility.Collapsed;
                            VodHeaderButton.Visibility = Visibility.Collapsed;
                        }

                        if (entries.SeriesCategories != null && entries.SeriesCategories.Count > 0) LoadSeriesItems(entries.SeriesCategories);
                        else
                        {
                            SeriesTab.Visibility = Visibility.Collapsed;
                            SeriesHeaderButton.Visibility = Visibility.Collapsed;
                        }

                        if (entries.FavoriteEntry != null && entries.FavoriteEntry.Count > 0) LoadFavorites(entries.FavoriteEntry);
                        else favoriteTab.Visibility = Visibility.Collapsed;

                        // Hidden rather than Collapsed for UserPass, so the button keeps its
                        // layout space while staying invisible; portal (Mac) playlists show it.
                        addFavoriteButton.Visibility = GetPortalType() == PortalType.UserPass ? Visibility.Hidden : Visibility.Visible;
                        break;

                    default: // Xtream codes or Stalker - still need to populate collections.

                        // The cast requires entries.Entry to be a List<M3UEntry>; any other IList
                        // type throws InvalidCastException here.
                        liveEntries = new ManualObservableCollection<M3UEntry>((List<M3UEntry>)entries.Entry);
                        LiveSourceCollectionView = new ListCollectionView(liveEntries);

                        // Prevents double loading
                        VodTab.Visibility = Visibility.Collapsed;
                        SeriesTab.Visibility = Visibility.Collapsed;

                        if (entries.FavoriteEntry != null && entries.FavoriteEntry.Count > 0) LoadFavorites(entries.FavoriteEntry);
                        else favoriteTab.Visibility = Visibility.Collapsed;

                        LiveHeaderButton.Visibility = Visibility.Collapsed;
                        VodHeaderButton.Visibility = Visibility.Collapsed;
                        SeriesHeaderButton.Visibility = Visibility.Collapsed;
                        syncButton.Visibility = Visibility.Collapsed;
                        addFavoriteButton.Visibility = Visibility.Hidden;
                        // Logos are switched off for these portal types after favourites start
                        // loading; LoadFavorites reads no logo setting, so its loader is
                        // unaffected.
                        SetShowLogo(false);
                        break;
                }

                ChannelNameText.Text = acc.Name;
                // Both the header text and playbackUrl receive the account name.
                SetPlaybackUrl(acc.Name);
            }
            else
            {
                // Without an account there is no playlist, so every tab, header button and account
                // label is hidden and only the player remains usable.
                SetPlaybackUrl(string.Empty);
                LiveHeaderText.Visibility = Visibility.Collapsed;
                ChannelNameText.Visibility = Visibility.Collapsed;
                addFavoriteButton.Visibility = Visibility.Collapsed;
                LiveHeaderButton.Visibility = Visibility.Collapsed;
                VodTab.Visibility = Visibility.Collapsed;
                SeriesTab.Visibility = Visibility.Collapsed;
                favoriteTab.Visibility = Visibility.Collapsed;
                SeriesHeaderButton.Visibility = Visibility.Collapsed;
                syncButton.Visibility = Visibility.Collapsed;
                VodHeaderButton.Visibility = Visibility.Collapsed;
                SetShowLogo(false);
                forceUserAgent = false;
            }

            windowMode = 2;

            clearSearchCommand = new RelayCommand(ClearFilter);

            videoTrackMenu.IsEnabled = false;
            audioTrackMenu.IsEnabled = false;
            subtitleTrackMenu.IsEnabled = false;
            subtitleSearchMenuItem.IsEnabled = false;

            // Creates an empty collection and view for any section that was not loaded above. For
            // example, an M3U playlist with no VOD categories still gets an empty
            // VodSourceCollectionView, so its grid binding is never null.
            if (liveEntries == null) LiveSourceCollectionView = new ListCollectionView(liveEntries = new ManualObservableCollection<M3UEntry>());
            if (vodEntries == null) VodSourceCollectionView = new ListCollectionView(vodEntries = new ManualObservableCollection<M3UEntry>());
            if (seriesEntries == null) SeriesSourceCollectionView = new ListCollectionView(seriesEntries = new ManualObservableCollection<M3UEntry>());
            if (favoriteEntries == null) FavoriteSourceCollectionView = new ListCollectionView(favoriteEntries = new ManualObservableCollection<M3UEntry>());

            // The saved volume is truncated to an int here, e.g. 57.8 starts playback at 57. The
            // ceiling comes from the already-checked field.
            mediaPlayer = new MpvPlayer
            {
                Loop = false,
                MaxVolume = maxVolumeLevel,
                Volume = (int)MainWindow.ConfigMng.Instance.Volume,
                AutoPlay = true,
                KeepOpen = KeepOpen.Yes
            };

            // A 500 ms Background-priority timer, created stopped; its handler runs only after
            // some other code enables it.
            statusTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromMilliseconds(500d),
                IsEnabled = false
            };
            statusTimer.Tick += (sender, e) => OnPlaybackTick();

            // Two-second timer for OnScheduleTick, also created stopped.
            scheduleTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromSeconds(2d),
                IsEnabled = false
            };
            scheduleTimer.Tick += OnScheduleTick;

            // One-second timer that refreshes the media info, created stopped like the others.
            infoTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromSeconds(1d),
                IsEnabled = false
            };
            infoTimer.Tick += (sender, e) => ShowMediaInfo();
        }
        #endregion Constructors

        #region Accessors

        private string GetPlaybackUrl() => playbackUrl;

        private void SetPlaybackUrl(string value) => playbackUrl = value;

        private PortalType GetPortalType() => portalType;

        private void SetPortalType(PortalType value) => portalType = value;

        private RepeatMode GetRepeatMode() => repeatMode;

        private void SetRepeatMode(RepeatMode value) => repeatMode = value;

        private MagUserInfo GetUserInfo() => userInfo;

        private void SetUserInfo(MagUserInfo value) => userInfo = value;

        private M3UEntry GetSelectedEntry() => selectedEntry;

        private void SetSelectedEntry(M3UEntry value) => selectedEntry = value;

        private bool GetShowLogo() => showLogo;

        private void SetShowLogo(bool value) => showLogo = value;

        private bool IsPlayerInitialized() => playerInitialized;

        private void SetPlayerInitialized(bool value) => playerInitialized = value;

        /// <summary>
        /// Locked accessors: each flag is read and written only inside its own lock. The
        /// player-initialized flag has no lock.
        /// </summary>
        private bool IsLoadingEntry()
        {
            lock (loadingEntryLock)
            {
                return loadingEntry;
            }
        }

        private void SetLoadingEntry(bool value)
        {
            lock (loadingEntryLock)
            {
                loadingEntry = value;
            }
        }

        private bool IsTakingSnapshot()
        {
            lock (snapshotLock)
            {
                return takingSnapshot;
            }
        }

        private void SetTakingSnapshot(bool value)
        {
            lock (snapshotLock)
            {
                takingSnapshot = value;
            }
        }

        private bool IsFetchingUserInfo()
        {
            lock (userInfoLock)
            {
                return fetchingUserInfo;
            }
        }

        private void SetFetchingUserInfo(bool value)
        {
            lock (userInfoLock)
            {
                fetchingUserInfo = value;
            }
        }

        #endregion Accessors

        #region Properties

        public IRelayCommand SearchBoxClearCommand
        {
            get => clearSearchCommand;
        }

        /// <summary>
        /// The four view setters cast to ListCollectionView, so assigning any other ICollectionView
        /// type throws InvalidCastException. Each setter raises a change notification so bound
        /// grids pick up the new view.
        /// </summary>
        public ICollectionView LiveSourceCollectionView
        {
            get => liveView;
            set
            {
                liveView = (ListCollectionView)value;
                OnPropertyChanged(nameof(LiveSourceCollectionView));
            }
        }

        public ICollectionView VodSourceCollectionView
        {
            get => vodView;
            set
            {
                vodView = (ListCollectionView)value;
                OnPropertyChanged(nameof(VodSourceCollectionView));
            }
        }

        public ICollectionView SeriesSourceCollectionView
        {
            get => seriesView;
            set
            {
                seriesView = (ListCollectionView)value;
                OnPropertyChanged(nameof(SeriesSourceCollectionView));
            }
        }

        public ICollectionView FavoriteSourceCollectionView
        {
            get => favoriteView;
            set
            {
                favoriteView = (ListCollectionView)value;
                OnPropertyChanged(nameof(FavoriteSourceCollectionView));
            }
        }

        public string FilterText
        {
            get => filterText;
            set
            {
                filterText = value;

                // Applies to the selected tab only, checked in the order live, VOD, series. When
                // none of those is selected, the favourites view is changed. An empty text removes
                // that view's filter and shows all rows. A filter set on one tab stays active
                // after switching to another tab, because only the selected tab's view is touched.
                if (filterText.IsNullOrEmpty())
                {
                    if (LiveTab.IsSelected) LiveSourceCollectionView.Filter = null;
                    else
                    {
                        if (VodTab.IsSelected) VodSourceCollectionView.Filter = null;
                        else
                        {
                            if (SeriesTab.IsSelected) SeriesSourceCollectionView.Filter = null;
                            else FavoriteSourceCollectionView.Filter = null;
                        }
                    }
                }
                else
                {
                    // Each tab has its own predicate, chosen by which tab is currently selected.
                    if (LiveTab.IsSelected) LiveSourceCollectionView.Filter = IsMatchingLive;
                    else
                    {
                        if (VodTab.IsSelected) VodSourceCollectionView.Filter = IsMatchingVod;
                        else
                        {
                            if (SeriesTab.IsSelected) SeriesSourceCollectionView.Filter = IsMatchingSeries;
                            else FavoriteSourceCollectionView.Filter = IsMatchingFavorite;
                        }
                    }
                }

                OnPropertyChanged(nameof(FilterText));
            }
        }

        public bool ToggleFullscreenState
        {
            get => isFullscreen;
            set
            {
                isFullscreen = value;
                OnPropertyChanged(nameof(ToggleFullscreenState));
            }
        }

        public bool TogglePlaylist
        {
            get => playlistOpen;
            set
            {
                playlistOpen = value;
                OnPropertyChanged(nameof(TogglePlaylist));
            }
        }

        public bool ToggleIsPlaying
        {
            get => isPlaying;
            set
            {
                isPlaying = value;
                OnPropertyChanged(nameof(ToggleIsPlaying));
            }
        }

        public Visibility MediaLoadedVisibility
        {
            get => mediaLoadedVisibility;
            set
            {
                mediaLoadedVisibility = value;
                OnPropertyChanged(nameof(MediaLoadedVisibility));
            }
        }

        public bool ToggleIsMuted
        {
            get => isMuted;
            set
            {
                isMuted = value;
                OnPropertyChanged(nameof(ToggleIsMuted));
            }
        }

        public double PositionPlayer
        {
            get => playerPosition;
            set
            {
                playerPosition = value;
                OnPropertyChanged(nameof(PositionPlayer));
            }
        }

        public double DurationPlayer
        {
            get => playerDuration;
            set
            {
                playerDuration = value;
                OnPropertyChanged(nameof(DurationPlayer));
            }
        }

        public string PositionTime
        {
            get => positionLabel;
            set
            {
                positionLabel = value;
                OnPropertyChanged(nameof(PositionTime));
            }
        }

        public string DurationTime
        {
            get => durationLabel;
            set
            {
                durationLabel = value;
                OnPropertyChanged(nameof(DurationTime));
            }
        }

        /// <summary>
        /// Passes the new ceiling straight to mediaPlayer, so the player must already exist. The
        /// current volume is not re-clamped here; VolumePlayer clamps against this value only on
        /// its next assignment.
        /// </summary>
        public double MaxVolume
        {
            get => maxVolumeLevel;
            set
            {
                maxVolumeLevel = value;

                mediaPlayer.MaxVolume = maxVolumeLevel;
                OnPropertyChanged(nameof(MaxVolume));
            }
        }

        public double VolumePlayer
        {
            get => volumeLevel;
            set
            {
                // Clamps to the range 0 to MaxVolume before using the value. For example, with a
                // maximum of 130, 150 becomes 130 and -5 becomes 0. The notification shows the
                // truncated integer, so 57.8 is reported as 57. The clamped value is saved to the
                // configuration on every assignment.
                volumeLevel = value;
                if (volumeLevel < 0) volumeLevel = 0;
                else
                {
                    if (volumeLevel > maxVolumeLevel) volumeLevel = maxVolumeLevel;
                }

                mediaPlayer.Volume = volumeLevel;
                NotificationMessage = string.Format(belreren.Resources.Language.lang.VolumeSet, (int)volumeLevel);
                MainWindow.ConfigMng.Instance.Volume = volumeLevel;
                OnPropertyChanged(nameof(VolumePlayer));
            }
        }

        public double PlayerFont
        {
            get => playerFontSize;
            set
            {
                playerFontSize = value;
                // Any size below 8 is replaced by 12.667, e.g. 6 becomes 12.667 while 20 is kept.
                // The result is saved to the configuration.
                if (playerFontSize < 8) playerFontSize = 12.667;

                MainWindow.ConfigMng.Instance.PlayerFontSize = playerFontSize;
                OnPropertyChanged(nameof(PlayerFont));
            }
        }

        public double DigitalClockFontSize
        {
            get => clockFontSize;
            set
            {
                clockFontSize = value;
                // Sizes below 8 fall back to 26.667 before being saved.
                if (clockFontSize < 8) clockFontSize = 26.667;

                MainWindow.ConfigMng.Instance.DigitalClockFontSize = clockFontSize;
                OnPropertyChanged(nameof(DigitalClockFontSize));
            }
        }

        public string NotificationMessage
        {
            get => notificationText;
            set
            {
                // Stores the text and hands UpdateNotifications to the dispatcher helper for the
                // UI thread. Unlike the other properties, it raises no PropertyChanged.
                notificationText = value;
                DispatcherHelper.CheckBeginInvokeOnUI(UpdateNotifications);
            }
        }

        public MagEpgItem EpgNotification
        {
            get => epgItem;
            set
            {
                // Bundles the item with this page, then returns without showing anything when the
                // on-screen display setting is off. The incoming value is not stored in epgItem.
                var context = new EpgItemContext { Item = value, Page = this };
                if (!MainWindow.ConfigMng.Instance.IsOsd) return;

                DispatcherHelper.CheckBeginInvokeOnUI(context.Show);
            }
        }

        public ObservableCollection<MagEpgItem> EpgListItems
        {
            get => epgItems;
            set
            {
                epgItems = value;
                OnPropertyChanged(nameof(EpgListItems));
            }
        }

        public bool IsBuffering
        {
            get => buffering;

            set
            {
                // Raises the change notification only when the value actually changes, so repeated
                // buffering reports do not rebind the UI.
                if (buffering != value)
                {
                    buffering = value;
                    OnPropertyChanged(nameof(IsBuffering));
                }
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Each Load method follows the same steps: build a loader holding this page and the input
        /// list, create the section's collection and view on first use or clear the existing one,
        /// then start the loader on the thread pool without awaiting it. The method returns before
        /// any items arrive. Clearing first means a reload starts from an empty list instead of
        /// appending to old rows.
        /// </summary>
        public void LoadFavorites(IList channels)
        {
            var refresher = new FavoriteChannelLoader { Page = this, Channels = channels };

            if (favoriteEntries == null) FavoriteSourceCollectionView = new ListCollectionView(favoriteEntries = new ManualObservableCollection<M3UEntry>());
            else favoriteEntries.Clear();

            Task.Run(() => refresher.LoadChannelsAsync());
        }

        public void LoadLiveChannels(IList channels)
        {
            var host = new LiveCategoryLoader { Page = this, Items = channels };

            if (liveEntries == null) LiveSourceCollectionView = new ListCollectionView(liveEntries = new ManualObservableCollection<M3UEntry>());
            else liveEntries.Clear();

            // Logo size, visibility and fallback image are read now, so a later change to the logo
            // setting affects only later loads.
            host.LogoSize = MainWindow.ConfigMng.Instance.LogoSize;
            host.LogoVisibility = !GetShowLogo() ? Visibility.Collapsed : Visibility.Visible;
            host.Logo = !GetShowLogo() ? null : ImageAssets.FallbackImage;

            Task.Run(() => host.LoadAsync());
        }

        public void LoadVodItems(IList categories)
        {
            var loader = new VodCategoryLoader { Page = this, Items = categories };

            if (vodEntries == null) VodSourceCollectionView = new ListCollectionView(vodEntries = new ManualObservableCollection<M3UEntry>());
            else vodEntries.Clear();

            loader.LogoSize = MainWindow.ConfigMng.Instance.LogoSize;
            loader.LogoVisibility = !GetShowLogo() ? Visibility.Collapsed : Visibility.Visible;
            loader.Logo = !GetShowLogo() ? null : ImageAssets.FallbackImage;

            // This loader is started with StartLoad, while the others use LoadAsync.
            Task.Run(() => loader.StartLoad());
        }

        public void LoadSeriesItems(IList categories)
        {
            var loader = new SeriesCategoryLoader { Page = this, Items = categories };

            if (seriesEntries == null) SeriesSourceCollectionView = new ListCollectionView(seriesEntries = new ManualObservableCollection<M3UEntry>());
            else seriesEntries.Clear();

            loader.LogoSize = MainWindow.ConfigMng.Instance.LogoSize;
            loader.LogoVisibility = !GetShowLogo() ? Visibility.Collapsed : Visibility.Visible;
            loader.Logo = !GetShowLogo() ? null : ImageAssets.FallbackImage;

            Task.Run(() => loader.LoadAsync());
        }

        /// <summary>
        /// Throws when the key is not found in the resource lookup and throws InvalidCastException
        /// when the resource is not of type T.
        /// </summary>
        private T FindTypedResource<T>(string resourceKey) => (T)FindResource(resourceKey);

        private static T ConvertFromString<T>(string value) => (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);

        #endregion Methods

    }
}
