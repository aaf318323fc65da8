/*
 * Holds the async workers behind PlaylistPage's category loading, file and portal loading, cancel
 * buttons and end-of-playback handling. Each is an explicit IAsyncStateMachine struct, or a small
 * class that carries the values a delegate needs. Work off the UI thread (file read, portal fetch,
 * per-category loops, delays) alternates with steps sent to the WPF dispatcher through
 * DispatcherHelper, so list and dialog changes run there. The page's two CancellationTokenSource
 * fields, loadCancellation and logoCancellation, are shared: loads read their tokens and cancel
 * handlers cancel them. PortalLoadState cancels and clears loadCancellation after applying data,
 * and clears logoCancellation too except after a series reload. The MoveNext methods here share
 * one convention: -1 while running, a non-negative number naming the await to resume at, and -2
 * once the builder holds a result or exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using libmpv.Extensions;
using belreren.Controls.MessageBox;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;

namespace Player;

public sealed partial class PlaylistPage : Page, INotifyPropertyChanged, IComponentConnector
{
    private sealed partial class SeriesCategoryLoader
    {
        internal partial struct CategoryLoadState : IAsyncStateMachine
        {
            /// <summary>
            /// On a fresh run (State -1) this picks the category type by portal kind and starts
            /// ForEachAsync over owner.Items with the matching LoadAsync overload. State 0 or 1
            /// means it is resuming after that loop, so the saved awaiter is restored and cleared.
            /// Either way the loop's GetResult runs before SnapshotEntries, so a faulted loop
            /// rethrows here, skips the snapshot and faults the builder's task.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                int num = State;
                SeriesCategoryLoader owner = Owner;
                try
                {
                    TaskAwaiter taskAwaiter;
                    if (num != 0 && num != 1)
                    {
                        // UserPass portals treat the items as XtreamCategory; every other portal
                        // type takes the MagCategory branch.
                        if (owner.Page.GetPortalType() == PortalType.UserPass)
                        {
                            taskAwaiter = AsyncEnumerableExtensions.ForEachAsync<XtreamCategory>(owner.Items, new Func<XtreamCategory, int, Task>(owner.LoadAsync), 1, default(CancellationToken)).GetAwaiter();
                            if (!taskAwaiter.IsCompleted)
                            {
                                // State 0 marks the pending Xtream loop. The awaiter is stored in
                                // the struct because locals do not survive the return, and
                                // AwaitUnsafeOnCompleted calls MoveNext again once the loop
                                // finishes.
                                num = (State = 0);
                                awaiter = taskAwaiter;
                                Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            taskAwaiter = AsyncEnumerableExtensions.ForEachAsync<MagCategory>(owner.Items, new Func<MagCategory, int, Task>(owner.LoadAsync), 1, default(CancellationToken)).GetAwaiter();
                            if (!taskAwaiter.IsCompleted)
                            {
                                // State 1 marks the MAG loop. Both states resume through the same
                                // else branch, because after completion only the stored awaiter
                                // matters, not which category type produced it.
                                num = (State = 1);
                                awaiter = taskAwaiter;
                                Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
                                return;
                            }
                        }
                    }
                    else
                    {
                        taskAwaiter = awaiter;
                        awaiter = default(TaskAwaiter);
                        // Going back to -1 before GetResult marks the machine as running again
                        // while it finishes.
                        num = (State = -1);
                    }

                    taskAwaiter.GetResult();
                    // Reached only after LoadAsync has completed for every category. Send is the
                    // highest dispatcher priority, so the snapshot runs ahead of UI work already
                    // queued.
                    DispatcherHelper.InvokeOnUI(new Action(owner.SnapshotEntries), DispatcherPriority.Send);
                }
                catch (Exception exception)
                {
                    // -2 is set before SetException so the machine counts as finished on the
                    // failure path as well.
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
                // Forwards to the builder, which links the boxed copy of this struct when the
                // first await suspends.
                Builder.SetStateMachine(stateMachine);
            }
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct XtreamCategoryDispatchState : IAsyncStateMachine
        {
            public int State;

            public AsyncTaskMethodBuilder Builder;

            public SeriesCategoryLoader Owner;

            /// <summary>
            /// CategoryIndex and Category are copied into a new XtreamSeriesEntryBuilder on each
            /// run, so separate runs each hand their own values to AddEntry.
            /// </summary>
            public int CategoryIndex;

            public XtreamCategory Category;

            private TaskAwaiter awaiter;

            /// <summary>
            /// Wraps a single await. AddEntry is queued on the UI dispatcher at Send priority, and
            /// the machine completes once that dispatcher task completes. Any fault of that task is
            /// rethrown by GetResult and passed to SetException.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                int num = State;
                SeriesCategoryLoader owner = Owner;
                try
                {
                    TaskAwaiter taskAwaiter;
                    if (num != 0)
                    {
                        // A new builder object per run keeps the index and category bound to this
                        // call, not to fields of the owner.
                        taskAwaiter = DispatcherHelper.RunAsyncOnUI(new Action(new XtreamSeriesEntryBuilder { Owner = owner, Index = CategoryIndex, Category = Category }.AddEntry), DispatcherPriority.Send).GetAwaiter();
                        if (!taskAwaiter.IsCompleted)
                        {
                            num = (State = 0);
                            awaiter = taskAwaiter;
                            Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
                            return;
                        }
                    }
                    else
                    {
                        taskAwaiter = awaiter;
                        awaiter = default(TaskAwaiter);
                        num = (State = -1);
                    }

                    taskAwaiter.GetResult();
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
        internal struct MagCategoryDispatchState : IAsyncStateMachine
        {
            public int State;

            public AsyncTaskMethodBuilder Builder;

            public SeriesCategoryLoader Owner;

            public int CategoryIndex;

            public MagCategory Category;

            private TaskAwaiter awaiter;

            /// <summary>
            /// Mirrors XtreamCategoryDispatchState step for step. The differences are
            /// MagSeriesEntryBuilder and its owner field, which is named Context instead of Owner.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                int num = State;
                SeriesCategoryLoader owner = Owner;
                try
                {
                    TaskAwaiter taskAwaiter;
                    if (num != 0)
                    {
                        taskAwaiter = DispatcherHelper.RunAsyncOnUI(new Action(new MagSeriesEntryBuilder { Context = owner, Index = CategoryIndex, Category = Category }.AddEntry), DispatcherPriority.Send).GetAwaiter();
                        if (!taskAwaiter.IsCompleted)
                        {
                            num = (State = 0);
                            awaiter = taskAwaiter;
                            Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
                            return;
                        }
                    }
                    else
                    {
                        taskAwaiter = awaiter;
                        awaiter = default(TaskAwaiter);
                        num = (State = -1);
                    }

                    taskAwaiter.GetResult();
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

    private sealed class PlaylistFileLoader
    {
        /// <summary>
        /// The please-wait page whose arcs animation is switched off when loading ends or is
        /// cancelled.
        /// </summary>
        public belreren.Pages.Other.PleaseWait WaitDialog;

        /// <summary>
        /// Supplies the playlist file path and the PlaylistPage whose loadCancellation token and
        /// PopPage this loader uses.
        /// </summary>
        public PlaylistPage.OpenMediaContext Media;

        /// <summary>
        /// Cancels the page's load token only if it exists and is not already cancelled, so
        /// LoadFromFileAsync can stop its read. The dialog teardown is then handed to
        /// CheckBeginInvokeOnUI instead of touching the dialog directly.
        /// </summary>
        internal void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            if (Media.Page.loadCancellation != null && !Media.Page.loadCancellation.IsCancellationRequested)
            {
                Media.Page.loadCancellation.Cancel();
            }

            belreren.Helpers.DispatcherHelper.CheckBeginInvokeOnUI(delegate
            {
                WaitDialog.IsArcsActive = false;
                Media.Page.PopPage();
            });
        }

        [AsyncStateMachine(typeof(LocalPlaylistLoadState))]
        internal Task LoadEntriesAsync()
        {
            LocalPlaylistLoadState stateMachine = default(LocalPlaylistLoadState);
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.Owner = this;
            // -1 is the state MoveNext treats as a fresh start.
            stateMachine.state = -1;
            stateMachine.Builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Same teardown as the cancel handler, without cancelling anything. LocalPlaylistLoadState
        /// calls it on the UI thread after every load that does not throw, including one that
        /// returned no entries.
        /// </summary>
        internal void ResetAfterCancel()
        {
            WaitDialog.IsArcsActive = false;
            Media.Page.PopPage();
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct LocalPlaylistLoadState : IAsyncStateMachine
        {
            public int state;

            public AsyncTaskMethodBuilder Builder;

            public PlaylistFileLoader Owner;

            /// <summary>
            /// Carries the loaded list to ReplaceEntries on the UI thread. It is set to null on
            /// both exit paths so the finished machine no longer references the list.
            /// </summary>
            private ReplaceEntriesClosure context;

            /// <summary>
            /// Two awaiter slots are needed because the file read yields List&lt;M3UEntry&gt; while
            /// the UI call yields a plain Task.
            /// </summary>
            private TaskAwaiter<List<M3UEntry>> entriesAwaiter;

            private TaskAwaiter awaiter;

            /// <summary>
            /// States: -1 starts the file read, 0 resumes after the read, and 1 resumes after
            /// ReplaceEntries has run on the UI thread.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                int num = state;
                PlaylistFileLoader owner = Owner;
                try
                {
                    TaskAwaiter taskAwaiter;
                    if (num != 1)
                    {
                        TaskAwaiter<List<M3UEntry>> listAwaiter;
                        if (num != 0)
                        {
                            // One closure per run, so each run hands its own list to
                            // ReplaceEntries.
                            context = new ReplaceEntriesClosure();
                            context.Owner = owner;
                            // The playlist file path is taken from the media context's FilePath, and
                            // the page's load token lets the cancel button stop the read.
                            listAwaiter = M3UFile.Instance.LoadFromFileAsync(owner.Media.FilePath, owner.Media.Page.loadCancellation.Token).GetAwaiter();
                            if (!listAwaiter.IsCompleted)
                            {
                                num = (state = 0);
                                entriesAwaiter = listAwaiter;
                                Builder.AwaitUnsafeOnCompleted(ref listAwaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            listAwaiter = entriesAwaiter;
                            entriesAwaiter = default(TaskAwaiter<List<M3UEntry>>);
                            num = (state = -1);
                        }

                        context.Entries = listAwaiter.GetResult();
                        // A null or empty result skips ReplaceEntries but still reaches
                        // ResetAfterCancel below. For example, a file that parses to 0 entries
                        // closes the wait page without calling ReplaceEntries.
                        if (context.Entries != null && context.Entries.Count > 0)
                        {
                            taskAwaiter = DispatcherHelper.RunAsyncOnUI(new Action(context.ReplaceEntries)).GetAwaiter();
                            if (!taskAwaiter.IsCompleted)
                            {
                                num = (state = 1);
                                awaiter = taskAwaiter;
                                Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
                                return;
                            }

                            taskAwaiter.GetResult();
                        }
                    }
                    else
                    {
                        taskAwaiter = awaiter;
                        awaiter = default(TaskAwaiter);
                        num = (state = -1);
                        // Resuming from state 1: GetResult rethrows if ReplaceEntries failed on
                        // the UI thread.
                        taskAwaiter.GetResult();
                    }

                    // Runs after both the empty and non-empty paths. An exception from the read or
                    // the replace jumps past it to the catch, so this code does not pop the page
                    // in that case.
                    DispatcherHelper.InvokeOnUI(new Action(owner.ResetAfterCancel));
                }
                catch (Exception exception)
                {
                    state = -2;
                    context = null;
                    Builder.SetException(exception);
                    return;
                }

                state = -2;
                context = null;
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
    /// Carries one portal page request (category id, depth, title, entry id) together with the page
    /// and wait dialog. The cancel handler and LoadPortalDataAsync share these values.
    /// </summary>
    private sealed class PlaylistDataContext
    {
        public PlaylistPage Page;

        public belreren.Pages.Other.PleaseWait Dialog;

        /// <summary>
        /// Together with the portal type, Depth decides whether PortalLoadState ends with a series
        /// reload or a per-entry info pass.
        /// </summary>
        public int Depth;

        public string CategoryId;

        public string Title;

        public string EntryId;

        internal void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            Page.loadStatus = 1;
            // Each token is read once, as the load may clear its field on a worker thread between
            // the check and the call.
            var load = Page.loadCancellation;
            if (load != null && !load.IsCancellationRequested)
            {
                load.Cancel();
            }

            // Both sources are cancelled. loadCancellation stops the portal fetch, and
            // logoCancellation stops the series reload or the per-entry info pass that
            // PortalLoadState starts after the fetch.
            var seriesLoad = Page.logoCancellation;
            if (seriesLoad != null && !seriesLoad.IsCancellationRequested)
            {
                seriesLoad.Cancel();
            }

            // The dialog and page changes are handed to CheckBeginInvokeOnUI after both
            // cancellations have been requested.
            DispatcherHelper.CheckBeginInvokeOnUI(delegate
            {
                Dialog.IsArcsActive = false;
                Page.PopPage();
            });
        }

        [AsyncStateMachine(typeof(PortalLoadState))]
        internal Task LoadPortalDataAsync()
        {
            PortalLoadState stateMachine = default(PortalLoadState);
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.Owner = this;
            stateMachine.state = -1;
            stateMachine.Builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct PortalLoadState : IAsyncStateMachine
        {
            public int state;

            public AsyncTaskMethodBuilder Builder;

            public PlaylistDataContext Owner;

            /// <summary>
            /// Holds the fetched PlaylistData so that ApplyDataAsync can read it on the UI thread.
            /// </summary>
            private ApplyDataClosure context;

            /// <summary>
            /// Computed before the fetch and kept in the struct so that the choice survives every
            /// suspension.
            /// </summary>
            private bool isSeriesRequested;

            private TaskAwaiter<PlaylistData> dataAwaiter;

            private TaskAwaiter awaiter;

            /// <summary>
            /// Slot for the ParallelForEachAsync awaiter, which is configured with
            /// ConfigureAwait(false) and so has its own awaiter type.
            /// </summary>
            private ConfiguredTaskAwaitable.ConfiguredTaskAwaiter configuredAwaiter;

            /// <summary>
            /// States: -1 is a fresh start, 0 waits on the UserPass fetch, 1 on the other portal's
            /// fetch, 2 on the UI apply, 3 on the series reload and 4 on the parallel entry-info
            /// pass. States 3 and 4 skip straight to the final join, and 0 to 2 rejoin the main
            /// path.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                int num = state;
                PlaylistDataContext owner = Owner;
                try
                {
                    TaskAwaiter taskAwaiter = default(TaskAwaiter);
                    ConfiguredTaskAwaitable.ConfiguredTaskAwaiter parallelAwaiter = default(ConfiguredTaskAwaitable.ConfiguredTaskAwaiter);
                    // Resuming at 3 or 4 restores only the awaiter; num keeps 3 or 4 so the join
                    // after the branches knows which GetResult to call.
                    if (num == 3)
                    {
                        taskAwaiter = awaiter;
                        awaiter = default(TaskAwaiter);
                        state = -1;
                    }
                    else if (num == 4)
                    {
                        parallelAwaiter = configuredAwaiter;
                        configuredAwaiter = default(ConfiguredTaskAwaitable.ConfiguredTaskAwaiter);
                        state = -1;
                    }
                    else
                    {
                        if (num != 2)
                        {
                            TaskAwaiter<PlaylistData> playlistAwaiter;
                            if (num != 0 && num != 1)
                            {
                                context = new ApplyDataClosure();
                                context.Owner = owner;
                                if (owner.Page.GetPortalType() == PortalType.UserPass)
                                {
                                    // For the UserPass portal only depth 2 counts as a series
                                    // request; for the other portal type any depth of 3 or more
                                    // does.
                                    isSeriesRequested = owner.Depth == 2;
                                    // With UserPass, Depth 2 therefore ends in the series reload,
                                    // and Depth 1 or 3 ends in the parallel entry-info pass.
                                    playlistAwaiter = XtreamPortalClient.GetInstance().LoadPlaylistByTypeAsync(owner.CategoryId, owner.Depth, owner.Page.loadCancellation.Token).GetAwaiter();
                                    if (!playlistAwaiter.IsCompleted)
                                    {
                                        num = (state = 0);
                                        dataAwaiter = playlistAwaiter;
                                        Builder.AwaitUnsafeOnCompleted(ref playlistAwaiter, ref this);
                                        return;
                                    }
                                }
                                else
                                {
                                    // The second client is given the title and entry id as well as
                                    // the category id; the UserPass client gets the category id and depth only.
                                    isSeriesRequested = owner.Depth >= 3;
                                    // On this portal type, Depth 3 and Depth 5 both end in the
                                    // series reload, while Depth 2 ends in the parallel entry-info
                                    // pass.
                                    playlistAwaiter = PortalClient.GetInstance().LoadPlaylistPageAsync(owner.Title, owner.EntryId, owner.CategoryId, owner.Depth, owner.Page.loadCancellation.Token).GetAwaiter();
                                    if (!playlistAwaiter.IsCompleted)
                                    {
                                        num = (state = 1);
                                        dataAwaiter = playlistAwaiter;
                                        Builder.AwaitUnsafeOnCompleted(ref playlistAwaiter, ref this);
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                playlistAwaiter = dataAwaiter;
                                dataAwaiter = default(TaskAwaiter<PlaylistData>);
                                num = (state = -1);
                            }

                            context.Data = playlistAwaiter.GetResult();
                            // ApplyDataAsync is started synchronously on the UI thread at Send
                            // priority. The Task it returns is then awaited here, so its
                            // asynchronous tail also finishes before either token is touched.
                            taskAwaiter = DispatcherHelper.InvokeSynchronouslyOnUI<Task>(new Func<Task>(context.ApplyDataAsync), DispatcherPriority.Send).GetAwaiter();
                            if (!taskAwaiter.IsCompleted)
                            {
                                num = (state = 2);
                                awaiter = taskAwaiter;
                                Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            taskAwaiter = awaiter;
                            awaiter = default(TaskAwaiter);
                            num = (state = -1);
                        }

                        taskAwaiter.GetResult();
                        // After the data is applied, the load token is cancelled and its field
                        // cleared, so later cancel clicks skip it. The next fetch reads
                        // loadCancellation.Token directly, so a new source has to be in place
                        // before the next load.
                        if (owner.Page.loadCancellation != null && !owner.Page.loadCancellation.IsCancellationRequested)
                        {
                            owner.Page.loadCancellation.Cancel();
                            owner.Page.loadCancellation = null;
                        }

                        // The series reload runs only while the page is not disposed and
                        // logoCancellation is present and not cancelled, and it runs under that
                        // token.
                        if (isSeriesRequested && !owner.Page.isDisposed && owner.Page.logoCancellation != null && !owner.Page.logoCancellation.IsCancellationRequested)
                        {
                            taskAwaiter = owner.Page.LoadPlaylistAsync(UrlTypeEnum.Series, owner.Page.logoCancellation.Token).GetAwaiter();
                            if (!taskAwaiter.IsCompleted)
                            {
                                num = (state = 3);
                                awaiter = taskAwaiter;
                                Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
                                return;
                            }

                            // On synchronous completion, num is set to 3 so that the join below
                            // calls GetResult on the finished awaiter, just as a resumed state 3
                            // would.
                            num = 3;
                        }
                        else if (!owner.Page.isDisposed && owner.Page.logoCancellation != null && !owner.Page.logoCancellation.IsCancellationRequested)
                        {
                            // Under the same liveness check, each entry in seriesEntries goes
                            // through LoadEntryInfoAsync via ParallelForEachAsync, with 2 as its
                            // third argument. The delegate is created once and cached in
                            // AspectRatioMenuCache.EntrySearchFunc. Because of
                            // ConfigureAwait(false), the resumption at state 4 may run on a pool
                            // thread.
                            parallelAwaiter = AsyncEnumerableExtensions.ParallelForEachAsync<M3UEntry>(owner.Page.seriesEntries, AspectRatioMenuCache.EntrySearchFunc ?? (AspectRatioMenuCache.EntrySearchFunc = new Func<M3UEntry, CancellationToken, Task>(AspectRatioMenuCache.Instance.LoadEntryInfoAsync)), 2, owner.Page.logoCancellation.Token).ConfigureAwait(false).GetAwaiter();
                            if (!parallelAwaiter.IsCompleted)
                            {
                                num = (state = 4);
                                configuredAwaiter = parallelAwaiter;
                                Builder.AwaitUnsafeOnCompleted(ref parallelAwaiter, ref this);
                                return;
                            }

                            // As at state 3: this marks a synchronous completion, so GetResult
                            // below observes the finished pass.
                            num = 4;
                        }
                    }

                    // A series reload ends here and leaves logoCancellation as it is. Every other
                    // outcome falls into the cleanup below, including the case where neither
                    // branch ran because the page was disposed or the token was missing or already
                    // cancelled.
                    if (num == 3)
                    {
                        taskAwaiter.GetResult();
                    }
                    else
                    {
                        if (num == 4)
                        {
                            parallelAwaiter.GetResult();
                        }

                        // The source is cancelled before the field is cleared, which stops
                        // anything still registered on its token. A null field is skipped.
                        if (owner.Page.logoCancellation != null)
                        {
                            if (!owner.Page.logoCancellation.IsCancellationRequested)
                            {
                                owner.Page.logoCancellation.Cancel();
                            }

                            owner.Page.logoCancellation = null;
                        }
                    }
                }
                catch (Exception exception)
                {
                    state = -2;
                    context = null;
                    Builder.SetException(exception);
                    return;
                }

                state = -2;
                context = null;
                Builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                Builder.SetStateMachine(stateMachine);
            }
        }
    }

    private sealed class AudioTrackMenuHandler
    {
        public string TrackName;

        public PlaylistPage Page;

        /// <summary>
        /// Applied to each item: checks the menu item whose header equals TrackName (ordinal,
        /// case-sensitive) and unchecks every other MenuItem. Items that are not MenuItem are
        /// ignored.
        /// </summary>
        internal void CheckMenuItem(object item)
        {
            MenuItem menuItem = item as MenuItem;
            if (menuItem != null)
            {
                menuItem.IsChecked = (string)menuItem.Header == TrackName;
            }
        }

        internal void SetAudioTrack()
        {
            // Passes the stored name straight to the player's AudioTrack property.
            Page.mediaPlayer.AudioTrack = TrackName;
        }
    }

    private sealed class EntryTitleMatcher
    {
        public M3UEntry Target;

        /// <summary>
        /// String == is ordinal and case-sensitive, and two null titles count as a match. Target
        /// must be set, because its Title is read on every call.
        /// </summary>
        internal bool MatchesTitle(M3UEntry entry)
        {
            return entry.Title == Target.Title;
        }
    }

    private sealed class SubtitleSelectionHandler
    {
        public string SubtitlePath;

        public PasteUrlTaskState Owner;

        /// <summary>
        /// Removes the current subtitle before adding the chosen file.
        /// </summary>
        internal void Apply()
        {
            Owner.Context.Page.mediaPlayer.RemoveSubtitle();
            Owner.Context.Page.mediaPlayer.AddSubtitle(SubtitlePath);
            // The notification joins a decoded prefix with the safe file name of the owner's
            // Context.Source, not of SubtitlePath.
            Owner.Context.Page.NotificationMessage = StringDecoder.DecodeString(-1409463436) + StringExtensions.SafeFileName(Owner.Context.Source);
        }
    }

    /// <summary>
    /// Runs when playback stops. It is built on AsyncVoidMethodBuilder, so no task reaches a caller
    /// and failures go to the void builder's SetException.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct PlaybackStopState : IAsyncStateMachine
    {
        public int state;

        public AsyncVoidMethodBuilder Builder;

        public PlaylistPage Page;

        private TaskAwaiter awaiter;

        /// <summary>
        /// Fresh run: if no media is loaded, it stops the status timer and resets the title, then
        /// applies the repeat mode. After a 500 ms delay it plays the next or current entry on the
        /// UI thread. A resume continues from the stored state number.
        /// </summary>
        void IAsyncStateMachine.MoveNext()
        {
            int num = state;
            PlaylistPage page = Page;
            try
            {
                TaskAwaiter taskAwaiter = default(TaskAwaiter);
                // Any non-negative state is a resume. The awaiter is restored and num keeps the
                // state number, which selects the step below.
                if (num >= 0)
                {
                    taskAwaiter = awaiter;
                    awaiter = default(TaskAwaiter);
                    state = -1;
                }
                else if (!page.mediaPlayer.IsMediaLoaded)
                {
                    page.statusTimer?.Stop();
                    taskAwaiter = DispatcherHelper.RunAsyncOnUI(new Action(page.ResetTitle)).GetAwaiter();
                    if (!taskAwaiter.IsCompleted)
                    {
                        state = 0;
                        awaiter = taskAwaiter;
                        Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
                        return;
                    }

                    // Synchronous completion of the title reset takes the same path as resuming
                    // from state 0.
                    num = 0;
                }

                if (num == 0)
                {
                    taskAwaiter.GetResult();
                    // After the title reset, control falls into the repeat decision just as a
                    // fresh run would.
                    num = -1;
                }

                if (num == -1)
                {
                    // With All and a next entry present, num becomes 1 (play next). With All on
                    // the last entry, GetNextEntry is null, num stays -1 and the machine ends. One
                    // sets 3 (replay the current entry), and any other mode ends with nothing
                    // played.
                    switch (page.GetRepeatMode())
                    {
                        case RepeatMode.All:
                            if (page.GetNextEntry() != null)
                            {
                                num = 1;
                            }

                            break;
                        case RepeatMode.One:
                            num = 3;
                            break;
                    }

                    if (num != -1)
                    {
                        // Both repeat paths wait 500 ms. state = num stores 1 or 3 so the
                        // resumption knows which entry to play.
                        taskAwaiter = Task.Delay(500).GetAwaiter();
                        if (!taskAwaiter.IsCompleted)
                        {
                            state = num;
                            awaiter = taskAwaiter;
                            Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
                            return;
                        }
                    }
                }

                if (num == 1)
                {
                    taskAwaiter.GetResult();
                    // After the delay, DisableAndPlayNext runs on the UI thread; state 2 awaits
                    // it.
                    taskAwaiter = DispatcherHelper.RunAsyncOnUI(new Action(page.DisableAndPlayNext)).GetAwaiter();
                    if (!taskAwaiter.IsCompleted)
                    {
                        state = 2;
                        awaiter = taskAwaiter;
                        Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
                        return;
                    }

                    num = 2;
                }
                else if (num == 3)
                {
                    taskAwaiter.GetResult();
                    // After the delay, DisableAndPlayCurrent runs on the UI thread; state 4 awaits
                    // it.
                    taskAwaiter = DispatcherHelper.RunAsyncOnUI(new Action(page.DisableAndPlayCurrent)).GetAwaiter();
                    if (!taskAwaiter.IsCompleted)
                    {
                        state = 4;
                        awaiter = taskAwaiter;
                        Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
                        return;
                    }

                    num = 4;
                }

                // The final GetResult rethrows any failure of the UI play call into the catch.
                if (num == 2 || num == 4)
                {
                    taskAwaiter.GetResult();
                }
            }
            catch (Exception exception)
            {
                state = -2;
                Builder.SetException(exception);
                return;
            }

            state = -2;
            Builder.SetResult();
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
        {
            Builder.SetStateMachine(stateMachine);
        }
    }

    [StructLayout(LayoutKind.Auto)]
    private partial struct OpenVodItemState : IAsyncStateMachine
    {
        public int State;

        public AsyncVoidMethodBuilder Builder;

        public PlaylistPage Page;

        /// <summary>
        /// CategoryId, PageNumber and Title are the inputs this machine is started with.
        /// </summary>
        public string CategoryId;

        public int PageNumber;

        public string Title;

        private LoadPlaylistContext Context;

        /// <summary>
        /// Holds a pending MsgBoxResult awaiter across a suspension.
        /// </summary>
        private TaskAwaiter<MsgBoxResult> PinAwaiter;

        /// <summary>
        /// Awaiter slot for the machine's plain Task awaits.
        /// </summary>
        private TaskAwaiter LoadAwaiter;
    }
}
