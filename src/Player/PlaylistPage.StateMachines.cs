/*
 * Async workflows and small helper objects behind the playlist page: loading a category's playlist
 * with an optional PIN prompt, filling the live, VOD and series category lists, replacing the VOD
 * list after a fetch, loading list images per URL type, reacting to player errors according to the
 * repeat mode, and fetching subtitle text. Each async workflow is a struct holding an integer
 * State: -1 means running or not yet started, 0 and up names the await to resume after, and -2
 * means finished. Helper classes carry the values a callback needs, so a method such as AddEntry
 * can be handed to the UI dispatcher as a plain Action. Most list changes and navigation go to the
 * UI thread through DispatcherHelper, while the playlist load itself runs on the thread pool.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using libmpv.Extensions;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using belreren.Pages.Other;
using static belreren.MainWindow;
using MpvErrorEventArgs = libmpv.Player.MpvErrorEventArgs;
using MsgBoxResult = belreren.Controls.MessageBox.MsgBoxResult;
using PinDialog = belreren.Controls.OpenDialog.PinDialog;

namespace Player
{
	public sealed partial class PlaylistPage : Page, INotifyPropertyChanged, IComponentConnector
	{
		private partial struct OpenVodItemState : IAsyncStateMachine
		{
			/// <summary>
			/// Resumes from State: 0 continues after the PIN dialog, 1 continues after the
			/// background load, and any other value starts from the beginning.
			/// </summary>
			void IAsyncStateMachine.MoveNext()
			{
				int num = State;
				PlaylistPage page = Page;
				try
				{
					TaskAwaiter loadAwaiter = default(TaskAwaiter);
					// Stays true unless the PIN step rejects the request; it also decides whether
					// a load result is read at the end.
					bool loading = true;
					if (num == 1)
					{
						// Taking the stored awaiter and setting State back to -1 before going on
						// keeps a later resume from reusing it.
						loadAwaiter = LoadAwaiter;
						LoadAwaiter = default(TaskAwaiter);
						State = -1;
					}
					else
					{
						TaskAwaiter<MsgBoxResult> pinAwaiter = default(TaskAwaiter<MsgBoxResult>);
						bool pinAsked = false;
						if (num == 0)
						{
							pinAwaiter = PinAwaiter;
							PinAwaiter = default(TaskAwaiter<MsgBoxResult>);
							State = -1;
							pinAsked = true;
						}
						else
						{
							// A fresh context carries the page, category id and page number into
							// the background load started below.
							Context = new LoadPlaylistContext();
							Context.Page = Page;
							Context.CategoryId = CategoryId;
							Context.PageNumber = PageNumber;
							// Logo loading for the previous list is cancelled first; a new logo
							// source is created only once loading actually starts.
							if (page.logoCancellation != null && !page.logoCancellation.IsCancellationRequested)
							{
								page.logoCancellation.Cancel();
								page.logoCancellation = null;
							}
							// A null or empty category id takes the same decoded default name that the
							// PIN rule below compares against, so an unnamed playlist always
							// counts as protected.
							if (Context.CategoryId.IsNullOrEmpty())
							{
								Context.CategoryId = StringDecoder.DecodeString(-1409463536);
							}
							// An active filter is cleared before the new list is requested.
							if (page.FilterText.Any())
							{
								page.ClearFilter();
							}
							string pin = ConfigMng.Instance.Pin;
							// The PIN is asked only when a PIN is configured and the name equals
							// that default or the title contains one of the listed markers,
							// matched case-insensitively. Every other request goes straight to
							// loading.
							if (pin.Any() && (Context.CategoryId == StringDecoder.DecodeString(-1409463536) || Title.IndexOfAnyArrayInsensitive(new string[]
							{
								StringDecoder.DecodeString(-1409463369),
								StringDecoder.DecodeString(-1409463363),
								StringDecoder.DecodeString(-1409463381),
								StringDecoder.DecodeString(-1409450463)
							}) != -1))
							{
								pinAwaiter = PinDialog.Show(pin, page).GetAwaiter();
								// If the dialog has already finished, control falls through to the
								// result check without suspending.
								if (!pinAwaiter.IsCompleted)
								{
									State = 0;
									PinAwaiter = pinAwaiter;
									Builder.AwaitUnsafeOnCompleted(ref pinAwaiter, ref this);
									return;
								}
								pinAsked = true;
							}
						}
						if (pinAsked)
						{
							// Yes goes on to loading. No shows a notification and stops; any other
							// result stops without a message.
							MsgBoxResult result = pinAwaiter.GetResult();
							if (result != MsgBoxResult.Yes)
							{
								if (result == MsgBoxResult.No)
								{
									page.NotificationMessage = StringDecoder.DecodeString(-1409463332);
								}
								loading = false;
							}
						}
						if (loading)
						{
							if (!Title.IsNullOrEmpty())
							{
								page.NotificationMessage = StringDecoder.DecodeString(-1409462480) + Title;
							}
							// A load still running is cancelled before a new token source replaces
							// it, so only the newest request holds loadCancellation.
							if (page.loadCancellation != null && !page.loadCancellation.IsCancellationRequested)
							{
								page.loadCancellation.Cancel();
								page.loadCancellation = null;
							}
							page.loadCancellation = new CancellationTokenSource();
							page.logoCancellation = new CancellationTokenSource();
							// The wait screen is pushed before the load starts and its cancel
							// button is wired to the context; this method never pops it itself.
							Context.WaitScreen = new PleaseWait();
							Context.WaitScreen.CancelClick += Context.OnCancelClicked;
							page.PushPage(Context.WaitScreen);
							// StartLoadAsync runs on the thread pool; if the token is already
							// cancelled when Task.Run would start it, the task ends cancelled and
							// GetResult below throws.
							loadAwaiter = Task.Run(new Func<Task>(Context.StartLoadAsync), page.loadCancellation.Token).GetAwaiter();
							if (!loadAwaiter.IsCompleted)
							{
								State = 1;
								LoadAwaiter = loadAwaiter;
								Builder.AwaitUnsafeOnCompleted(ref loadAwaiter, ref this);
								return;
							}
						}
					}
					if (loading)
					{
						// Reading the result rethrows any exception from the load, which the catch
						// turns into a faulted task for this method.
						loadAwaiter.GetResult();
					}
				}
				catch (Exception exception)
				{
					// Context is released on both the fault and the success path, so the finished
					// machine keeps no reference to it.
					State = -2;
					Context = null;
					Builder.SetException(exception);
					return;
				}
				State = -2;
				Context = null;
				Builder.SetResult();
			}

			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		/// <summary>
		/// Shared settings for adding favorite channels: every per-channel task reads the logo
		/// size, logo visibility and Source from one instance.
		/// </summary>
		private sealed class ChannelLoadContext
		{
			public double LogoSize;

			public Visibility LogoVisibility;

			public FavoriteChannelLoader Source;

			/// <summary>
			/// Runs the per-channel machine up to its first await and returns its task; the (item,
			/// index) shape lets it serve as a per-item callback.
			/// </summary>
			[AsyncStateMachine(typeof(ChannelItemStateMachine))]
			internal Task AddChannelItemAsync(MagChannel channel, int index)
			{
				ChannelItemStateMachine stateMachine = default(ChannelItemStateMachine);
				stateMachine.Builder = AsyncTaskMethodBuilder.Create();
				stateMachine.Owner = this;
				stateMachine.Channel = channel;
				stateMachine.Index = index;
				stateMachine.State = -1;
				stateMachine.Builder.Start(ref stateMachine);
				return stateMachine.Builder.Task;
			}

			[StructLayout(LayoutKind.Auto)]
			internal struct ChannelItemStateMachine : IAsyncStateMachine
			{
				public int State;

				public AsyncTaskMethodBuilder Builder;

				public ChannelLoadContext Owner;

				public int Index;

				public MagChannel Channel;

				private TaskAwaiter Awaiter;

				/// <summary>
				/// Copies owner, index and channel into a ChannelClosure so the UI action sees this
				/// call's values, then awaits that action at Send, the dispatcher's highest
				/// priority, so the row is added ahead of queued rendering work.
				/// </summary>
				void IAsyncStateMachine.MoveNext()
				{
					int num = State;
					ChannelLoadContext owner = Owner;
					try
					{
						TaskAwaiter awaiter;
						if (num != 0)
						{
							ChannelClosure closure = new ChannelClosure { Scope = owner, Index = Index, Channel = Channel };
							awaiter = DispatcherHelper.RunAsyncOnUI(new Action(closure.AddEntry), DispatcherPriority.Send).GetAwaiter();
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

				[DebuggerHidden]
				void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
				{
					Builder.SetStateMachine(stateMachine);
				}
			}
		}

		/// <summary>
		/// Turns one category into a VOD list row that has an id and title but no URL, stream type
		/// or description, so the row stands for a category rather than a playable stream.
		/// </summary>
		private sealed class MagVodEntryBuilder
		{
			public int Index;

			public MagCategory Category;

			public VodCategoryLoader Owner;

			internal void AddEntry()
			{
				// Logo image, size and visibility come from the loader, so every row added in one
				// pass looks the same.
				Owner.Page.vodEntries.Add(new M3UEntry
				{
					Index = Index,
					Title = Category.title,
					Url = null,
					LogoUrl = null,
					LogoSize = Owner.LogoSize,
					Logo = Owner.Logo,
					LogoVisible = Owner.LogoVisibility,
					Id = Category.id,
					Series = null,
					StreamType = null,
					Description = null,
					UseHttpTmpLink = 0,
					UrlType = UrlTypeEnum.Vod
				});
			}
		}

		private sealed class OpenMediaContext
		{
			public string FilePath;

			public string Extension;

			public int Index;

			public PlaylistPage Page;

			/// <summary>
			/// Plain ordinal, case-sensitive equality. A null Extension matches only a null argument.
			/// </summary>
			internal bool MatchesExtension(string value)
			{
				return value == Extension;
			}
		}

		/// <summary>
		/// Holds the page and error arguments so ShowPlayerError can be passed to the dispatcher as
		/// a parameterless Action.
		/// </summary>
		private sealed class ErrorHandlerContext
		{
			public PlaylistPage Page;

			public MpvErrorEventArgs ErrorArgs;

			internal void ShowPlayerError()
			{
				Page.ShowPlayerError(ErrorArgs);
			}
		}

		/// <summary>
		/// Pairs fetched PlaylistData with the load context whose page and wait screen StartReplace
		/// updates.
		/// </summary>
		private sealed class PlaylistFetchContext
		{
			public PlaylistData Data;

			public LoadPlaylistContext Context;

			internal Task StartReplace()
			{
				PlaylistReplaceStateMachine stateMachine = default(PlaylistReplaceStateMachine);
				stateMachine.Builder = AsyncTaskMethodBuilder.Create();
				stateMachine.Owner = this;
				stateMachine.State = -1;
				stateMachine.Builder.Start(ref stateMachine);
				return stateMachine.Builder.Task;
			}

			[StructLayout(LayoutKind.Auto)]
			internal struct PlaylistReplaceStateMachine : IAsyncStateMachine
			{
				public int State;

				public AsyncTaskMethodBuilder Builder;

				public PlaylistFetchContext Owner;

				private TaskAwaiter Awaiter;

				void IAsyncStateMachine.MoveNext()
				{
					int num = State;
					PlaylistFetchContext owner = Owner;
					try
					{
						TaskAwaiter awaiter;
						if (num != 0)
						{
							// A 5 ms delay comes before the list is touched; on resume State 0
							// skips straight to reading it.
							awaiter = Task.Delay(5).GetAwaiter();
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
						awaiter.GetResult();
						PlaylistPage page = owner.Context.Page;
						// The list is replaced only when the fetch produced at least one entry. A
						// null or empty result keeps the old list and sets repeatMode to One.
						if (owner.Data?.Entry != null && owner.Data.Entry.Count > 0)
						{
							// Clearing first means old and new rows are never shown together;
							// ReplaceRange is given loadCancellation's token.
							page.vodEntries.Clear();
							page.vodEntries.ReplaceRange(owner.Data.Entry, page.loadCancellation.Token);
						}
						else
						{
							page.repeatMode = RepeatMode.One;
						}
						// Whether or not rows were replaced, the wait screen's animation stops,
						// the screen is popped and the playlist panel is shown if hidden.
						owner.Context.WaitScreen.IsArcsActive = false;
						page.PopPage();
						if (page.playlistGrid.Visibility != System.Windows.Visibility.Visible)
						{
							page.TogglePlaylistPanel();
						}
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

				[DebuggerHidden]
				void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
				{
					Builder.SetStateMachine(stateMachine);
				}
			}
		}

		/// <summary>
		/// Carries one track label for menu callbacks.
		/// </summary>
		private sealed class TrackMenuContext
		{
			public string Label;

			public PlaylistPage Page;

			/// <summary>
			/// Items that are not MenuItem are skipped; each menu item is checked exactly when its
			/// header equals Label, so applying this to every item leaves only matching headers
			/// checked. A header that is neither a string nor null throws at the cast.
			/// </summary>
			internal void CheckMenuItem(object item)
			{
				MenuItem menuItem = item as MenuItem;
				if (menuItem != null)
				{
					menuItem.IsChecked = (string)menuItem.Header == Label;
				}
			}

			internal void SetVideoTrack()
			{
				Page.mediaPlayer.VideoTrack = Label;
			}
		}

		/// <summary>
		/// Converts playlist entries back into MagChannel records, appending to a list the caller
		/// supplies; Channels must be set before AddChannel runs.
		/// </summary>
		private sealed class ChannelCollector
		{
			public List<MagChannel> Channels;

			internal void AddChannel(M3UEntry entry)
			{
				// Title, Url and LogoUrl map to name, cmd and logo; id and the temporary-link flag
				// are copied unchanged.
				Channels.Add(new MagChannel
				{
					name = entry.Title,
					cmd = entry.Url,
					logo = entry.LogoUrl,
					id = entry.Id,
					use_http_tmp_link = entry.UseHttpTmpLink
				});
			}
		}

		/// <summary>
		/// Gets subtitle text on the calling thread and hands the result to the UI thread;
		/// FinishLoading then takes down the wait dialog.
		/// </summary>
		private sealed class PasteUrlTaskState
		{
			public PleaseWait Dialog;

			public FileOutputContext Context;

			internal void SaveAndNotify()
			{
				// SourceKind 1 treats Source as a local file path; any other value downloads
				// Source's text. Example: with SourceKind 1 and Source naming an existing file,
				// SubtitlePath becomes that path and nothing is written.
				string text = Context.SourceKind == 1 ? Context.Source : UpdateChecker.DownloadText(Context.Source);
				if (text.Any())
				{
					SubtitleSelectionHandler handler = new SubtitleSelectionHandler();
					handler.Owner = this;
					handler.SubtitlePath = null;
					if (Context.SourceKind != 1)
					{
						// Downloaded text is saved under the application's base directory with a
						// fixed prefix plus Label, replacing any earlier file of that name.
						handler.SubtitlePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringDecoder.DecodeString(-1409463477) + Context.Label);
						File.WriteAllText(handler.SubtitlePath, text);
					}
					else if (File.Exists(text))
					{
						handler.SubtitlePath = text;
					}
					if (handler.SubtitlePath.Any())
					{
						// Apply runs on the UI thread only when a path was found.
						DispatcherHelper.InvokeOnUI(new Action(handler.Apply));
					}
				}
				// Runs whether or not any text was found, so the dialog is also dismissed after an
				// empty download.
				DispatcherHelper.InvokeOnUI(new Action(FinishLoading));
			}

			internal void FinishLoading()
			{
				Dialog.IsArcsActive = false;
				Context.Page.PopPage();
			}
		}

		/// <summary>
		/// Reacts to a player error by repeat mode: with None the error is shown on the UI;
		/// afterwards One with a selected entry waits 500 ms and shows the loading message, and All
		/// waits 500 ms and moves on to the next entry. States 0 to 4 name the five awaits; as the
		/// builder is the async void one, a fault is raised on the synchronization context rather
		/// than stored in a returned task.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		private struct PlayerErrorStateMachine : IAsyncStateMachine
		{
			public int State;

			public AsyncVoidMethodBuilder Builder;

			public PlaylistPage Page;

			public MpvErrorEventArgs ErrorArgs;

			private ErrorHandlerContext Context;

			private TaskAwaiter Awaiter;

			void IAsyncStateMachine.MoveNext()
			{
				int num = State;
				PlaylistPage page = Page;
				try
				{
					TaskAwaiter awaiter = default(TaskAwaiter);
					// States 0 to 4 resume after an await; num keeps the state so the matching
					// block below reads that awaiter's result.
					if (num >= 0 && num <= 4)
					{
						awaiter = Awaiter;
						Awaiter = default(TaskAwaiter);
						State = -1;
					}
					else
					{
						Context = new ErrorHandlerContext();
						Context.Page = Page;
						Context.ErrorArgs = ErrorArgs;
						// num -1 means nothing is pending, so control goes on to the repeat-mode
						// check.
						num = -1;
						if (page.GetRepeatMode() == RepeatMode.None)
						{
							// The status timer may be null; it is stopped before the error is
							// shown.
							page.statusTimer?.Stop();
							awaiter = DispatcherHelper.RunAsyncOnUI(new Action(Context.ShowPlayerError)).GetAwaiter();
							if (!awaiter.IsCompleted)
							{
								State = 0;
								Awaiter = awaiter;
								Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
								return;
							}
							num = 0;
						}
					}
					if (num == 0)
					{
						awaiter.GetResult();
						num = -1;
					}
					if (num == -1)
					{
						// The mode is read again after the error display, so a mode changed
						// meanwhile decides what follows. Example: None at the start shows the
						// error; if it now reads One and an entry is selected, the loading message
						// follows after 500 ms.
						RepeatMode mode = page.GetRepeatMode();
						if (mode == RepeatMode.One && page.GetSelectedEntry() != null)
						{
							awaiter = Task.Delay(500).GetAwaiter();
							if (!awaiter.IsCompleted)
							{
								State = 1;
								Awaiter = awaiter;
								Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
								return;
							}
							num = 1;
						}
						else if (mode == RepeatMode.All)
						{
							awaiter = Task.Delay(500).GetAwaiter();
							if (!awaiter.IsCompleted)
							{
								State = 3;
								Awaiter = awaiter;
								Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
								return;
							}
							num = 3;
						}
					}
					if (num == 1)
					{
						awaiter.GetResult();
						awaiter = DispatcherHelper.RunAsyncOnUI(new Action(page.ShowLoadingMessage)).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 2;
							Awaiter = awaiter;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
						num = 2;
					}
					if (num == 3)
					{
						awaiter.GetResult();
						awaiter = DispatcherHelper.RunAsyncOnUI(new Action(page.DisableAndPlayNextAfterError)).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 4;
							Awaiter = awaiter;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
						num = 4;
					}
					// Both the retry and the skip path end by reading their last UI action's
					// result, which surfaces any exception that action threw.
					if (num == 2 || num == 4)
					{
						awaiter.GetResult();
					}
				}
				catch (Exception exception)
				{
					State = -2;
					Context = null;
					Builder.SetException(exception);
					return;
				}
				State = -2;
				Context = null;
				Builder.SetResult();
			}

			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		/// <summary>
		/// Loads list images for the current URL type by running one sweep on the UI thread at
		/// Background priority and awaiting it. Exceptions raised by the sweep are caught and
		/// dropped inside, so the returned task still completes normally.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		private struct UrlLoadStateMachine : IAsyncStateMachine
		{
			public int State;

			public AsyncTaskMethodBuilder Builder;

			public PlaylistPage Page;

			public CancellationToken Token;

			public UrlTypeEnum UrlType;

			private TaskAwaiter Awaiter;

			void IAsyncStateMachine.MoveNext()
			{
				// The loader is created only on the first run; on resume it stays null, and the
				// queued sweep holds its own reference through the delegate.
				LogoLoader loader = null;
				int num = State;
				PlaylistPage page = Page;
				try
				{
					// The unsigned compare treats -1 and any other negative value as the first
					// run, and 0 to 2 as a resume.
					if ((uint)num > 2u)
					{
						loader = new LogoLoader();
						loader.Page = Page;
						loader.Token = Token;
					}
					try
					{
						TaskAwaiter awaiter = default(TaskAwaiter);
						if ((uint)num > 2u)
						{
							// Each URL type starts its own sweep on the UI thread at Background
							// priority, so the list stays responsive. Unknown types dispose
							// logoCancellation and finish without awaiting.
							switch (UrlType)
							{
							case UrlTypeEnum.Live:
								awaiter = DispatcherHelper.RunAsyncOnUI(new Action(loader.StartLogoSweep), DispatcherPriority.Background).GetAwaiter();
								num = 0;
								break;
							case UrlTypeEnum.Vod:
								awaiter = DispatcherHelper.RunAsyncOnUI(new Action(loader.StartIconSweep), DispatcherPriority.Background).GetAwaiter();
								num = 1;
								break;
							case UrlTypeEnum.Series:
								awaiter = DispatcherHelper.RunAsyncOnUI(new Action(loader.StartPosterSweep), DispatcherPriority.Background).GetAwaiter();
								num = 2;
								break;
							default:
								page.logoCancellation?.Dispose();
								page.logoCancellation = null;
								num = -1;
								break;
							}
							// num -1 from the default case skips waiting; a sweep that already
							// finished falls through to GetResult without suspending.
							if (num >= 0 && !awaiter.IsCompleted)
							{
								State = num;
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
						if (num >= 0)
						{
							awaiter.GetResult();
						}
					}
					catch
					{
					}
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

			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		private sealed partial class LiveCategoryLoader
		{
			public PlaylistPage Page;

			/// <summary>
			/// Holds XtreamCategory items for UserPass portals and MagGenre items otherwise;
			/// LoadAsync reads them as one type or the other by portal type.
			/// </summary>
			public System.Collections.IList Items;

			/// <summary>
			/// Logo settings applied to every row this loader adds.
			/// </summary>
			public double LogoSize;

			public ImageSource Logo;

			public Visibility LogoVisibility;

			/// <summary>
			/// Adds one row per item through AddCategoryEntryAsync, then calls CompleteCategoryLoad
			/// on the UI thread.
			/// </summary>
			[AsyncStateMachine(typeof(CategoryLoopStateMachine))]
			internal Task LoadAsync()
			{
				CategoryLoopStateMachine stateMachine = default(CategoryLoopStateMachine);
				stateMachine.Builder = AsyncTaskMethodBuilder.Create();
				stateMachine.Owner = this;
				stateMachine.State = -1;
				stateMachine.Builder.Start(ref stateMachine);
				return stateMachine.Builder.Task;
			}

			/// <summary>
			/// Adds one Xtream category as a live row through XtreamLiveEntryBuilder, run on the UI
			/// thread at Send priority.
			/// </summary>
			[AsyncStateMachine(typeof(XtreamChannelItemStateMachine))]
			internal Task AddCategoryEntryAsync(XtreamCategory category, int index)
			{
				XtreamChannelItemStateMachine stateMachine = default(XtreamChannelItemStateMachine);
				stateMachine.Builder = AsyncTaskMethodBuilder.Create();
				stateMachine.Owner = this;
				stateMachine.Category = category;
				stateMachine.Index = index;
				stateMachine.State = -1;
				stateMachine.Builder.Start(ref stateMachine);
				return stateMachine.Builder.Task;
			}

			/// <summary>
			/// Same as the Xtream overload, for a MagGenre through MagLiveEntryBuilder.
			/// </summary>
			[AsyncStateMachine(typeof(GenreItemStateMachine))]
			internal Task AddCategoryEntryAsync(MagGenre genre, int index)
			{
				GenreItemStateMachine stateMachine = default(GenreItemStateMachine);
				stateMachine.Builder = AsyncTaskMethodBuilder.Create();
				stateMachine.Owner = this;
				stateMachine.Genre = genre;
				stateMachine.Index = index;
				stateMachine.State = -1;
				stateMachine.Builder.Start(ref stateMachine);
				return stateMachine.Builder.Task;
			}

			/// <summary>
			/// Copies the live entries into their snapshot list, which is an empty list when there
			/// are none and never null, and re-enables the live tab.
			/// </summary>
			internal void CompleteCategoryLoad()
			{
				Page.liveSnapshot = Page.liveEntries.Count > 0 ? new List<M3UEntry>(Page.liveEntries) : new List<M3UEntry>();
				Page.LiveTab.IsEnabled = true;
			}

			[StructLayout(LayoutKind.Auto)]
			internal struct CategoryLoopStateMachine : IAsyncStateMachine
			{
				public int State;

				public AsyncTaskMethodBuilder Builder;

				public LiveCategoryLoader Owner;

				private TaskAwaiter Awaiter;

				/// <summary>
				/// State 0 resumes after the Xtream pass and 1 after the genre pass; both share one
				/// awaiter field and reach the same completion step.
				/// </summary>
				void IAsyncStateMachine.MoveNext()
				{
					int num = State;
					LiveCategoryLoader owner = Owner;
					try
					{
						TaskAwaiter awaiter;
						if (num == 0 || num == 1)
						{
							awaiter = Awaiter;
							Awaiter = default(TaskAwaiter);
							State = -1;
						}
						else if (owner.Page.GetPortalType() == PortalType.UserPass)
						{
							// Each element and its index go to the AddCategoryEntryAsync overload
							// that matches the element type.
							awaiter = AsyncEnumerableExtensions.ForEachAsync<XtreamCategory>(owner.Items, new Func<XtreamCategory, int, Task>(owner.AddCategoryEntryAsync), 1, default(CancellationToken)).GetAwaiter();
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
							awaiter = AsyncEnumerableExtensions.ForEachAsync<MagGenre>(owner.Items, new Func<MagGenre, int, Task>(owner.AddCategoryEntryAsync), 1, default(CancellationToken)).GetAwaiter();
							if (!awaiter.IsCompleted)
							{
								State = 1;
								Awaiter = awaiter;
								Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
								return;
							}
						}
						awaiter.GetResult();
						// The snapshot and tab re-enable happen only after the pass finishes; a
						// failed add ends in the catch and leaves the tab as it was.
						DispatcherHelper.InvokeOnUI(new Action(owner.CompleteCategoryLoad));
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

				[DebuggerHidden]
				void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
				{
					Builder.SetStateMachine(stateMachine);
				}
			}

			[StructLayout(LayoutKind.Auto)]
			internal struct XtreamChannelItemStateMachine : IAsyncStateMachine
			{
				public int State;

				public AsyncTaskMethodBuilder Builder;

				public LiveCategoryLoader Owner;

				public int Index;

				public XtreamCategory Category;

				private TaskAwaiter Awaiter;

				/// <summary>
				/// A new XtreamLiveEntryBuilder per call gives each queued UI action its own index
				/// and category.
				/// </summary>
				void IAsyncStateMachine.MoveNext()
				{
					int num = State;
					LiveCategoryLoader owner = Owner;
					try
					{
						TaskAwaiter awaiter;
						if (num != 0)
						{
							XtreamLiveEntryBuilder context = new XtreamLiveEntryBuilder { Context = owner, Index = Index, Category = Category };
							awaiter = DispatcherHelper.RunAsyncOnUI(new Action(context.AddEntry), DispatcherPriority.Send).GetAwaiter();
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

				[DebuggerHidden]
				void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
				{
					Builder.SetStateMachine(stateMachine);
				}
			}

			[StructLayout(LayoutKind.Auto)]
			internal struct GenreItemStateMachine : IAsyncStateMachine
			{
				public int State;

				public AsyncTaskMethodBuilder Builder;

				public LiveCategoryLoader Owner;

				public int Index;

				public MagGenre Genre;

				private TaskAwaiter Awaiter;

				/// <summary>
				/// A new MagLiveEntryBuilder per call gives each queued UI action its own index and
				/// genre.
				/// </summary>
				void IAsyncStateMachine.MoveNext()
				{
					int num = State;
					LiveCategoryLoader owner = Owner;
					try
					{
						TaskAwaiter awaiter;
						if (num != 0)
						{
							MagLiveEntryBuilder context = new MagLiveEntryBuilder { Host = owner, Index = Index, Genre = Genre };
							awaiter = DispatcherHelper.RunAsyncOnUI(new Action(context.AddEntry), DispatcherPriority.Send).GetAwaiter();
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

				[DebuggerHidden]
				void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
				{
					Builder.SetStateMachine(stateMachine);
				}
			}
		}

		/// <summary>
		/// Forwards one genre with the loader's logo settings to the page's AddEntry, which builds
		/// the row.
		/// </summary>
		private sealed class MagLiveEntryBuilder
		{
			public int Index;

			public MagGenre Genre;

			public LiveCategoryLoader Host;

			internal void AddEntry()
			{
				Host.Page.AddEntry(Index, Genre, Host.LogoSize, Host.Logo, Host.LogoVisibility);
			}
		}

		/// <summary>
		/// Series counterpart of MagVodEntryBuilder for Xtream categories: adds a URL-less row to
		/// seriesEntries, with category_id converted by ToString into Id.
		/// </summary>
		private sealed class XtreamSeriesEntryBuilder
		{
			public int Index;

			public XtreamCategory Category;

			public SeriesCategoryLoader Owner;

			internal void AddEntry()
			{
				Owner.Page.seriesEntries.Add(new M3UEntry
				{
					Index = Index,
					Title = Category.category_name,
					Url = null,
					LogoUrl = null,
					LogoSize = Owner.LogoSize,
					Logo = Owner.Logo,
					LogoVisible = Owner.LogoVisibility,
					Id = Category.category_id.ToString(),
					Series = null,
					StreamType = null,
					Description = null,
					UseHttpTmpLink = 0,
					UrlType = UrlTypeEnum.Series
				});
			}
		}

		private sealed partial class ReplaceEntriesClosure
		{
			/// <summary>
			/// The entries to put in place and the loader they belong to.
			/// </summary>
			public List<M3UEntry> Entries;

			public PlaylistFileLoader Owner;
		}
	}
}
