/*
 * Small helper objects that carry state for callbacks and async work on PlaylistPage. Most hold a
 * page reference, either directly or through an owner or context chain, plus the values one
 * callback needs, and expose methods handed to the dispatcher, to menu item loops or to parallel
 * loops. Loaders fill the live, VOD and series entry collections, and the logo sweeps then walk
 * those collections, setting each entry's Logo. Two IAsyncStateMachine structs run page work on
 * the UI thread and continue with track-menu rebuilding. Several helpers share the page's
 * loadCancellation and logoCancellation sources.
 */
using libmpv.Extensions;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using belreren.Pages.Other;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Player
{
	public sealed partial class PlaylistPage : Page, INotifyPropertyChanged
	{
		private sealed partial class ReplaceEntriesClosure
		{
			/// <summary>
			/// Replaces the live list under the current load token, then disables the VOD tab and
			/// hides the buffering indicator. The page is reached through Owner.Media.
			/// </summary>
			internal void ReplaceEntries()
			{
				Owner.Media.Page.liveEntries.ReplaceRange(Entries, Owner.Media.Page.loadCancellation.Token);
				Owner.Media.Page.VodTab.IsEnabled = false;
				Owner.Media.Page.BufferingIndicator.Visibility = Visibility.Collapsed;
			}
		}

		private sealed class ApplyDataClosure
		{
			public PlaylistData Data;

			public PlaylistDataContext Owner;

			internal async Task ApplyDataAsync()
			{
				await Task.Delay(5);
				// An empty or missing result keeps the current series list and only sets loadStatus to 1.
				if (Data?.Entry != null && Data.Entry.Count > 0)
				{
					// Clearing first means the series list never mixes old and new entries,
					// whatever ReplaceRange does with existing items.
					Owner.Page.seriesEntries.Clear();
					Owner.Page.seriesEntries.ReplaceRange(Data.Entry, Owner.Page.loadCancellation.Token);
				}
				else
				{
					Owner.Page.loadStatus = 1;
				}
				// These steps run in both branches, so the dialog's arcs stop and the page is
				// popped even when nothing was loaded.
				Owner.Dialog.IsArcsActive = false;
				Owner.Page.PopPage();
				// TogglePlaylistPanel flips the panel, so it is called only when the grid is not
				// already visible; otherwise an open panel would be closed.
				if (Owner.Page.playlistGrid.Visibility != Visibility.Visible)
				{
					Owner.Page.TogglePlaylistPanel();
				}
			}
		}

		/// <summary>
		/// The chosen device Uid is shared by UpdateChecked, which marks the menu, and
		/// ApplyAudioDevice, which hands it to the player.
		/// </summary>
		private sealed class AudioDeviceMenuClosure
		{
			public string Uid;

			public PlaylistPage Page;

			/// <summary>
			/// Items that are not MenuItem are skipped. Every MenuItem is rewritten, so only items
			/// whose Uid equals the chosen Uid stay checked and all others are unchecked.
			/// </summary>
			internal void UpdateChecked(object item)
			{
				MenuItem menuItem = item as MenuItem;
				if (menuItem != null)
				{
					menuItem.IsChecked = menuItem.Uid == Uid;
				}
			}

			internal void ApplyAudioDevice()
			{
				Page.mediaPlayer.AudioDevice = Uid;
			}
		}

		/// <summary>
		/// Carries the page and file name that EntryHost reads for loading. Matches uses ordinal
		/// string equality, so a null Target matches only a null value.
		/// </summary>
		private sealed class FileNameMatcher
		{
			public PlaylistPage Page;

			public string FileName;

			public string Target;

			internal bool Matches(string value)
			{
				return value == Target;
			}
		}

		private sealed class ErrorNotifier
		{
			public PlaylistPage Page;

			public Exception Error;

			internal void Notify()
			{
				// Builds the notification from the exception's type and message through a format
				// string from StringDecoder. Error must be set before Notify runs.
				Page.NotificationMessage = string.Format(StringDecoder.DecodeString(-1409463445), Error.GetType(), Error.Message);
			}
		}

		[StructLayout(LayoutKind.Auto)]
		private struct PageLoadStateMachine : IAsyncStateMachine
		{
			public int State;

			public AsyncVoidMethodBuilder Builder;

			public PlaylistPage Page;

			private TaskAwaiter Awaiter;

			/// <summary>
			/// State 0 means suspended while waiting for OnMediaLoaded, and -2 means finished. On
			/// first entry the load starts on the UI thread. If it is still pending, the awaiter is
			/// stored, State becomes 0 and the method returns; the builder calls MoveNext again on
			/// completion, which takes the else branch.
			/// </summary>
			void IAsyncStateMachine.MoveNext()
			{
				int state = State;
				PlaylistPage page = Page;
				try
				{
					TaskAwaiter awaiter;
					if (state != 0)
					{
						awaiter = DispatcherHelper.RunAsyncOnUI(page.OnMediaLoaded).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Awaiter = awaiter;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					else
					{
						awaiter = Awaiter;
						Awaiter = default(TaskAwaiter);
						State = -1;
					}
					// Rethrows any failure from the UI load, so the status timer and RebuildTrackMenus run only
					// after a successful load.
					awaiter.GetResult();
					page.statusTimer?.Start();
					page.RebuildTrackMenus();
				}
				catch (Exception exception)
				{
					State = -2;
					// With an async-void builder there is no caller to return the failure to, so
					// the exception is raised on the captured synchronization context instead.
					Builder.SetException(exception);
					return;
				}
				State = -2;
				Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		private sealed class XtreamLiveEntryBuilder
		{
			public int Index;

			public XtreamCategory Category;

			public LiveCategoryLoader Context;

			/// <summary>
			/// Adds one Xtream category as a live entry with no Url. The category id becomes the
			/// string Id, and the logo size, image and visibility come from the shared loader
			/// context.
			/// </summary>
			internal void AddEntry()
			{
				Context.Page.liveEntries.Add(new M3UEntry
				{
					Index = Index,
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
					UrlType = UrlTypeEnum.Live
				});
			}
		}

		private sealed class MagSeriesEntryBuilder
		{
			public int Index;

			public MagCategory Category;

			public SeriesCategoryLoader Context;

			/// <summary>
			/// Adds one Mag category as a series entry. Here the category id is stored in
			/// StreamType and Id stays null, unlike the Xtream live entries.
			/// </summary>
			internal void AddEntry()
			{
				Context.Page.seriesEntries.Add(new M3UEntry
				{
					Index = Index,
					Title = Category.title,
					Url = null,
					LogoUrl = null,
					LogoSize = Context.LogoSize,
					Logo = Context.Logo,
					LogoVisible = Context.LogoVisibility,
					Id = null,
					Series = null,
					StreamType = Category.id,
					Description = null,
					UseHttpTmpLink = 0,
					UrlType = UrlTypeEnum.Series
				});
			}
		}

		private sealed class LiveEntryBuilder
		{
			public string Title;

			public double LogoSize;

			public ImageSource Logo;

			public Visibility LogoVisible;

			public PlaylistFileLoader Context;

			/// <summary>
			/// The entry takes its index and Url from Context.Media. Here Url is the local file
			/// path, not a stream address.
			/// </summary>
			internal void AddLiveEntry()
			{
				Context.Media.Page.liveEntries.Add(new M3UEntry
				{
					Index = Context.Media.Index,
					Title = Title,
					Url = Context.Media.FilePath,
					LogoUrl = null,
					LogoSize = LogoSize,
					Logo = Logo,
					LogoVisible = LogoVisible,
					Id = null,
					Series = null,
					StreamType = null,
					Description = null,
					UseHttpTmpLink = 0,
					UrlType = UrlTypeEnum.Live
				});
			}
		}

		private sealed class LogoLoader
		{
			public PlaylistPage Page;

			public CancellationToken Token;

			/// <summary>
			/// Async void, so no caller awaits it. Because of ConfigureAwait(false), the cleanup
			/// after the loop may run on a thread-pool thread rather than the UI thread. Only
			/// OperationCanceledException is swallowed.
			/// </summary>
			internal async void StartLogoSweep()
			{
				if (Page.liveEntries != null && Page.liveEntries.Count > 0)
				{
					try
					{
						// Passes 2 as the parallelism argument and the sweep token, so cancelling
						// Token ends the loop through the catch below.
						await AsyncEnumerableExtensions.ParallelForEachAsync<M3UEntry>(Page.liveEntries, LoadLogoAsync, 2, Token).ConfigureAwait(false);
					}
					catch (OperationCanceledException)
					{
					}
				}
				// Runs after the sweep, so logoCancellation is released only once every logo task has
				// finished or the sweep was cancelled.
				Page.logoCancellation?.Dispose();
				Page.logoCancellation = null;
			}

			internal async Task LoadLogoAsync(M3UEntry entry, CancellationToken token)
			{
				// Each entry's Logo is overwritten with the image loaded from its LogoUrl using
				// the page's user agent.
				entry.Logo = await ImageAssets.LoadImageAsync(entry.LogoUrl, Page.userAgent, token);
			}

			/// <summary>
			/// Same pattern as StartLogoSweep over vodEntries, ending with the same
			/// logoCancellation cleanup.
			/// </summary>
			internal async void StartIconSweep()
			{
				if (Page.vodEntries != null && Page.vodEntries.Count > 0)
				{
					try
					{
						await AsyncEnumerableExtensions.ParallelForEachAsync<M3UEntry>(Page.vodEntries, LoadIconAsync, 2, Token).ConfigureAwait(false);
					}
					catch (OperationCanceledException)
					{
					}
				}
				Page.logoCancellation?.Dispose();
				Page.logoCancellation = null;
			}

			internal async Task LoadIconAsync(M3UEntry entry, CancellationToken token)
			{
				entry.Logo = await ImageAssets.LoadImageAsync(entry.LogoUrl, Page.userAgent, token);
			}

			/// <summary>
			/// Same pattern over seriesEntries. Whichever sweep finishes last leaves
			/// logoCancellation null.
			/// </summary>
			internal async void StartPosterSweep()
			{
				if (Page.seriesEntries != null && Page.seriesEntries.Count > 0)
				{
					try
					{
						await AsyncEnumerableExtensions.ParallelForEachAsync<M3UEntry>(Page.seriesEntries, LoadPosterAsync, 2, Token).ConfigureAwait(false);
					}
					catch (OperationCanceledException)
					{
					}
				}
				Page.logoCancellation?.Dispose();
				Page.logoCancellation = null;
			}

			internal async Task LoadPosterAsync(M3UEntry entry, CancellationToken token)
			{
				entry.Logo = await ImageAssets.LoadImageAsync(entry.LogoUrl, Page.userAgent, token);
			}
		}

		private sealed class SubtitleTrackMenu
		{
			public string Track;

			public PlaylistPage Page;

			internal void UpdateChecked(object item)
			{
				MenuItem menuItem = item as MenuItem;
				if (menuItem != null)
				{
					// Matches by header text, so menu headers must be strings; a header of another
					// type makes this cast throw.
					menuItem.IsChecked = (string)menuItem.Header == Track;
				}
			}

			internal void ApplySubtitleTrack()
			{
				Page.mediaPlayer.SubtitleTrack = Track;
			}
		}

		private sealed class FileEntriesContext
		{
			public List<M3UEntry> Entries;

			public EntryHost Host;

			/// <summary>
			/// Entries are loaded by EntryHost off the UI thread. This hands them to the page's
			/// ReplaceEntries, and it is dispatched to the UI thread.
			/// </summary>
			internal void ReplaceEntries()
			{
				Host.Context.Page.ReplaceEntries(Entries);
			}
		}

		/// <summary>
		/// The guide item that EpgNotification shows in the guide banner; a null item hides it.
		/// </summary>
		private sealed class EpgItemContext
		{
			public MagEpgItem Item;

			public PlaylistPage Page;

			internal void Show()
			{
				Page.GuideView.EpgSource = Item;
				Page.GuideView.Visibility = Item == null ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		/// <summary>
		/// Handlers and delegates that need no state of their own, made once and shared.
		/// </summary>
		private sealed class AspectRatioMenuCache
		{
			/// <summary>
			/// One shared instance, so its methods can be used as handlers without per-page state;
			/// the page arrives as the sender.
			/// </summary>
			public static readonly AspectRatioMenuCache Instance = new AspectRatioMenuCache();

			public static Func<M3UEntry, CancellationToken, Task> EntrySearchFunc;

			/// <summary>
			/// While the aspect-ratio menu is open, the wheel steps through its ratios.
			/// </summary>
			internal void OnPreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
			{
				if (sender is PlaylistPage page && page.aspectRatioMenu.IsSubmenuOpen)
				{
					page.OnCycleAspectRatioClick(sender, e);
					e.Handled = true;
				}
			}

			/// <summary>
			/// Loads a series entry's poster.
			/// </summary>
			internal async Task LoadEntryInfoAsync(M3UEntry entry, CancellationToken token)
			{
				// Unlike the LogoLoader methods, this passes null as the user agent.
				entry.Logo = await ImageAssets.LoadImageAsync(entry.LogoUrl, null, token);
			}
		}

		private sealed class EntryHost
		{
			public PleaseWait WaitDialog;

			public FileNameMatcher Context;

			/// <summary>
			/// Cancellation is requested at most once. The reset is dispatched to the UI thread, so
			/// the dialog closes even if the load never reaches FinishLoading.
			/// </summary>
			internal void OnCancelClick(object sender, RoutedEventArgs e)
			{
				if (Context.Page.loadCancellation != null && !Context.Page.loadCancellation.IsCancellationRequested)
				{
					Context.Page.loadCancellation.Cancel();
				}
				DispatcherHelper.CheckBeginInvokeOnUI(ResetLoadingState);
			}

			internal void ResetLoadingState()
			{
				WaitDialog.IsArcsActive = false;
				Context.Page.PopPage();
			}

			internal async Task LoadPlaylistAsync()
			{
				FileEntriesContext loadContext = new FileEntriesContext();
				loadContext.Host = this;
				// Reads the file under the page's load token. A null or empty result leaves the
				// current entries untouched.
				loadContext.Entries = await M3UFile.Instance.LoadFromFileAsync(Context.FileName, Context.Page.loadCancellation.Token);
				if (loadContext.Entries != null && loadContext.Entries.Count > 0)
				{
					await DispatcherHelper.RunAsyncOnUI(loadContext.ReplaceEntries);
				}
				// Runs whether or not entries were found. If the load throws, for example on
				// cancellation, this line is not reached and OnCancelClick's reset covers closing.
				DispatcherHelper.InvokeOnUI(FinishLoading);
			}

			internal void FinishLoading()
			{
				WaitDialog.IsArcsActive = false;
				Context.Page.PopPage();
			}
		}

		[StructLayout(LayoutKind.Auto)]
		private partial struct RestartUiState : IAsyncStateMachine
		{
			public int State;

			public AsyncVoidMethodBuilder Builder;

			public PlaylistPage Page;

			private TaskAwaiter Awaiter;

			/// <summary>
			/// RestartUi's body: resets the player, then waits for the track menus to be rebuilt.
			/// </summary>
			void IAsyncStateMachine.MoveNext()
			{
				int num = State;
				try
				{
					TaskAwaiter awaiter;
					if (num != 0)
					{
						// ResetPlayerState runs synchronously on the calling thread before the
						// menu rebuild is queued on the UI thread.
						Page.ResetPlayerState();
						awaiter = DispatcherHelper.RunAsyncOnUI(Page.RebuildTrackMenus).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Awaiter = awaiter;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					else
					{
						awaiter = Awaiter;
						Awaiter = default(TaskAwaiter);
						State = -1;
					}
					// Rethrows any failure from RebuildTrackMenus so it goes to the builder's
					// SetException path.
					awaiter.GetResult();
				}
				catch (Exception exception)
				{
					State = -2;
					Builder.SetException(exception);
					return;
				}
				State = -2;
				Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}
	}
}
