/*
 * Handles the playlist page's user commands: moving through entries in the selected tab, removing
 * or clearing entries, opening or pasting files and URLs, subtitles, aspect ratio, clock
 * placement, snapshots, the info overlay, schedule ticks, and tearing down playback or the page.
 * Each of LiveTab, VodTab, SeriesTab and favoriteTab pairs a list control with a collection view.
 * Navigation moves the view's current item, scrolls the list and can pass the entry to PlayEntry.
 * Loading a playlist clears liveEntries, pushes a PleaseWait page and fills the list on a
 * background task tied to loadCancellation. ResetPlayerState idles the player, and ClosePlayerPage
 * also disposes and unhooks everything.
 */
namespace Player
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using libmpv.Extensions;
    using libmpv.Host;
    using libmpv.Host.Types;
    using libmpv.Player;
    using libmpv.VistaDialog;
    using belreren;
    using belreren.Helpers;
    using belreren.M3U;
    using belreren.M3U.Lib;
    using belreren.M3U.Models;
    using belreren.Pages.Other;
    using belreren.Scheduling;

    public sealed partial class PlaylistPage : Page, INotifyPropertyChanged, IComponentConnector
    {
        /// <summary>
        /// Moves to the next entry in whichever tab is selected and wraps from the last entry to
        /// the first. When play is true, the entry is also played. An empty list does nothing.
        /// </summary>
        private void SelectNextSourceItem(bool play)
        {
            // Only the first selected tab among LiveTab, VodTab, SeriesTab and favoriteTab is
            // handled, and nothing moves if none is selected. Each branch repeats the same steps
            // against its own list and view.
            if (LiveTab.IsSelected)
            {
                if (liveList.Items.Count > 0)
                {
                    // Wrap test: with 5 items and CurrentPosition 4, the test 4 > 4 fails and the
                    // view jumps to the first item, while position 2 moves to 3. A position of -1,
                    // before the first item, also takes the next branch and lands on index 0.
                    if ((liveList.Items.Count - 1) > LiveSourceCollectionView.CurrentPosition)
                    {
                        LiveSourceCollectionView.MoveCurrentToNext();
                    }
                    else
                    {
                        LiveSourceCollectionView.MoveCurrentToFirst();
                    }
                    // The as-cast yields null when the current item is not an M3UEntry. In that
                    // case nothing is scrolled or played, even though the position has already
                    // moved.
                    M3UEntry currentItem = LiveSourceCollectionView.CurrentItem as M3UEntry;
                    if (currentItem != null)
                    {
                        // Scrolling happens whether or not play is set, so a move that only
                        // selects still brings the entry into view.
                        liveList.ScrollIntoView(currentItem);
                        if (play)
                        {
                            this.PlayEntry(currentItem);
                        }
                    }
                }
            }
            else if (VodTab.IsSelected)
            {
                if (vodList.Items.Count > 0)
                {
                    if ((vodList.Items.Count - 1) > VodSourceCollectionView.CurrentPosition)
                    {
                        VodSourceCollectionView.MoveCurrentToNext();
                    }
                    else
                    {
                        VodSourceCollectionView.MoveCurrentToFirst();
                    }
                    M3UEntry entry = VodSourceCollectionView.CurrentItem as M3UEntry;
                    if (entry != null)
                    {
                        vodList.ScrollIntoView(entry);
                        if (play)
                        {
                            this.PlayEntry(entry);
                        }
                    }
                }
            }
            else if (SeriesTab.IsSelected)
            {
                if (seriesList.Items.Count > 0)
                {
                    if ((seriesList.Items.Count - 1) > SeriesSourceCollectionView.CurrentPosition)
                    {
                        SeriesSourceCollectionView.MoveCurrentToNext();
                    }
                    else
                    {
                        SeriesSourceCollectionView.MoveCurrentToFirst();
                    }
                    M3UEntry entry = SeriesSourceCollectionView.CurrentItem as M3UEntry;
                    if (entry != null)
                    {
                        seriesList.ScrollIntoView(entry);
                        if (play)
                        {
                            this.PlayEntry(entry);
                        }
                    }
                }
            }
            else if (favoriteTab.IsSelected && (favoriteList.Items.Count > 0))
            {
                // For favorites the non-empty check is folded into the tab condition above. The
                // steps are otherwise the same as for the other tabs.
                if ((favoriteList.Items.Count - 1) > FavoriteSourceCollectionView.CurrentPosition)
                {
                    FavoriteSourceCollectionView.MoveCurrentToNext();
                }
                else
                {
                    FavoriteSourceCollectionView.MoveCurrentToFirst();
                }
                M3UEntry entry = FavoriteSourceCollectionView.CurrentItem as M3UEntry;
                if (entry != null)
                {
                    favoriteList.ScrollIntoView(entry);
                    if (play)
                    {
                        this.PlayEntry(entry);
                    }
                }
            }
        }

        /// <summary>
        /// Moves back one entry in the selected tab and never wraps. At position 0, or with an
        /// empty list, nothing moves and nothing plays. When play is true, the new current entry
        /// goes to PlayEntry after it is scrolled into view.
        /// </summary>
        private void SelectPreviousSourceItem(bool play)
        {
            if (LiveTab.IsSelected)
            {
                // Requiring CurrentPosition > 0 also excludes -1, so a view with no current item
                // is left alone.
                if ((liveList.Items.Count > 0) && (LiveSourceCollectionView.CurrentPosition > 0))
                {
                    LiveSourceCollectionView.MoveCurrentToPrevious();
                    M3UEntry currentItem = LiveSourceCollectionView.CurrentItem as M3UEntry;
                    if (currentItem != null)
                    {
                        liveList.ScrollIntoView(currentItem);
                        if (play)
                        {
                            this.PlayEntry(currentItem);
                        }
                    }
                }
            }
            else if (VodTab.IsSelected)
            {
                if ((vodList.Items.Count > 0) && (VodSourceCollectionView.CurrentPosition > 0))
                {
                    VodSourceCollectionView.MoveCurrentToPrevious();
                    M3UEntry entry = VodSourceCollectionView.CurrentItem as M3UEntry;
                    if (entry != null)
                    {
                        vodList.ScrollIntoView(entry);
                        if (play)
                        {
                            this.PlayEntry(entry);
                        }
                    }
                }
            }
            else if (SeriesTab.IsSelected)
            {
                if ((seriesList.Items.Count > 0) && (SeriesSourceCollectionView.CurrentPosition > 0))
                {
                    SeriesSourceCollectionView.MoveCurrentToPrevious();
                    M3UEntry entry = SeriesSourceCollectionView.CurrentItem as M3UEntry;
                    if (entry != null)
                    {
                        seriesList.ScrollIntoView(entry);
                        if (play)
                        {
                            this.PlayEntry(entry);
                        }
                    }
                }
            }
            else if (favoriteTab.IsSelected && ((favoriteList.Items.Count > 0) && (FavoriteSourceCollectionView.CurrentPosition > 0)))
            {
                FavoriteSourceCollectionView.MoveCurrentToPrevious();
                M3UEntry entry = FavoriteSourceCollectionView.CurrentItem as M3UEntry;
                if (entry != null)
                {
                    favoriteList.ScrollIntoView(entry);
                    if (play)
                    {
                        this.PlayEntry(entry);
                    }
                }
            }
        }

        /// <summary>
        /// The next and previous buttons pass true, so the entry they land on is played and not
        /// just selected.
        /// </summary>
        private void OnNextItemClick(object sender, RoutedEventArgs e)
        {
            this.SelectNextSourceItem(true);
        }

        private void OnPreviousItemClick(object sender, RoutedEventArgs e)
        {
            this.SelectPreviousSourceItem(true);
        }

        /// <summary>
        /// Stops everything tied to the current entry while keeping the page open. It turns repeat
        /// mode off, clears the selection, stops recording, turns overlays and timers off, resets
        /// the player, and clears every logo image and the EPG list.
        /// </summary>
        private void ResetPlaybackClick(object sender, RoutedEventArgs e)
        {
            this.SetRepeatMode(RepeatMode.None);
            this.SetSelectedEntry(null);
            if (mediaPlayer != null)
            {
                // Recording is stopped before ResetPlayerState stops the player. StopRecording is
                // called directly with a null sender and fresh event args.
                if (mediaPlayer.IsMediaLoaded && mediaPlayer.IsRecording)
                {
                    this.StopRecording(null, new RoutedEventArgs());
                }
                // Once its timer is stopped, the info overlay is replaced by empty text.
                // ResetPlayerState repeats this check, but by then the timer is already off.
                if (infoTimer.IsEnabled)
                {
                    infoTimer.Stop();
                    mediaPlayer.ShowText("", StringDecoder.DecodeString(-1409469992));
                }
                // The log line and the notification appear only when something was playing.
                if (mediaPlayer.IsPlaying)
                {
                    MainWindow.Log.Write(StringDecoder.DecodeString(-1409470010));
                    this.NotificationMessage = StringDecoder.DecodeString(-1409470461);
                }
                // Because statusTimer is stopped here, ResetPlayerState finds it disabled and
                // skips its own stop and log write. The log entry therefore comes only from the
                // IsPlaying check above.
                statusTimer.Stop();
                this.ResetPlayerState();
                statusText.Text = "";
            }
            // These UI resets run even when mediaPlayer is null, so logos and EPG items are
            // cleared in every case.
            ToggleIsPlaying = false;
            channelLogo.Visibility = Visibility.Collapsed;
            GuideView.LogoImage.Visibility = Visibility.Collapsed;
            channelLogo.Source = null;
            GuideView.LogoImage.Source = null;
            ChannelGuideView.LogoChannelView.Source = null;
            ChannelGuideView.LogoChannelView.Visibility = Visibility.Collapsed;
            this.SetSelectedEntry(null);
            // EpgListItems may be null, and the null-conditional then skips the clear.
            EpgListItems?.Clear();
        }

        private void OnReloadClick(object sender, RoutedEventArgs e)
        {
            // Reloading is left entirely to RefreshPortalToken.
            this.RefreshPortalToken();
        }

        private void OnSwitchStateClick(object sender, RoutedEventArgs e)
        {
            // State 0 shows resizeGrip. Any other value hides it, and the notice text
            // follows the same split.
            windowMode = MainWindow.SwitchState(MainWindow.SwitchTarget.AlwaysOnTop);
            resizeGrip.Visibility = (windowMode == 0) ? Visibility.Visible : Visibility.Collapsed;
            string stateText = (windowMode == 0) ? StringDecoder.DecodeString(-1409470405) : StringDecoder.DecodeString(-1409470431);
            this.NotificationMessage = StringDecoder.DecodeString(-1409470418) + stateText;
        }

        /// <summary>
        /// Pressing any mouse button on the player closes the whole page, just as the stop button
        /// does.
        /// </summary>
        private void OnPlayerMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.ClosePlayerPage();
        }

        private void OnStopClick(object sender, RoutedEventArgs e)
        {
            this.ClosePlayerPage();
        }

        private void HideKeyboardControl(object sender, RoutedEventArgs e)
        {
            // The storyboard is found by resource key and started on keyboardControl. This method
            // sets no Visibility itself and leaves that to the animation.
            this.FindTypedResource<Storyboard>(StringDecoder.DecodeString(-1409464179)).Begin(keyboardControl);
        }

        private void ToggleKeyboardControl(object sender, RoutedEventArgs e)
        {
            // Hidden and Collapsed both count as not visible and start the show storyboard. The
            // else branch re-tests Visible, which is always true when that branch is reached.
            if (keyboardControl.Visibility != Visibility.Visible)
            {
                this.FindTypedResource<Storyboard>(StringDecoder.DecodeString(-1409470074)).Begin(keyboardControl);
            }
            else if (keyboardControl.Visibility == Visibility.Visible)
            {
                this.HideKeyboardControl(sender, new RoutedEventArgs());
            }
        }

        private void OnRemoveFavoriteClick(object sender, RoutedEventArgs e)
        {
            // Acts only when the favorites view has a current M3UEntry and the list is not empty.
            // The index is found by comparing each entry with == against that current entry.
            if ((FavoriteSourceCollectionView.CurrentItem is M3UEntry current) && (favoriteEntries.Count > 0))
            {
                int index = AsyncEnumerableExtensions.IndexOfEnumerable<M3UEntry>(favoriteEntries, w => w == current);
                if (index != -1)
                {
                    favoriteEntries.RemoveAt(index);
                    // Refresh makes the view reflect the removal from favoriteEntries.
                    FavoriteSourceCollectionView.Refresh();
                }
                // This check runs even when the entry was not found. Once the last favorite is
                // gone, the file RoamingDir\Playlists\<safe channel name>.fpl is deleted and the
                // tab is hidden. If GetSafeFileName returns null, the file is kept but the tab is
                // still hidden.
                if (favoriteEntries.Count == 0)
                {
                    string safeFileName = ChannelNameText.Text.GetSafeFileName('_');
                    if (safeFileName != null)
                    {
                        FileExtensions.DeleteFile(Path.Combine(MainWindow.ConfigMng.RoamingDir, "Playlists", safeFileName + ".fpl"));
                    }
                    favoriteTab.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void OnRemoveLiveClick(object sender, RoutedEventArgs e)
        {
            // Removes only the view's current item, and nothing changes when there is no current
            // M3UEntry. The clear handlers below empty their list outright, and none of these
            // handlers touch files on disk.
            if (LiveSourceCollectionView.CurrentItem is M3UEntry item)
            {
                liveEntries.Remove(item);
            }
        }

        private void OnClearLiveClick(object sender, RoutedEventArgs e)
        {
            liveEntries.Clear();
        }

        private void OnRemoveVodClick(object sender, RoutedEventArgs e)
        {
            if (VodSourceCollectionView.CurrentItem is M3UEntry item)
            {
                vodEntries.Remove(item);
            }
        }

        private void OnClearVodClick(object sender, RoutedEventArgs e)
        {
            vodEntries.Clear();
        }

        private void OnRemoveSeriesClick(object sender, RoutedEventArgs e)
        {
            if (SeriesSourceCollectionView.CurrentItem is M3UEntry item)
            {
                seriesEntries.Remove(item);
            }
        }

        private void OnClearSeriesClick(object sender, RoutedEventArgs e)
        {
            seriesEntries.Clear();
        }

        private void OnOpenFileClick(object sender, RoutedEventArgs e)
        {
            // Opening a file dispatches on its upper-cased extension: two playlist formats load
            // into the live list, four subtitle extensions attach to the playing media, and any
            // extension listed in StringTable.MediaExtensions is played directly. Anything else is
            // ignored without a message.
            VistaOpenFileDialog openFileDialog = new VistaOpenFileDialog
            {
                Multiselect = false,
                Title = "Otwórz plik mediów",
                RestoreDirectory = true,
                Filter = StringTable.OpenFileFilter
            };
            // Only a confirmed dialog continues; cancelling the dialog does nothing.
            if (openFileDialog.ShowDialog(MainWindow.Instance).Value)
            {
                string fileName = openFileDialog.FileName;
                string extension = fileName.SafeExtension().FastToUpper();
                // The first extension compared here is loaded by FplListHelper and the second by
                // M3UListHelper, as the task below checks again.
                if (extension == StringDecoder.DecodeString(-1409470396) || extension == StringDecoder.DecodeString(-1409470351))
                {
                    // The live list is emptied before the load appends entries into it.
                    liveEntries.Clear();
                    // loadCancellation is a field, so the Cancel handler and the task read
                    // whichever source is current when they run.
                    loadCancellation = new CancellationTokenSource();
                    var pleaseWait = new PleaseWait();
                    // Cancel first signals the load token and stops logoCancellation. It then waits 400
                    // ms on the UI context before sending the player command, so the stop has time
                    // to take effect.
                    pleaseWait.CancelClick += async (_, _) =>
                    {
                        loadCancellation?.Cancel();
                        logoCancellation?.Cancel();
                        await Task.Delay(400).ConfigureAwait(true);
                        mediaPlayer.Command(StringDecoder.DecodeString(-1409455444));
                    };
                    // The wait page is pushed before the task starts, so Cancel is available for
                    // the whole load.
                    this.PushPage(pleaseWait);
                    // Because the token is passed to Task.Run, a cancel that arrives before the
                    // task starts keeps the task from running at all.
                    Task.Run(async delegate
                    {
                        if (fileName.SafeExtension().FastToUpper() == StringDecoder.DecodeString(-1409470396))
                        {
                            // The view position is read before loading and restored afterwards.
                            // For example, position 3 is moved back to index 3 in the refilled
                            // list.
                            int position = LiveSourceCollectionView.CurrentPosition;
                            await FplListHelper.FplListHelper.LoadListAsync(fileName, liveEntries, false, loadCancellation.Token).ConfigureAwait(true);
                            LiveSourceCollectionView.MoveCurrentToPosition(position);
                            // The log line ends with the entry count after loading.
                            MainWindow.Log.Write(StringDecoder.DecodeString(-1409470083) + liveEntries.Count);
                        }
                        else
                        {
                            int position = LiveSourceCollectionView.CurrentPosition;
                            await M3UListHelper.M3UListHelper.LoadListAsync(fileName, liveEntries, false, loadCancellation.Token).ConfigureAwait(true);
                            LiveSourceCollectionView.MoveCurrentToPosition(position);
                            MainWindow.Log.Write(StringDecoder.DecodeString(-1409470066) + liveEntries.Count);
                        }
                    }, loadCancellation.Token);
                    // Returning here keeps the subtitle and media checks below from running for a
                    // playlist.
                    return;
                }
                if (extension == StringDecoder.DecodeString(-1409470339) || extension == StringDecoder.DecodeString(-1409470358) || extension == StringDecoder.DecodeString(-1409470313) || extension == StringDecoder.DecodeString(-1409470308))
                {
                    // Subtitle files are applied only to loaded media; otherwise the chosen file
                    // is dropped without a message.
                    if (mediaPlayer.IsMediaLoaded)
                    {
                        // The current subtitle is removed before the new file is added.
                        mediaPlayer.RemoveSubtitle();
                        mediaPlayer.AddSubtitle(fileName);
                        this.NotificationMessage = StringDecoder.DecodeString(-1409463436) + fileName.SafeFileName();
                    }
                    return;
                }
                // MediaExtensions entries are compared ignoring case, and the break means the
                // first match wins.
                foreach (string known in StringTable.MediaExtensions)
                {
                    if (string.Equals(known, extension, StringComparison.InvariantCultureIgnoreCase))
                    {
                        string title = fileName.SafeFileName();
                        // A media file replaces the whole live list with one entry at index 0 of
                        // type Live, and that entry is then played.
                        liveEntries.Clear();
                        M3UEntry item = new M3UEntry
                        {
                            Index = 0,
                            Title = title,
                            Url = fileName,
                            LogoUrl = null,
                            LogoSize = MainWindow.ConfigMng.Instance.LogoSize,
                            Logo = GetShowLogo() ? ImageAssets.FallbackImage : null,
                            LogoVisible = GetShowLogo() ? Visibility.Visible : Visibility.Collapsed,
                            Id = null,
                            Series = null,
                            StreamType = null,
                            Description = null,
                            UseHttpTmpLink = 0,
                            UrlType = UrlTypeEnum.Live
                        };
                        liveEntries.Add(item);
                        PlayEntry(item);
                        break;
                    }
                }
            }
        }

        private void OnPasteUrlClick(object sender, RoutedEventArgs e)
        {
            // Only plain text on the clipboard is read. Anything else is ignored, though focus
            // still returns to playlistPage below.
            if (Clipboard.ContainsText(TextDataFormat.Text))
            {
                string text = Clipboard.GetText(TextDataFormat.Text);
                // The text must contain at least one of two marker strings before it is treated as
                // a URL or path.
                if (text.IndexOfAnyArray(new string[] { StringDecoder.DecodeString(-1409455209), StringDecoder.DecodeString(-1409470327) }) != -1)
                {
                    // A ".m3u8" substring anywhere in the text, in any case, overrides the
                    // extension with a fixed replacement text. Otherwise the text's own extension
                    // is used.
                    string rawExtension = (text.FastIndexOfIgnoreCase(".m3u8") != -1) ? StringDecoder.DecodeString(-1409463002) : text.SafeExtension();
                    string extension = rawExtension.FastToUpper();
                    // Only one playlist extension is handled here. Other values fall through to
                    // the subtitle test or to the direct-play branch.
                    if (extension == StringDecoder.DecodeString(-1409470396))
                    {
                        liveEntries.Clear();
                        loadCancellation = new CancellationTokenSource();
                        PleaseWait pleaseWait = new PleaseWait();
                        pleaseWait.CancelClick += async (_, _) =>
                        {
                            loadCancellation?.Cancel();
                            logoCancellation?.Cancel();
                            await Task.Delay(400).ConfigureAwait(true);
                            mediaPlayer.Command(StringDecoder.DecodeString(-1409455444));
                        };
                        this.PushPage(pleaseWait);
                        Task.Run(async delegate
                        {
                            // The task recomputes the extension from the raw text and not from
                            // rawExtension. Which helper runs therefore depends on the text's real
                            // extension, not on the override above.
                            if (text.SafeExtension().FastToUpper() == StringDecoder.DecodeString(-1409470396))
                            {
                                int position = LiveSourceCollectionView.CurrentPosition;
                                await FplListHelper.FplListHelper.LoadListAsync(text, liveEntries, false, loadCancellation.Token).ConfigureAwait(true);
                                LiveSourceCollectionView.MoveCurrentToPosition(position);
                                MainWindow.Log.Write(StringDecoder.DecodeString(-1409470083) + liveEntries.Count);
                            }
                            else
                            {
                                int position = LiveSourceCollectionView.CurrentPosition;
                                await M3UListHelper.M3UListHelper.LoadListAsync(text, liveEntries, false, loadCancellation.Token).ConfigureAwait(true);
                                LiveSourceCollectionView.MoveCurrentToPosition(position);
                                MainWindow.Log.Write(StringDecoder.DecodeString(-1409470066) + liveEntries.Count);
                            }
                        }, loadCancellation.Token);
                    }
                    else if (extension == StringDecoder.DecodeString(-1409470339) || extension == StringDecoder.DecodeString(-1409470358) || extension == StringDecoder.DecodeString(-1409470313) || extension == StringDecoder.DecodeString(-1409470308))
                    {
                        // Subtitles apply only when media is loaded. The wait page has its cancel
                        // button hidden, and the remove-and-add runs on a worker task.
                        if (mediaPlayer.IsMediaLoaded)
                        {
                            PleaseWait pleaseWait = new PleaseWait();
                            pleaseWait.CancelButton.Visibility = Visibility.Collapsed;
                            this.PushPage(pleaseWait);
                            Task.Run(delegate
                            {
                                mediaPlayer.RemoveSubtitle();
                                mediaPlayer.AddSubtitle(text);
                                this.NotificationMessage = StringDecoder.DecodeString(-1409463436) + text.SafeFileName();
                            });
                        }
                    }
                    else
                    {
                        // Any other text is treated as a direct stream. Its index is one past the
                        // current count, so with 3 entries it gets Index 4.
                        string title = text.SafeFileName();
                        var logoSize = MainWindow.ConfigMng.Instance.LogoSize;
                        Visibility logoVisibility = GetShowLogo() ? Visibility.Visible : Visibility.Collapsed;
                        var logo = GetShowLogo() ? ImageAssets.FallbackImage : null;
                        int index = liveEntries.Count + 1;
                        // The list entry is added through the dispatcher, which may queue the add,
                        // while PlayEntry runs at once.
                        DispatcherHelper.CheckBeginInvokeOnUI(delegate
                        {
                            liveEntries.Add(new M3UEntry
                            {
                                Index = index,
                                Title = title,
                                Url = text,
                                LogoUrl = null,
                                LogoSize = logoSize,
                                Logo = logo,
                                LogoVisible = logoVisibility,
                                Id = null,
                                Series = null,
                                StreamType = null,
                                Description = null,
                                UseHttpTmpLink = 0,
                                UrlType = UrlTypeEnum.Clipboard
                            });
                        });
                        // PlayEntry receives its own M3UEntry with the same values, not the
                        // instance added to liveEntries.
                        this.PlayEntry(new M3UEntry
                        {
                            Index = index,
                            Title = title,
                            Url = text,
                            LogoUrl = null,
                            LogoSize = logoSize,
                            Logo = logo,
                            LogoVisible = logoVisibility,
                            Id = null,
                            Series = null,
                            StreamType = null,
                            Description = null,
                            UseHttpTmpLink = 0,
                            UrlType = UrlTypeEnum.Clipboard
                        });
                    }
                }
            }
            // This runs on every path, including when the clipboard held no usable text.
            playlistPage.Focus();
        }

        private void OnCopyUrlClick(object sender, RoutedEventArgs e)
        {
            // Copies only when CurrentUrl has at least one character.
            if (mediaPlayer.CurrentUrl.Any())
            {
                Clipboard.SetData(DataFormats.Text, mediaPlayer.CurrentUrl);
                this.NotificationMessage = StringDecoder.DecodeString(-1409470303);
            }
        }

        private void OnAspectRatioMenuClick(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem item)
            {
                // The clicked item's header text becomes the ratio, and an empty header is
                // replaced by a fixed default text.
                currentAspectRatio = item.Header.ToString();
                if (currentAspectRatio.IsNullOrEmpty())
                {
                    currentAspectRatio = StringDecoder.DecodeString(-1409462489);
                }
                mediaPlayer.AspectRatio = currentAspectRatio;
                // CheckAspectRatioMenu then checks whichever item's header equals the final text.
                // A default that matches no header leaves every item unchecked.
                this.CheckAspectRatioMenu(currentAspectRatio);
                this.NotificationMessage = StringDecoder.DecodeString(-1409470270) + currentAspectRatio + StringDecoder.DecodeString(-1409456132);
                MainWindow.Log.Write(StringDecoder.DecodeString(-1409470218) + currentAspectRatio + StringDecoder.DecodeString(-1409456132));
            }
        }

        private void OnCycleAspectRatioClick(object sender, RoutedEventArgs e)
        {
            // Cycling moves from the checked item to the next one but stops short of the last
            // three items. With 8 items, a checked index from 0 to 4 moves forward to index + 1.
            // An index of 5 or later, or no checked item, wraps to item 0.
            int index = AsyncEnumerableExtensions.IndexOfEnumerable<object>(aspectRatioMenu.Items, b => ((MenuItem) b).IsChecked);
            if ((index != -1) && (index < (aspectRatioMenu.Items.Count - 3)))
            {
                ((MenuItem) aspectRatioMenu.Items[index]).IsChecked = false;
                // Only the previously checked item is unchecked and the next one is checked
                // directly, without going through CheckAspectRatioMenu.
                if (aspectRatioMenu.Items[index + 1] is MenuItem)
                {
                    currentAspectRatio = ((MenuItem) aspectRatioMenu.Items[index + 1]).Header.ToString();
                    if (currentAspectRatio.IsNullOrEmpty())
                    {
                        currentAspectRatio = StringDecoder.DecodeString(-1409462489);
                    }
                    mediaPlayer.AspectRatio = currentAspectRatio;
                    ((MenuItem) aspectRatioMenu.Items[index + 1]).IsChecked = true;
                    this.NotificationMessage = StringDecoder.DecodeString(-1409470270) + currentAspectRatio + StringDecoder.DecodeString(-1409456132);
                    MainWindow.Log.Write(StringDecoder.DecodeString(-1409470218) + currentAspectRatio + StringDecoder.DecodeString(-1409456132));
                }
            }
            else if (aspectRatioMenu.Items[0] is MenuItem)
            {
                // The wrap branch takes item 0's header, applies the same empty-header default,
                // and lets CheckAspectRatioMenu reset all the checks.
                currentAspectRatio = ((MenuItem) aspectRatioMenu.Items[0]).Header.ToString();
                if (currentAspectRatio.IsNullOrEmpty())
                {
                    currentAspectRatio = StringDecoder.DecodeString(-1409462489);
                }
                mediaPlayer.AspectRatio = currentAspectRatio;
                this.CheckAspectRatioMenu(currentAspectRatio);
                this.NotificationMessage = StringDecoder.DecodeString(-1409470270) + currentAspectRatio + StringDecoder.DecodeString(-1409456132);
                MainWindow.Log.Write(StringDecoder.DecodeString(-1409470218) + currentAspectRatio + StringDecoder.DecodeString(-1409456132));
            }
        }

        private void OnClockAlignmentClick(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem item)
            {
                // The item's Uid holds the position number: 0 is top right, 1 bottom right, 2 top
                // left and 3 bottom left. The margins keep the clock 50 from the side edge and the
                // top, or 110 from the bottom.
                int alignment = FastNumber.ParseInt(item.Uid);
                switch (alignment)
                {
                    case 0:
                        digitalClock.HorizontalAlignment = HorizontalAlignment.Right;
                        digitalClock.VerticalAlignment = VerticalAlignment.Top;
                        digitalClock.Margin = new Thickness(0.0, 50.0, 50.0, 0.0);
                        break;

                    case 1:
                        digitalClock.HorizontalAlignment = HorizontalAlignment.Right;
                        digitalClock.VerticalAlignment = VerticalAlignment.Bottom;
                        digitalClock.Margin = new Thickness(0.0, 0.0, 50.0, 110.0);
                        break;

                    case 2:
                        digitalClock.HorizontalAlignment = HorizontalAlignment.Left;
                        digitalClock.VerticalAlignment = VerticalAlignment.Top;
                        digitalClock.Margin = new Thickness(50.0, 50.0, 0.0, 0.0);
                        break;

                    case 3:
                        digitalClock.HorizontalAlignment = HorizontalAlignment.Left;
                        digitalClock.VerticalAlignment = VerticalAlignment.Bottom;
                        digitalClock.Margin = new Thickness(50.0, 0.0, 0.0, 110.0);
                        break;
                }
                int digitalClockAlignment = MainWindow.ConfigMng.Instance.DigitalClockAlignment;
                // Check marks move only when both the stored value and the new value index one of
                // the first four menu items. The parsed value is saved below even when it matched
                // no case and left the layout unchanged.
                if ((digitalClock.ContextMenu != null) && ((digitalClockAlignment < 4) && (alignment < 4)))
                {
                    ((MenuItem) digitalClock.ContextMenu.Items[digitalClockAlignment]).IsChecked = false;
                    ((MenuItem) digitalClock.ContextMenu.Items[alignment]).IsChecked = true;
                }
                MainWindow.ConfigMng.Instance.DigitalClockAlignment = alignment;
            }
        }

        /// <summary>
        /// Exactly one item ends up checked, the one whose header equals aspectRatio. If no header matches,
        /// none is checked.
        /// </summary>
        private void CheckAspectRatioMenu(string aspectRatio)
        {
            for (int i = 0; i < aspectRatioMenu.Items.Count; i++)
            {
                // Items that are not MenuItem are skipped and keep their state.
                if (aspectRatioMenu.Items[i] is MenuItem)
                {
                    string header = ((MenuItem) aspectRatioMenu.Items[i]).Header.ToString();
                    ((MenuItem) aspectRatioMenu.Items[i]).IsChecked = header == aspectRatio;
                }
            }
        }

        /// <summary>
        /// Returns the player and its controls to an idle state without closing the page. It stops
        /// the overlay and status timers and the player, clears the track menus, zeroes progress
        /// and duration, and disables the recording controls.
        /// </summary>
        private void ResetPlayerState()
        {
            // Here the timers are null-checked before use, unlike in ResetPlaybackClick.
            if ((infoTimer != null) && infoTimer.IsEnabled)
            {
                infoTimer.Stop();
                mediaPlayer.ShowText("", StringDecoder.DecodeString(-1409469992));
            }
            subtitleSearchMenuItem.IsEnabled = false;
            IsBuffering = false;
            EpgNotification = null;
            channelLogo.Visibility = Visibility.Collapsed;
            channelLogo.Source = null;
            if ((statusTimer != null) && statusTimer.IsEnabled)
            {
                statusTimer.Stop();
                MainWindow.Log.Write(StringDecoder.DecodeString(-1409470010));
            }
            mediaPlayer.Stop();
            scheduleText.Visibility = Visibility.Collapsed;
            ClearTrackMenus();
            ToggleIsPlaying = false;
            progressBar.Value = 0.0;
            DurationPlayer = 0.0;
            MediaLoadedVisibility = Visibility.Collapsed;
            recordMenu.IsEnabled = false;
            recordMenuItem.IsChecked = false;
            // If the brush lookup throws, the exception is swallowed and the record icon keeps its
            // current fill.
            try
            {
                recordIcon.Fill = this.FindTypedResource<Brush>(StringDecoder.DecodeString(-1409451469));
            }
            catch
            {
            }
            // The duration and position labels both get the same fixed text.
            DurationTime = StringDecoder.DecodeString(-1409462447);
            PositionTime = StringDecoder.DecodeString(-1409462447);
        }

        /// <summary>
        /// Tears the page down in a fixed order. isDisposed is set first; then cancellation sources
        /// are disposed and nulled, timers stopped, repeat mode and selection cleared, and config
        /// saved, all before the player is stopped. Each cleanup block has its own try, so a
        /// failure in player cleanup does not skip unhooking the UI handlers. The final steps
        /// restore the main window and call AppShutdown.Release.
        /// </summary>
        private void ClosePlayerPage()
        {
            isDisposed = true;
            // The sources are disposed, not cancelled. Setting them to null lets the ?. calls in
            // the Cancel handlers skip them.
            playCancellation?.Dispose();
            playCancellation = null;
            loadCancellation?.Dispose();
            loadCancellation = null;
            logoCancellation?.Dispose();
            logoCancellation = null;
            clockTimer?.Stop();
            seekSyncTimer?.Stop();
            statusTimer?.Stop();
            controlsVisibilityTimer?.Stop();
            infoTimer?.Stop();
            this.SetRepeatMode(RepeatMode.None);
            this.SetSelectedEntry(null);
            // Configuration is saved before the player is touched, so it is written even if player
            // shutdown throws.
            MainWindow.ConfigMng.SaveConfig();
            MainWindow.Log.Write(StringDecoder.DecodeString(-1409469691));
            try
            {
                if (mediaPlayer != null)
                {
                    IsBuffering = false;
                    mediaPlayer.Stop();
                    // Player events are detached only when IsPlayerInitialized reports true.
                    if (IsPlayerInitialized())
                    {
                        // Detaching with new delegate instances works because delegates compare
                        // equal by target and method.
                        mediaPlayer.MediaPaused -= new EventHandler(this.OnPlayerPaused);
                        mediaPlayer.MediaResumed -= new EventHandler(this.OnPlayerResumed);
                        mediaPlayer.MediaLoaded -= new EventHandler(this.OnPlayerLoaded);
                        mediaPlayer.MediaFinished -= new EventHandler(this.OnPlaybackStopped);
                        mediaPlayer.MediaError -= new EventHandler<MpvErrorEventArgs>(this.OnPlayerError);
                    }
                }
            }
            catch
            {
            }
            try
            {
                // VideoView is null-checked, but within this try the list handlers and the
                // drag-and-drop handlers are detached unconditionally.
                if (VideoView != null)
                {
                    VideoView.VideoMouseWheel -= new VideoMouseEventHandler<MouseWheelDeltaEventArgs>(this.OnVideoMouseWheel);
                    VideoView.VideoPreviewKeyDown -= new KeyEventHandler(this.OnPreviewKeyDownAsync);
                }
                liveList.MouseDoubleClick -= new MouseButtonEventHandler(this.OnLiveDoubleClick);
                vodList.MouseDoubleClick -= new MouseButtonEventHandler(this.OnVodDoubleClick);
                seriesList.MouseDoubleClick -= new MouseButtonEventHandler(this.OnSeriesDoubleClick);
                favoriteList.MouseDoubleClick -= new MouseButtonEventHandler(this.OnFavoriteDoubleClick);
                liveList.PreviewKeyDown -= new KeyEventHandler(this.OnPreviewKeyDownAsync);
                vodList.PreviewKeyDown -= new KeyEventHandler(this.OnPreviewKeyDownAsync);
                seriesList.PreviewKeyDown -= new KeyEventHandler(this.OnPreviewKeyDownAsync);
                favoriteList.PreviewKeyDown -= new KeyEventHandler(this.OnPreviewKeyDownAsync);
                base.Drop -= new DragEventHandler(this.OnDrop);
                base.DragEnter -= new DragEventHandler(this.OnDragEnter);
                liveList.Drop -= new DragEventHandler(this.OnDrop);
                liveList.DragEnter -= new DragEventHandler(this.OnDragEnter);
                // The screen saver is re-enabled inside the try, so an exception earlier in this
                // block skips that step.
                MainWindow.EnableScreenSaver();
            }
            catch
            {
            }
            // The main content is shown, the window is switched to the main menu and the page is
            // removed, in that order and outside any try.
            MainWindow.ShowContent();
            MainWindow.SwitchState(MainWindow.SwitchTarget.ShowMainMenu);
            MainWindow.RemovePage();
            AppShutdown.Release();
        }

        private void OnPageMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Making the page a focus scope and focusing the page itself pulls logical focus off
            // child controls whenever the page is clicked.
            FocusManager.SetIsFocusScope(this, true);
            FocusManager.SetFocusedElement(this, this);
        }

        private void OnInfoClick(object sender, RoutedEventArgs e)
        {
            // Toggles the info overlay. With media loaded and the timer off, the overlay starts.
            // Whenever the timer is on, it stops and empty text is shown. With no media and the
            // timer off, nothing happens.
            if (mediaPlayer.IsMediaLoaded && !infoTimer.IsEnabled)
            {
                infoTimer.Start();
                mediaPlayer.ShowInfo();
            }
            else if (infoTimer.IsEnabled)
            {
                infoTimer.Stop();
                mediaPlayer.ShowText("", StringDecoder.DecodeString(-1409469992));
            }
        }

        private void OnSnapshotClick(object sender, RoutedEventArgs e)
        {
            // The taking-snapshot flag blocks a second snapshot while one is in progress, and only
            // playing media is captured.
            if (!IsTakingSnapshot() && mediaPlayer.IsPlaying)
            {
                SetTakingSnapshot(true);
                try
                {
                    // An empty snapshot location is replaced by a path under the user's Personal
                    // folder and stored in config, so later snapshots reuse it.
                    if (MainWindow.ConfigMng.Instance.SnapshotsLocation.IsNullOrEmpty())
                    {
                        MainWindow.ConfigMng.Instance.SnapshotsLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), StringDecoder.DecodeString(-1409452536), StringDecoder.DecodeString(-1409452440));
                    }
                    // The file name comes from BuildTimestampedPath with a fixed prefix text and
                    // suffix text.
                    mediaPlayer.TakeSnapshot(FileExtensions.BuildTimestampedPath(MainWindow.ConfigMng.Instance.SnapshotsLocation, StringDecoder.DecodeString(-1409463138), StringDecoder.DecodeString(-1409463153)));
                    this.NotificationMessage = StringDecoder.DecodeString(-1409463115);
                }
                catch (Exception exception)
                {
                    // Any exception is shown as a notification with its type and message instead
                    // of being propagated.
                    this.NotificationMessage = string.Format(StringDecoder.DecodeString(-1409463445), exception.GetType(), exception.Message);
                }
                finally
                {
                    // The flag is cleared in finally, so a failed snapshot does not block later
                    // ones.
                    SetTakingSnapshot(false);
                }
            }
        }

        private void OnLoadSubtitleClick(object sender, RoutedEventArgs e)
        {
            // Loading a subtitle requires a non-null player with media loaded, and the dialog
            // offers only the srt filter.
            if ((mediaPlayer != null) && mediaPlayer.IsMediaLoaded)
            {
                VistaOpenFileDialog openFileDialog = new VistaOpenFileDialog {
                    Multiselect = false,
                    Title = "Otwórz plik napisów",
                    RestoreDirectory = true,
                    Filter = "SRT|*.srt"
                };
                if (openFileDialog.ShowDialog(MainWindow.Instance).Value)
                {
                    string fileName = openFileDialog.FileName;
                    mediaPlayer.RemoveSubtitle();
                    mediaPlayer.AddSubtitle(fileName);
                    this.NotificationMessage = StringDecoder.DecodeString(-1409463436) + fileName.SafeFileName();
                }
            }
        }

        private void OnScheduleTick(object sender, EventArgs e)
        {
            // When no scheduled tasks are left, the timer stops itself and OnRecordingStopped runs
            // on the UI thread.
            if (!SchedulerService.HasScheduledTasks())
            {
                scheduleTimer.Stop();
                DispatcherHelper.CheckInvokeOnUI(delegate {
                    this.OnRecordingStopped();
                });
            }
            else
            {
                // Each CheckSchedules result is passed to the UI thread. Any result other than
                // StartRecording or StopRecording goes to OnScheduleCleared.
                switch (SchedulerService.CheckSchedules())
                {
                    case ScheduledAction.StartRecording:
                        DispatcherHelper.CheckInvokeOnUI(delegate {
                            this.StartRecording();
                        });
                        break;

                    case ScheduledAction.StopRecording:
                        DispatcherHelper.CheckInvokeOnUI(delegate {
                            this.OnScheduleStopped();
                        });
                        break;

                    default:
                        DispatcherHelper.CheckInvokeOnUI(delegate {
                            this.OnScheduleCleared();
                        });
                        break;
                }
            }
        }
    }
}
