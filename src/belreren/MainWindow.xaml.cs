/*
 * Shows the saved accounts as tiles or list rows and, on request, loads an account into a playlist
 * page stacked over that library. Static members give the pages one window instance, the settings
 * and the log. The settings load when the type is first used, before the constructor reads the
 * size and topmost state from them. Pages sit on a stack shown in PageFrame, and dialogs use a
 * separate DialogFrame. Each change to an account is saved to the store and followed by a rebuild
 * of the library panel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using belreren.Classes;
using belreren.Config;
using belreren.Controls.OpenDialog;
using belreren.Events;
using belreren.Extensions;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.Pages.Library;
using belreren.Pages.Other;
using belreren.Settings;
using libmpv.Extensions;
using Player;

namespace belreren
{
    /// <summary>
    /// The program's window: the account library, and over it the pages and dialogs that the
    /// library opens. Its static members are the settings, the log and the window calls that the
    /// pages use.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// ShowMainMenu, and any value other than the two modes, takes the default branch of
        /// SwitchState.
        /// </summary>
        public enum SwitchTarget { ShowMainMenu, FullScreenMode, AlwaysOnTop }

        /// <summary>
        /// Static initializers run in textual order, so the settings are loaded before Log reads
        /// RoamingDir from them.
        /// </summary>
        public static readonly SettingsMng ConfigMng = CreateConfig();
        /// <summary>
        /// The switch is a lambda, so IsLogging is read again on every write.
        /// </summary>
        public static readonly Logger Log = new Logger(Path.Combine(ConfigMng.RoamingDir, "log.txt"), () => ConfigMng.Instance.IsLogging);
        /// <summary>
        /// Set by the constructor; the static members below read it and need the window to exist.
        /// </summary>
        public static MainWindow Instance { get; private set; }

        private readonly Stack<Page> _pages = new Stack<Page>();
        private readonly AccountStore _library;
        /// <summary>
        /// Reads through Instance, so it is usable only after the window is constructed.
        /// </summary>
        public static AccountStore Library => Instance._library;
        /// <summary>
        /// Window state taken on entering full screen and restored on leaving it.
        /// </summary>
        private WindowState _stateBeforeFullScreen;

        private static SettingsMng CreateConfig()
        {
            var config = new SettingsMng();
            config.LoadConfig();
            return config;
        }

        public MainWindow()
        {
            // Set before anything else, so the static members work during the rest of
            // construction.
            Instance = this;
            InitializeComponent();
            Width = ConfigMng.Instance.Width;
            Height = ConfigMng.Instance.Height;
            Topmost = ConfigMng.Instance.IsAlwaysOnTop;
            if (ConfigMng.Instance.IsMaximized) WindowState = WindowState.Maximized;
            AccountStore.Folder = ConfigMng.RoamingDir;
            // The library file is the state file in the settings folder; AccountStore.Folder is
            // set first.
            _library = new AccountStore(Path.Combine(ConfigMng.RoamingDir, ConfigMng.StateFile));
            ShowLibrary();
            // The update check is started without being awaited; its outcome is not observed here.
            if (ConfigMng.Instance.AutoUpdate) _ = UpdateChecker.CheckForUpdatesAsync();
        }

        private void ShowLibrary()
        {
            // The panel is rebuilt from the store each time, which is why every account change
            // ends with a call here.
            LibraryPanel.Children.Clear();
            foreach (Account account in _library.GetAccounts())
            {
                // AccountView picks list rows. Otherwise tiles are sized from AccountSize and made
                // 1.25 times as tall as wide; 160 gives 160 by 200.
                if (ConfigMng.Instance.AccountView)
                {
                    var item = new AccountInLibraryList { Acc = account, AccountName = account.Name };
                    item.OnShowPlayerClick += Account_OnShowPlayerClick;
                    item.OnEditClick += Account_OnEditClick;
                    item.OnRemoveClick += Account_OnRemoveClick;
                    LibraryPanel.Children.Add(item);
                }
                else
                {
                    var item = new AccountInLibrary(account) { Width = ConfigMng.Instance.AccountSize, Height = ConfigMng.Instance.AccountSize * 1.25 };
                    // The poster loads in the background and is set on the tile through the UI
                    // context captured here. A tile whose account has no poster keeps its default
                    // picture.
                    if (account.Poster.Any()) AccountStore.LoadImageAsync(account.Poster).ContinueWith(t => item.AccountPoster = t.Result, TaskScheduler.FromCurrentSynchronizationContext());
                    item.OnShowPlayerClick += Account_OnShowPlayerClick;
                    item.OnEditClick += Account_OnEditClick;
                    item.OnRemoveClick += Account_OnRemoveClick;
                    LibraryPanel.Children.Add(item);
                }
            }
        }

        /// <summary>
        /// Each add button opens its dialog with no account and not in edit mode; Keep stores
        /// whatever the dialog built.
        /// </summary>
        private async void AddPlaylist_OnClick(object sender, RoutedEventArgs e) => Keep(await AddPlaylistAccountDialog.Show(null, false), null);
        private async void AddPortal_OnClick(object sender, RoutedEventArgs e) => Keep(await AddAccountDialog.Show(null, false), null);
        private async void AddXtream_OnClick(object sender, RoutedEventArgs e) => Keep(await Addm3UAccountDialog.Show(null, false), null);

        private async void Account_OnEditClick(object sender, AccountEventArgs e)
        {
            Account account = e.Acc;
            // The dialog is picked by which field is set: a MAC means a portal, a user name means
            // Xtream, and anything else a playlist. This is the same order LoadAccountAsync uses.
            if (account.Mac.Any()) Keep(await AddAccountDialog.Show(account, true), account);
            else if (account.Username.Any()) Keep(await Addm3UAccountDialog.Show(account, true), account);
            else Keep(await AddPlaylistAccountDialog.Show(account, true), account);
        }

        private void Account_OnRemoveClick(object sender, AccountEventArgs e)
        {
            // Accounts are removed by name, then the panel is rebuilt.
            _library.Delete(e.Acc.Name);
            ShowLibrary();
        }

        /// <summary>
        /// Stores the account a dialog built, in place of the one it edited.
        /// </summary>
        private void Keep(AccountDialogResult result, Account edited)
        {
            // Nothing is stored unless the dialog closed with Yes and built an account.
            if (result.Button != AccountButtonResult.Yes || result.Account == null) return;
            // When an edit changed the name, the entry under the old name is deleted so the
            // account is not kept under both names.
            if (edited != null && edited.Name != result.Account.Name) _library.Delete(edited.Name);
            _library.Save(result.Account);
            ShowLibrary();
        }

        private async void Account_OnShowPlayerClick(object sender, AccountEventArgs e)
        {
            Account account = e.Acc;
            // The window is disabled while loading, so no second account can be opened meanwhile.
            // Any exception is logged and treated like a failed load, leaving data null.
            EventBlockUI();
            PlaylistData data = null;
            try
            {
                data = await LoadAccountAsync(account, CancellationToken.None);
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
            // Re-enabled after the try, so the window comes back whether loading worked or failed.
            EventUnBlockUI();
            if (data == null)
            {
                // A failed load shows the account's address, captioned with its name.
                await Controls.MessageBox.MessageBox.Show(null, account.Address, account.Name);
                return;
            }
            // A message from the source is shown in place of opening the page.
            if (data.Msg.Any())
            {
                await Controls.MessageBox.MessageBox.Show(null, data.Msg, account.Name);
                return;
            }
            // The favourites saved under the account's name (the page's playback name) come back.
            data.FavoriteEntry = await AccountStore.LoadChannelsAsync(account.Name.GetSafeFileName('_'));
            // The page goes on the page stack and covers the library.
            AddPage(new PlaylistPage(account, data));
        }

        /// <summary>
        /// A portal account (with a MAC address) loads through the portal client, one with a user
        /// name through the Xtream client, and any other is an M3U playlist from a file or an address.
        /// </summary>
        private static async Task<PlaylistData> LoadAccountAsync(Account account, CancellationToken ct)
        {
            if (account.Mac.Any())
            {
                // The client comes from GetInstance, and every device setting, including an empty
                // token, is set anew before each load.
                PortalBase portal = PortalClient.GetInstance();
                portal.SetMacAddress(account.Mac);
                portal.SetDeviceSerial(account.SerialNumber);
                portal.SetDeviceModel(account.StbModel);
                portal.SetProxyUrl(ConfigMng.Instance.HttpProxy);
                portal.SetToken(string.Empty);
                string portalUrl = await portal.ResolvePortalUrlAsync(account.Address, ct);
                // When the portal address cannot be resolved, the address as entered is used.
                return await portal.LoadPlaylistAsync(portalUrl ?? account.Address, ct);
            }
            if (account.Username.Any())
            {
                PortalClientBase xtream = XtreamPortalClient.GetInstance();
                xtream.SetHttpProxy(ConfigMng.Instance.HttpProxy);
                // The account's own user agent is used when it has one; an empty one falls back to
                // the player setting.
                xtream.SetUserAgent(account.UserAgent.Any() ? account.UserAgent : ConfigMng.Instance.PlayerUserAgent);
                return await xtream.LoadPlaylistAsync(account.Address, string.Empty, account.Username, account.Password, ct);
            }
            // An http address is downloaded with that user agent; anything else is read as a local
            // file.
            List<M3UEntry> entries = account.Address.IsHttp()
                ? await M3UFile.Instance.LoadFromUrlAsync(account.Address, account.UserAgent.Any() ? account.UserAgent : ConfigMng.Instance.PlayerUserAgent, ct)
                : await M3UFile.Instance.LoadFromFileAsync(account.Address, ct);
            // A null entry list means the load failed. Otherwise the entries go into a
            // PlaylistData of type Playlist, with its other parts left null.
            return entries == null ? null : new PlaylistData(null, entries, null, null, null, PortalType.Playlist, null);
        }

        private void Settings_OnClick(object sender, RoutedEventArgs e) => AddPage(new SettingsPage());

        private void Window_OnClosing(object sender, CancelEventArgs e)
        {
            // Size is kept only for a normal window, so maximized or full-screen bounds do not
            // replace the saved size.
            ConfigMng.Instance.IsMaximized = WindowState == WindowState.Maximized;
            if (WindowState == WindowState.Normal)
            {
                ConfigMng.Instance.Width = Width;
                ConfigMng.Instance.Height = Height;
            }
            ConfigMng.SaveConfig();
        }

        /// <summary>
        /// Switches a window mode and gives back the state the player page reads: 1 full screen,
        /// 2 a normal window, 0 always on top switched on; the main menu leaves full screen first.
        /// </summary>
        public static int SwitchState(SwitchTarget target)
        {
            switch (target)
            {
                case SwitchTarget.FullScreenMode:
                    // WindowStyle None is what marks full screen here.
                    if (Instance.WindowStyle != WindowStyle.None)
                    {
                        Instance._stateBeforeFullScreen = Instance.WindowState;
                        Instance.WindowStyle = WindowStyle.None;
                        // Passing through Normal makes an already maximized window maximize again
                        // with the new borderless style, filling the screen.
                        Instance.WindowState = WindowState.Normal;
                        Instance.WindowState = WindowState.Maximized;
                        return 1;
                    }
                    Instance.WindowStyle = WindowStyle.SingleBorderWindow;
                    // Leaving full screen restores the border and the state saved on entry.
                    Instance.WindowState = Instance._stateBeforeFullScreen;
                    return 2;
                case SwitchTarget.AlwaysOnTop:
                    Instance.Topmost = !Instance.Topmost;
                    ConfigMng.Instance.IsAlwaysOnTop = Instance.Topmost;
                    // The return value depends on the new topmost setting. Switching it off in
                    // full screen gives 1, and in a normal window gives 2.
                    return Instance.Topmost ? 0 : Instance.WindowStyle == WindowStyle.None ? 1 : 2;
                default:
                    // Full screen is left first, so the library is never shown borderless.
                    if (Instance.WindowStyle == WindowStyle.None) SwitchState(SwitchTarget.FullScreenMode);
                    // The title and page buttons a page set are taken back before the library is
                    // rebuilt.
                    Instance.TitleText.Text = Instance.Title;
                    Instance.PageButtons.Content = null;
                    Instance.ShowLibrary();
                    return 0;
            }
        }

        public static void AddPage(Page page)
        {
            // Pushed before navigating, so RemovePage can find the page under it.
            Instance._pages.Push(page);
            Instance.PageFrame.Navigate(page);
            Instance.PageFrame.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Takes the top page away and shows the one under it, or the library.
        /// </summary>
        public static void RemovePage()
        {
            // Popping is skipped on an empty stack, so a call with no page open only hides the
            // frame.
            if (Instance._pages.Count > 0) Instance._pages.Pop();
            if (Instance._pages.Count > 0)
            {
                Instance.PageFrame.Navigate(Instance._pages.Peek());
                return;
            }
            // With no page left, the frame is emptied and collapsed, uncovering the library.
            Instance.PageFrame.Content = null;
            Instance.PageFrame.Visibility = Visibility.Collapsed;
        }

        public static void ShowContent() => Instance.ContentPanel.Visibility = Visibility.Visible;
        public static void HideContent() => Instance.ContentPanel.Visibility = Visibility.Collapsed;

        public void OpenDialog(Page dialog)
        {
            DialogFrame.Navigate(dialog);
            DialogFrame.Visibility = Visibility.Visible;
        }

        public void CloseDialog()
        {
            // Closing also removes the blur that SetBlurEffect put on the content and pages.
            DialogFrame.Content = null;
            DialogFrame.Visibility = Visibility.Collapsed;
            ContentPanel.Effect = null;
            PageFrame.Effect = null;
        }

        /// <summary>
        /// Blurs what lies under an open dialog while it shows a message.
        /// </summary>
        public static void SetBlurEffect()
        {
            // Both the library panel and the page frame are blurred, so whatever lies under the
            // dialog is covered.
            Instance.ContentPanel.Effect = new BlurEffect { Radius = 8 };
            Instance.PageFrame.Effect = new BlurEffect { Radius = 8 };
        }

        /// <summary>
        /// Disabling the window disables every control in it until EventUnBlockUI.
        /// </summary>
        public static void EventBlockUI() => Instance.IsEnabled = false;
        public static void EventUnBlockUI() => Instance.IsEnabled = true;

        /// <summary>
        /// The screen saver is held off through the execution state until EnableScreenSaver
        /// switches it back.
        /// </summary>
        public static void DisableScreenSaver() => NativeClass.KeepAwake(true);
        public static void EnableScreenSaver() => NativeClass.KeepAwake(false);

        public static void SetPageCustomization(PageCustomization customization)
        {
            // A page sets the window title and swaps in its own buttons.
            Instance.TitleText.Text = customization.MainTitle;
            Instance.PageButtons.Content = customization.Buttons;
            // A null SearchBarEvent leaves the search box's handlers as they are.
            if (customization.SearchBarEvent != null) Instance.SearchBox.TextChanged += customization.SearchBarEvent;
        }
    }
}
