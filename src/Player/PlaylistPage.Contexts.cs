/*
 * Nested helper classes of PlaylistPage that carry captured state (the page, an element, a
 * category, a selected value) into callbacks and async work. LoadPlaylistContext drives a load: it
 * fetches data for a category from the Xtream client or the portal client and hands it to a fetch
 * context that replaces entries on the UI thread. It then retires the page's load cancellation
 * source and goes on to a VOD load guarded by the logo cancellation source. Cancelling through the
 * wait screen cancels both sources and pops the page. The other classes build VOD category rows
 * and track menu items, remove a clicked element, match favorites, and swap in live entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using libmpv.Extensions;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using belreren.Pages.Other;

namespace Player
{
    public sealed partial class PlaylistPage : Page, INotifyPropertyChanged, IComponentConnector
    {
        /// <summary>
        /// Turns one Xtream category into a VOD list row, taking logo size, image and visibility
        /// from the owning loader so every category row looks the same.
        /// </summary>
        private sealed class XtreamVodEntryBuilder
        {
            public int EntryIndex;
            public XtreamCategory Category;
            public VodCategoryLoader Context;

            internal void AddCategoryEntry()
            {
                // The row has no URL, series or stream type, and its Id is the category id as
                // text, so it stands for a category rather than a playable stream.
                Context.Page.vodEntries.Add(new M3UEntry
                {
                    Index = EntryIndex,
                    Title = Category.category_name,
                    Url = null,
                    LogoUrl = null,
                    LogoSize = Context.LogoSize,
                    Logo = Context.Logo,
                    LogoVisible = Context.LogoVisibility,
                    Id = Category.category_id.ToString(),
                    Series = null,
                    StreamType = null,
                    Description = null,
                    UseHttpTmpLink = 0,
                    UrlType = UrlTypeEnum.Vod
                });
            }
        }

        /// <summary>
        /// Binds one element to the click handler so the page removes that exact element when the
        /// handler fires.
        /// </summary>
        private sealed class ElementClickContext
        {
            public PlaylistPage Page;
            public FrameworkElement Element;

            internal void OnElementClicked(object sender, EventArgs e)
            {
                Page.RemovePage(Element);
            }
        }

        private sealed class LoadPlaylistContext
        {
            public PlaylistPage Page;
            public PleaseWait WaitScreen;
            public string CategoryId;
            public int PageNumber;

            /// <summary>
            /// Sets loadStatus to 1 and cancels each source only if it exists and is not already
            /// cancelled, so a repeated click does nothing more to them.
            /// </summary>
            internal void OnCancelClicked(object sender, RoutedEventArgs e)
            {
                Page.loadStatus = 1;
                var load = Page.loadCancellation;
                if (load != null && !load.IsCancellationRequested)
                {
                    load.Cancel();
                }
                var logoLoad = Page.logoCancellation;
                if (logoLoad != null && !logoLoad.IsCancellationRequested)
                {
                    logoLoad.Cancel();
                }
                // CompleteLoading is queued through the dispatcher helper rather than called
                // directly.
                DispatcherHelper.CheckBeginInvokeOnUI(new Action(CompleteLoading));
            }

            internal void CompleteLoading()
            {
                WaitScreen.IsArcsActive = false;
                Page.PopPage();
            }

            /// <summary>
            /// Page.loadCancellation must be non-null on entry, because its Token is read with no
            /// null check.
            /// </summary>
            internal async Task StartLoadAsync()
            {
                PlaylistFetchContext fetchContext = new PlaylistFetchContext();
                fetchContext.Context = this;
                if (Page.GetPortalType() == PortalType.UserPass)
                {
                    // A UserPass portal loads by category alone, while the other portal also takes
                    // PageNumber.
                    fetchContext.Data = await XtreamPortalClient.GetInstance().LoadPlaylistByCategoryAsync(CategoryId, Page.loadCancellation.Token);
                }
                else
                {
                    fetchContext.Data = await PortalClient.GetInstance().LoadVodPageAsync(CategoryId, PageNumber, Page.loadCancellation.Token);
                }

                // StartReplace runs on the UI thread at Send priority, and the Task it returns is
                // awaited, so the entries are replaced before the cancellation source is retired
                // below.
                await DispatcherHelper.InvokeSynchronouslyOnUI<Task>(new Func<Task>(fetchContext.StartReplace), DispatcherPriority.Send);

                // Once the replace is done, the source is cancelled and cleared so later code
                // cannot reuse a finished load's token.
                if (Page.loadCancellation != null && !Page.loadCancellation.IsCancellationRequested)
                {
                    Page.loadCancellation.Cancel();
                    Page.loadCancellation = null;
                }

                // Categories load only when VOD applies and logoCancellation is still live. Otherwise
                // that source is cancelled and nulled so nothing keeps waiting on it.
                if (!Page.isDisposed && Page.logoCancellation != null && !Page.logoCancellation.IsCancellationRequested)
                {
                    await Page.LoadPlaylistAsync(UrlTypeEnum.Vod, Page.logoCancellation.Token);
                }
                else if (Page.logoCancellation != null)
                {
                    if (!Page.logoCancellation.IsCancellationRequested)
                    {
                        Page.logoCancellation.Cancel();
                    }
                    Page.logoCancellation = null;
                }
            }
        }

        /// <summary>
        /// Adds the video tracks to their menu through the page's AddMenuItem, checking the one
        /// that is playing.
        /// </summary>
        private sealed class VideoTrackMenuBuilder
        {
            public string SelectedValue;
            public PlaylistPage Page;

            internal void AddMenuItem(KeyValuePair<string, string> item) => Page.AddMenuItem(item, SelectedValue);
        }

        private sealed class SubtitleTrackMenuBuilder
        {
            public string SelectedValue;
            public PlaylistPage Page;

            /// <summary>
            /// Items whose key fails StringExtensions.Any are skipped. The header shows the key,
            /// but the check compares the value: with SelectedValue "2", only the item whose Value
            /// is "2" is checked.
            /// </summary>
            internal void AddMenuItem(KeyValuePair<string, string> item)
            {
                if (StringExtensions.Any(item.Key))
                {
                    MenuItem menuItem = new MenuItem { Header = item.Key };
                    if (SelectedValue == item.Value)
                    {
                        menuItem.IsChecked = true;
                    }
                    menuItem.Click += new RoutedEventHandler(Page.OnSubtitleTrackClick);
                    Page.subtitleTrackMenu.Items.Add(menuItem);
                }
            }
        }

        private sealed class FavoriteEntryContext
        {
            public M3UEntry Target;

            /// <summary>
            /// Matches on title alone, so two entries with the same title but different URLs count
            /// as the same favorite.
            /// </summary>
            internal bool MatchesTitle(M3UEntry entry)
            {
                return entry.Title == Target.Title;
            }
        }

        private sealed class ReplaceEntriesContext
        {
            public List<M3UEntry> Entries;
            public FileOutputContext Context;

            internal void ReplaceEntries()
            {
                // Reads loadCancellation.Token directly, so this must run before StartLoadAsync
                // clears that source.
                Context.Page.liveEntries.ReplaceRange(Entries, Context.Page.loadCancellation.Token);
                // After live entries are loaded, the VOD tab is disabled and the buffering
                // indicator is hidden.
                Context.Page.VodTab.IsEnabled = false;
                Context.Page.BufferingIndicator.Visibility = Visibility.Collapsed;
            }
        }
    }
}
