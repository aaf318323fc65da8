/*
 * Handles keyboard shortcuts for the playlist page and adds the current live entry to the
 * favorites. OnPreviewKeyDownAsync ignores keys typed into text or password boxes and pulls focus
 * back to the page. It then dispatches on the key. With Control held, keys drive menu actions and
 * subtitle size, position and delay. Without Control, keys cover playback, seeking, volume, list
 * navigation, picture adjustments, an account info lookup and snapshots. Picture changes are
 * copied from mediaPlayer into the shared ConfigMng instance, so the two hold the same values.
 * AddCurrentToFavorites appends to favoriteEntries, refreshes the favorites view and saves the
 * list under a name derived from the playback URL.
 */
#pragma warning disable 1591

using libmpv.Extensions;
using belreren;
using belreren.Helpers;
using belreren.M3U.Models;
using belreren.Settings;
using belreren.M3U.Xtream.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Player {
    
    
    public sealed partial class PlaylistPage : Page, INotifyPropertyChanged, IComponentConnector {
        
        /// <summary>
        /// Being async void, the caller cannot await this method, and an exception thrown by the
        /// save reaches the synchronization context rather than the caller.
        /// </summary>
        private async void AddCurrentToFavorites()
        {
            // The context holds the candidate entry, so its MatchesTitle method can serve as the
            // predicate for the duplicate check below.
            var favorite = new FavoriteEntryContext();
            favorite.Target = LiveSourceCollectionView.CurrentItem as M3UEntry;
            // Nothing happens when no entry is current, when the entry has no URL, or when any
            // existing favorite satisfies MatchesTitle for this target.
            if (favorite.Target == null
                || StringExtensions.IsNullOrEmpty(favorite.Target.Url)
                || AsyncEnumerableExtensions.AnyEnumerable<M3UEntry>(favoriteEntries, new Func<M3UEntry, bool>(favorite.MatchesTitle)))
            {
                return;
            }
            // The entry is added and the view refreshed before the file name is checked. If that
            // name turns out empty, the entry stays in the in-memory list but is not saved.
            favoriteEntries.Add(favorite.Target);
            FavoriteSourceCollectionView.Refresh();
            // The file name is the playback URL with unsafe characters replaced by '_', so each
            // playback URL gets its own saved favorites file.
            var fileName = StringExtensions.GetSafeFileName(GetPlaybackUrl(), '_');
            if (StringExtensions.IsNullOrEmpty(fileName))
            {
                return;
            }

            if (favoriteEntries.Count > 0)
            {
                // The collector converts each M3UEntry through AddChannel into MagChannel objects,
                // which is the form that SaveChannelsAsync writes.
                var collector = new ChannelCollector();
                // The favorites tab is shown as soon as there is something to list.
                if (favoriteTab.Visibility != Visibility.Visible)
                {
                    favoriteTab.Visibility = Visibility.Visible;
                }
                // The list capacity is preset to the number of favorites, because each entry
                // becomes one channel.
                collector.Channels = new List<MagChannel>(favoriteEntries.Count);
                AsyncEnumerableExtensions.ForEachEnumerable<M3UEntry>(favoriteEntries, new Action<M3UEntry>(collector.AddChannel), default(CancellationToken));
                await AccountStore.SaveChannelsAsync(fileName, collector.Channels);
            }
            else
            {
                FileExtensions.DeleteFile(AccountStore.ChannelsPath(fileName));
                favoriteTab.Visibility = Visibility.Collapsed;
            }
        }
        
        /// <summary>
        /// This is a preview handler, so it runs before child controls see the key. Setting
        /// e.Handled stops a shortcut from also reaching them. Keys without a case leave Handled
        /// false and keep routing.
        /// </summary>
        private async void OnPreviewKeyDownAsync(object sender, KeyEventArgs e)
        {
            // The notifier is tied to this page and is only used to report snapshot failures from
            // the T key.
            var notifier = new ErrorNotifier();
            notifier.Page = this;
            // The return comes before the focus change, so typing into a text or password box
            // keeps its focus and its letters are not taken as shortcuts.
            if (e.OriginalSource is TextBox || e.OriginalSource is PasswordBox)
            {
                return;
            }
            try
            {
                // Focus is forced onto the page so that later keys arrive here rather than at a
                // control that took focus. Any exception from these calls is swallowed, so a focus
                // failure does not block the shortcut.
                FocusManager.SetIsFocusScope(this, true);
                FocusManager.SetFocusedElement(this, this);
            }
            catch
            {
            }
            // This is a bitwise test, so Control combined with Shift or Alt also takes this
            // branch.
            if ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) != ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.A:
                        // Ctrl+A and Ctrl+C act only when their menu entries are enabled, so a
                        // shortcut cannot run an action the menu currently disables. The key is
                        // consumed either way.
                        if (aspectRatioMenu.IsEnabled)
                        {
                            OnCycleAspectRatioClick(null, new RoutedEventArgs());
                        }
                        e.Handled = true;
                        break;
                    case Key.C:
                        if (copyUrlMenuItem.IsEnabled)
                        {
                            OnCopyUrlClick(null, new RoutedEventArgs());
                        }
                        e.Handled = true;
                        break;
                    case Key.B:
                        OnStopClick(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.O:
                        OnOpenFileClick(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    // Ctrl+U and Ctrl+F both call OnPasteUrlClick.
                    case Key.U:
                        OnPasteUrlClick(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.S:
                        OnLoadSubtitleClick(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.K:
                        ToggleKeyboardControl(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.D:
                        ShowSubtitleSearch(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.F:
                        OnPasteUrlClick(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.R:
                        OnRemoveFavoriteClick(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    // Subtitle adjustments need both loaded media and an added subtitle. The font
                    // size moves in steps of 1 within 0 to 100: from 99 Ctrl+Plus gives 100, and
                    // at 100 it does nothing.
                    case Key.Add:
                        if (mediaPlayer.IsMediaLoaded && mediaPlayer.IsAddedSub && mediaPlayer.SubFontSize < 100)
                        {
                            mediaPlayer.SubFontSize++;
                            NotificationMessage = string.Format(StringDecoder.DecodeString(-1409463605), mediaPlayer.SubFontSize);
                        }
                        e.Handled = true;
                        break;
                    case Key.Subtract:
                        if (mediaPlayer.IsMediaLoaded && mediaPlayer.IsAddedSub && mediaPlayer.SubFontSize > 0)
                        {
                            mediaPlayer.SubFontSize--;
                            NotificationMessage = string.Format(StringDecoder.DecodeString(-1409463605), mediaPlayer.SubFontSize);
                        }
                        e.Handled = true;
                        break;
                    // Ctrl+Up lowers SubPos by 1 down to 0, and Ctrl+Down raises it by 1 up to
                    // 100, mirroring the font size bounds.
                    case Key.Up:
                        if (mediaPlayer.IsMediaLoaded && mediaPlayer.IsAddedSub && mediaPlayer.SubPos > 0)
                        {
                            mediaPlayer.SubPos--;
                            NotificationMessage = string.Format(StringDecoder.DecodeString(-1409463579), mediaPlayer.SubPos);
                        }
                        e.Handled = true;
                        break;
                    case Key.Down:
                        if (mediaPlayer.IsMediaLoaded && mediaPlayer.IsAddedSub && mediaPlayer.SubPos < 100)
                        {
                            mediaPlayer.SubPos++;
                            NotificationMessage = string.Format(StringDecoder.DecodeString(-1409463579), mediaPlayer.SubPos);
                        }
                        e.Handled = true;
                        break;
                    // Ctrl+Period and Ctrl+Comma shift the subtitle delay by +0.1 and -0.1 with no
                    // bound. The value is printed with the invariant culture, so the decimal
                    // separator does not follow the user's locale.
                    case Key.OemPeriod:
                        if (mediaPlayer.IsMediaLoaded && mediaPlayer.IsAddedSub)
                        {
                            mediaPlayer.SubDelay += 0.1;
                            NotificationMessage = StringDecoder.DecodeString(-1409463040) + mediaPlayer.SubDelay.ToString(CultureInfo.InvariantCulture) + StringDecoder.DecodeString(-1409462983);
                        }
                        e.Handled = true;
                        break;
                    case Key.OemComma:
                        if (mediaPlayer.IsMediaLoaded && mediaPlayer.IsAddedSub)
                        {
                            mediaPlayer.SubDelay -= 0.1;
                            NotificationMessage = StringDecoder.DecodeString(-1409463040) + mediaPlayer.SubDelay.ToString(CultureInfo.InvariantCulture) + StringDecoder.DecodeString(-1409462983);
                        }
                        e.Handled = true;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (e.Key)
                {
                    // Without Control, Return plays the selected list item.
                    case Key.Return:
                        PlaySelectedItem();
                        e.Handled = true;
                        break;
                    case Key.Space:
                        OnPlayPauseClick(sender, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    // Escape toggles fullscreen except when windowMode equals 2, but the key is
                    // consumed in both cases.
                    case Key.Escape:
                        if (windowMode != 2)
                        {
                            ToggleFullscreen();
                        }
                        e.Handled = true;
                        break;
                    case Key.Back:
                        OnStopClick(sender, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    // The fetching flag keeps repeated presses of A from starting a second lookup
                    // while the await below is still pending.
                    case Key.A:
                        if (!IsFetchingUserInfo())
                        {
                            SetFetchingUserInfo(true);
                            MagUserInfo userInfo = null;
                            // The portal is queried only when a URL is playing and that URL lacks
                            // the decoded marker string.
                            if (StringExtensions.Any(mediaPlayer.CurrentUrl)
                                && StringExtensions.FastIndexOfString(mediaPlayer.CurrentUrl, StringDecoder.DecodeString(-1409463002)) == -1)
                            {
                                userInfo = await PortalClient.GetInstance().GetUserInfoAsync(mediaPlayer.CurrentUrl, default(CancellationToken));
                                if (userInfo != null)
                                {
                                    // A numeric exp_date is read as a Unix timestamp and turned
                                    // into text. A timestamp of "0" falls back to the expiry in
                                    // the stored user info, or to a fixed text when none is
                                    // stored. A non-numeric exp_date gets that fixed text
                                    // directly.
                                    if (StringExtensions.IsDigit(userInfo.exp_date))
                                    {
                                        long timestamp = FastNumber.ParseLong(userInfo.exp_date);
                                        if (timestamp > 0L)
                                        {
                                            userInfo.exp_date = StringExtensions.UnixTimeStampToString(timestamp);
                                        }
                                        else
                                        {
                                            userInfo.exp_date = GetUserInfo() != null && StringExtensions.Any(GetUserInfo().exp_date)
                                                ? GetUserInfo().exp_date
                                                : StringDecoder.DecodeString(-1409462168);
                                        }
                                    }
                                    else
                                    {
                                        userInfo.exp_date = StringDecoder.DecodeString(-1409462168);
                                    }
                                    NotificationMessage = string.Concat(new string[]
                                    {
                                        StringDecoder.DecodeString(-1409462957), userInfo.status,
                                        StringDecoder.DecodeString(-1409462948), userInfo.exp_date,
                                        StringDecoder.DecodeString(-1409462921), userInfo.max_connections,
                                        StringDecoder.DecodeString(-1409462930), userInfo.active_cons
                                    });
                                }
                            }
                            // When the lookup was skipped or returned null, the stored user info
                            // is shown instead. The full details appear while the notification
                            // panel is hidden. While it is visible, only the expiry is shown.
                            if (userInfo == null && GetUserInfo() != null && StringExtensions.Any(GetUserInfo().exp_date))
                            {
                                NotificationMessage = notifications.Visibility != Visibility.Visible
                                    ? string.Concat(new string[]
                                    {
                                        StringDecoder.DecodeString(-1409462957), GetUserInfo().status,
                                        StringDecoder.DecodeString(-1409462948), GetUserInfo().exp_date,
                                        StringDecoder.DecodeString(-1409462921), GetUserInfo().max_connections,
                                        StringDecoder.DecodeString(-1409462930), GetUserInfo().active_cons
                                    })
                                    : StringDecoder.DecodeString(-1409462902) + GetUserInfo().exp_date;
                            }
                            SetFetchingUserInfo(false);
                        }
                        e.Handled = true;
                        break;
                    case Key.C:
                        ToggleDigitalClock(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.D:
                        // D flips deinterlacing and reports the new state.
                        bool deinterlace = !mediaPlayer.IsDeinterlace;
                        mediaPlayer.IsDeinterlace = deinterlace;
                        NotificationMessage = StringDecoder.DecodeString(-1409462850) + (deinterlace ? StringDecoder.DecodeString(-1409462823) : StringDecoder.DecodeString(-1409462830));
                        e.Handled = true;
                        break;
                    case Key.Left:
                        if (mediaPlayer.IsMediaLoaded)
                        {
                            // Left and Right seek by 5.0 and differ only in the second argument.
                            // Both do nothing without loaded media.
                            await mediaPlayer.SeekAsync(5.0, true);
                            NotificationMessage = StringDecoder.DecodeString(-1409463171);
                        }
                        e.Handled = true;
                        break;
                    case Key.Right:
                        if (mediaPlayer.IsMediaLoaded)
                        {
                            await mediaPlayer.SeekAsync(5.0, false);
                            NotificationMessage = StringDecoder.DecodeString(-1409463229);
                        }
                        e.Handled = true;
                        break;
                    case Key.Up:
                        // Up and Down move through the source list, just as PageUp and PageDown
                        // do.
                        SelectPreviousSourceItem(false);
                        e.Handled = true;
                        break;
                    case Key.Down:
                        SelectNextSourceItem(false);
                        e.Handled = true;
                        break;
                    case Key.Add:
                        // The bound is tested on the current value before the 5.0 step is added. A
                        // volume exactly at MaxVolume still gets the step, and likewise a volume
                        // of exactly 0 for Minus.
                        if (VolumePlayer <= MaxVolume)
                        {
                            VolumePlayer = VolumePlayer + 5.0;
                        }
                        e.Handled = true;
                        break;
                    case Key.Subtract:
                        if (VolumePlayer >= 0.0)
                        {
                            VolumePlayer = VolumePlayer - 5.0;
                        }
                        e.Handled = true;
                        break;
                    // S toggles fullscreen unless windowMode is 2, then always calls
                    // ResetPlaybackClick.
                    case Key.S:
                        if (windowMode != 2)
                        {
                            ToggleFullscreen();
                        }
                        ResetPlaybackClick(sender, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.F:
                        ToggleFullscreen();
                        e.Handled = true;
                        break;
                    case Key.M:
                        OnMuteClick(sender, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.P:
                        OnSwitchStateClick(sender, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.L:
                        TogglePlaylistPanel();
                        e.Handled = true;
                        break;
                    // R resets contrast, brightness, saturation and hue to 0 on both the player
                    // and the configuration. It checks only for a non-null player, so it works
                    // without loaded media. Hue is changed only here.
                    case Key.R:
                        if (mediaPlayer != null)
                        {
                            mediaPlayer.Contrast = 0;
                            MainWindow.ConfigMng.Instance.Contrast = 0;
                            mediaPlayer.Brightness = 0;
                            MainWindow.ConfigMng.Instance.Brightness = 0;
                            mediaPlayer.Saturation = 0;
                            MainWindow.ConfigMng.Instance.Saturation = 0;
                            mediaPlayer.Hue = 0;
                            MainWindow.ConfigMng.Instance.Hue = 0;
                            NotificationMessage = StringDecoder.DecodeString(-1409462841);
                        }
                        e.Handled = true;
                        break;
                    // Keys 1 to 6 raise or lower contrast, brightness and saturation by 1, with no
                    // bound in this handler. The configuration copies the player's value after the
                    // change, so it stores whatever the player ends up holding.
                    case Key.D1:
                        if (mediaPlayer.IsMediaLoaded)
                        {
                            mediaPlayer.Contrast++;
                            MainWindow.ConfigMng.Instance.Contrast = mediaPlayer.Contrast;
                            NotificationMessage = string.Format(StringDecoder.DecodeString(-1409462815), MainWindow.ConfigMng.Instance.Contrast);
                        }
                        e.Handled = true;
                        break;
                    case Key.D2:
                        if (mediaPlayer.IsMediaLoaded)
                        {
                            mediaPlayer.Contrast--;
                            MainWindow.ConfigMng.Instance.Contrast = mediaPlayer.Contrast;
                            NotificationMessage = string.Format(StringDecoder.DecodeString(-1409462815), MainWindow.ConfigMng.Instance.Contrast);
                        }
                        e.Handled = true;
                        break;
                    case Key.D3:
                        if (mediaPlayer.IsMediaLoaded)
                        {
                            mediaPlayer.Brightness++;
                            MainWindow.ConfigMng.Instance.Brightness = mediaPlayer.Brightness;
                            NotificationMessage = string.Format(StringDecoder.DecodeString(-1409463293), MainWindow.ConfigMng.Instance.Brightness);
                        }
                        e.Handled = true;
                        break;
                    case Key.D4:
                        if (mediaPlayer.IsMediaLoaded)
                        {
                            mediaPlayer.Brightness--;
                            MainWindow.ConfigMng.Instance.Brightness = mediaPlayer.Brightness;
                            NotificationMessage = string.Format(StringDecoder.DecodeString(-1409463293), MainWindow.ConfigMng.Instance.Brightness);
                        }
                        e.Handled = true;
                        break;
                    case Key.D5:
                        if (mediaPlayer.IsMediaLoaded)
                        {
                            mediaPlayer.Saturation++;
                            MainWindow.ConfigMng.Instance.Saturation = mediaPlayer.Saturation;
                            NotificationMessage = string.Format(StringDecoder.DecodeString(-1409463261), MainWindow.ConfigMng.Instance.Saturation);
                        }
                        e.Handled = true;
                        break;
                    case Key.D6:
                        if (mediaPlayer.IsMediaLoaded)
                        {
                            mediaPlayer.Saturation--;
                            MainWindow.ConfigMng.Instance.Saturation = mediaPlayer.Saturation;
                            NotificationMessage = string.Format(StringDecoder.DecodeString(-1409463261), MainWindow.ConfigMng.Instance.Saturation);
                        }
                        e.Handled = true;
                        break;
                    case Key.I:
                        OnInfoClick(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.PageUp:
                        SelectPreviousSourceItem(false);
                        e.Handled = true;
                        break;
                    case Key.PageDown:
                        SelectNextSourceItem(false);
                        e.Handled = true;
                        break;
                    case Key.T:
                        // The snapshot flag blocks overlapping captures. It is cleared in finally,
                        // so a failed capture does not leave T disabled.
                        if (!IsTakingSnapshot() && mediaPlayer.IsMediaLoaded)
                        {
                            SetTakingSnapshot(true);
                            try
                            {
                                // An empty snapshot location is replaced by a folder under the
                                // user's Personal folder and stored in the configuration, so later
                                // snapshots reuse it.
                                if (StringExtensions.IsNullOrEmpty(MainWindow.ConfigMng.Instance.SnapshotsLocation))
                                {
                                    MainWindow.ConfigMng.Instance.SnapshotsLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), StringDecoder.DecodeString(-1409452536), StringDecoder.DecodeString(-1409452440));
                                }
                                // The target path is built from the folder plus a timestamp and
                                // the two decoded name parts, so each capture gets a distinct file
                                // name.
                                mediaPlayer.TakeSnapshot(FileExtensions.BuildTimestampedPath(MainWindow.ConfigMng.Instance.SnapshotsLocation, StringDecoder.DecodeString(-1409463138), StringDecoder.DecodeString(-1409463153)));
                                NotificationMessage = StringDecoder.DecodeString(-1409463115);
                            }
                            catch (Exception ex)
                            {
                                // Failures are reported through the notifier on the UI thread via
                                // DispatcherHelper instead of escaping this async void handler.
                                notifier.Error = ex;
                                DispatcherHelper.InvokeOnUI(new Action(notifier.Notify));
                            }
                            finally
                            {
                                SetTakingSnapshot(false);
                            }
                        }
                        e.Handled = true;
                        break;
                    // The Oem2 key resets the subtitle delay to 0. The unmodified Period and Comma
                    // keys set SubSeek to 1 and -1, while their Control forms shift the delay
                    // instead.
                    case Key.Oem2:
                        if (mediaPlayer.IsMediaLoaded && mediaPlayer.IsAddedSub)
                        {
                            mediaPlayer.SubDelay = 0;
                            NotificationMessage = StringDecoder.DecodeString(-1409463131);
                        }
                        e.Handled = true;
                        break;
                    case Key.OemPeriod:
                        if (mediaPlayer.IsMediaLoaded && mediaPlayer.IsAddedSub)
                        {
                            mediaPlayer.SubSeek = 1;
                            NotificationMessage = StringDecoder.DecodeString(-1409463091);
                        }
                        e.Handled = true;
                        break;
                    case Key.OemComma:
                        if (mediaPlayer.IsMediaLoaded && mediaPlayer.IsAddedSub)
                        {
                            mediaPlayer.SubSeek = -1;
                            NotificationMessage = StringDecoder.DecodeString(-1409463061);
                        }
                        e.Handled = true;
                        break;
                    default:
                        break;
                }
            }
        }
    }
}

#pragma warning restore 1591
