/*
 * Runs actions on the UI thread through a dispatcher captured by Initialize, which has to be
 * called on the UI thread. Until then, or after Reset, UIDispatcher is null and every helper runs
 * the action directly on the calling thread. In that case the RunAsyncOnUI overloads return null
 * instead of an operation. The Check variants also run inline when the caller is already on the UI
 * thread.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace belreren.Helpers
{
    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; private set; }
        /// <summary>
        /// Does not wait. From a background thread the action is queued and this returns before it
        /// runs; on the UI thread it runs before returning.
        /// </summary>
        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (UIDispatcher == null || UIDispatcher.CheckAccess())
            {
                action.Invoke();
                return;
            }
            UIDispatcher.BeginInvoke(action);
        }
        public static DispatcherOperation RunAsyncOnUI(Action action)
        {
            if (UIDispatcher != null)
            {
                // Send is the highest dispatcher priority, so this queued action runs ahead of
                // other pending work.
                return UIDispatcher.BeginInvoke(action, DispatcherPriority.Send);
            }
            action.Invoke();
            return null;
        }
        public static DispatcherOperation RunAsyncOnUI(Action action, DispatcherPriority priority)
        {
            if (UIDispatcher != null)
            {
                return UIDispatcher.BeginInvoke(action, priority);
            }
            action.Invoke();
            return null;
        }
        /// <summary>
        /// Blocks the caller until the action has finished on the UI thread.
        /// </summary>
        public static void CheckInvokeOnUI(Action action)
        {
            if (UIDispatcher == null || UIDispatcher.CheckAccess())
            {
                action.Invoke();
                return;
            }
            UIDispatcher.Invoke(action);
        }

        public static void InvokeOnUI(Action action)
        {
            if (UIDispatcher == null)
            {
                action.Invoke();
                return;
            }
            UIDispatcher.Invoke(action);
        }
        public static void InvokeOnUI(Action action, DispatcherPriority priority)
        {
            if (UIDispatcher == null)
            {
                action.Invoke();
                return;
            }
            UIDispatcher.Invoke(action, priority, CancellationToken.None);
        }
        public static void InvokeOnUI(Action action, CancellationToken tk)
        {
            if (UIDispatcher == null)
            {
                action.Invoke();
                return;
            }
            // The token lets the caller cancel the call while it is still waiting in the
            // dispatcher queue.
            UIDispatcher.Invoke(action, DispatcherPriority.Send, tk);
        }

        public static void InvokeOnUI(Action action, DispatcherPriority priority, CancellationToken tk)
        {
            if (UIDispatcher == null)
            {
                action.Invoke();
                return;
            }
            UIDispatcher.Invoke(action, priority, tk);
        }
        /// <summary>
        /// Returns the callback's value, computed on the UI thread, or computed directly on the
        /// caller when no dispatcher is set.
        /// </summary>
        public static T InvokeSynchronouslyOnUI<T>(Func<T> callback, DispatcherPriority priority)
        {
            if (UIDispatcher == null)
            {
                return callback.Invoke();
            }
            return UIDispatcher.Invoke(callback, priority, CancellationToken.None);
        }
        public static void Initialize()
        {
            // A dispatcher whose thread is still alive is kept, so a later call from another
            // thread does not replace it; one whose thread has ended is replaced.
            if (UIDispatcher != null && UIDispatcher.Thread.IsAlive)
                return;

            // CurrentDispatcher returns, or creates, the calling thread's dispatcher, which is why
            // this has to run on the UI thread.
            UIDispatcher = Dispatcher.CurrentDispatcher;
        }

        public static void Reset()
        {
            UIDispatcher = null;
        }
    }
}
