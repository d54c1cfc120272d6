using System;
using System.Windows.Forms;
using System.Threading;

namespace NorvoRo.Loadbank.Extracted
{
    /// <summary>
    /// Helpers that raise events either directly or marshalled onto a UI thread or synchronization
    /// context.
    /// </summary>
    public static class EventSync
    {
        public static void FireEvent<T>(EventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        /// <summary>
        /// Fires an event synchronously specified events and controls like this:
        /// InvokeEvent&lt;StringEventArgs&gt;(benchthis, StringWritten, benchthis, new StringEventArgs("Wrote String:" + strData));
        /// 
        /// This command by itself *should* prevent any cross-threaded update events without resulting in an InvalidOperationException Error.
        /// Generally, you'll put this code in a subroutine that ONLY fires events.
        /// </summary>
        /// <param name="_InvokerControl">The Control that we will be syncing this event perform.  This doesn't have to be the same as the sender, but typically the same Form is used for both objects.</param>
        /// <param name="handler">Event handler that holds sync object thats provided us this event.</param>
        /// <param name="sender">Object that is making this event.</param>
        /// <param name="args">Specific event type argument.</param>
        public static void InvokeEvent<T>(Control _InvokerControl, EventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            // A null control means the handler runs directly on the calling thread.
            if (_InvokerControl == null)
            {
                FireEvent(handler, sender, args);
            }
            else if (ControlIsOkToUse(_InvokerControl))
            {
                // Calls from other threads re-enter this method on the control's thread through a
                // blocking Invoke, so the checks run again there.
                if (_InvokerControl.InvokeRequired)
                {
                    // Disposal can happen between the first check and here, and Invoke on a
                    // disposed control throws.
                    if (!_InvokerControl.IsDisposed)
                    {
                        _InvokerControl.Invoke(new InvokeEventDelegate<T>(InvokeEvent<T>), new object[] { _InvokerControl, handler, sender, args });
                    }
                }
                else if (ControlIsOkToUse(_InvokerControl))
                {
                    FireEvent(handler, sender, args);
                }
            }
        }

        /// <summary>
        /// Posts an event to the given synchronization context, or fires it directly when there is none.
        /// </summary>
        /// <param name="context">Synchronization context the event is posted to.</param>
        /// <param name="handler">Event handler that holds sync object thats provided us this event.</param>
        /// <param name="sender">Object that is making this event.</param>
        /// <param name="args">Specific event type argument.</param>
        public static void SyncEvent(this SynchronizationContext context, EventHandler handler, object sender, EventArgs args)
        {
            if (context == null && handler != null)
            {
                handler(sender, args);
            }
            else if (handler != null)
            {
                // Post is asynchronous; the handler runs later on the context's thread, so args
                // must stay valid until then.
                context.Post((state) => { handler(sender, args); }, null);
            }
        }

        /// <summary>
        /// Posts an event to the given synchronization context, or fires it directly when there is none.
        /// </summary>
        /// <param name="context">Synchronization context the event is posted to.</param>
        /// <param name="handler">Event handler that holds sync object thats provided us this event.</param>
        /// <param name="sender">Object that is making this event.</param>
        /// <param name="args">Specific event type argument.</param>
        public static void SyncEvent<T>(this SynchronizationContext context, EventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            if (context == null)
            {
                FireEvent(handler, sender, args);
            }
            else if (handler != null)
            {
                context.Post((state) => { handler(sender, args); }, null);
            }
        }


        private delegate void InvokeEventDelegate<T>(Control _InvokerControl, EventHandler<T> handler, object sender, T args)
            where T : EventArgs;

        public static bool ControlIsOkToUse(Control _InvokerControl)
        {
            // Invoke needs a created handle; a control before handle creation or during disposal
            // is refused.
            return _InvokerControl != null && !_InvokerControl.IsDisposed && !_InvokerControl.Disposing && _InvokerControl.IsHandleCreated;
        }
    }
}
