/*
 * Implements a multicast channel where subscribers attach ChannelMessageHandler delegates.
 * SendToAllListener invokes every one of them with the value wrapped in IChannelEventArgs.
 * GetFirstReply invokes them one at a time until one fills the IVariable passed as the first array
 * element.
 */
using System;

namespace norvavia.LIB.Class
{
    public class IChannelEventArgs : EventArgs
    {
        private object argValue;
        public object Value { get { return argValue; } set { argValue = value; } }
    }

    public class Channel
    {
        private ChannelMessageHandler channelMessage;
        public event ChannelMessageHandler ChannelMessage
        {
            // Subscribes without a lock: the combined delegate is built from a snapshot and
            // published only if the field still holds that snapshot, retrying when another thread
            // changed it in between.
            add
            {
                ChannelMessageHandler handler2;
                ChannelMessageHandler comparand = channelMessage;
                do
                {
                    handler2 = comparand;
                    ChannelMessageHandler handler3 = (ChannelMessageHandler)Delegate.Combine(handler2, value);
                    comparand = System.Threading.Interlocked.CompareExchange(ref channelMessage, handler3, handler2);
                }
                while (comparand != handler2);
            }
            // Same compare-and-retry loop as add, using Delegate.Remove.
            remove
            {
                ChannelMessageHandler handler2;
                ChannelMessageHandler comparand = channelMessage;
                do
                {
                    handler2 = comparand;
                    ChannelMessageHandler handler3 = (ChannelMessageHandler)Delegate.Remove(handler2, value);
                    comparand = System.Threading.Interlocked.CompareExchange(ref channelMessage, handler3, handler2);
                }
                while (comparand != handler2);
            }
        }
        protected void OnChannelMessage(IChannelEventArgs arg)
        {
            // Copying the field to a local means a concurrent unsubscribe cannot null it between
            // the check and the call.
            ChannelMessageHandler handler = channelMessage;
            if (handler != null)
            {
                handler(this, arg);
            }
        }

        public int NumberListerner()
        {
            ChannelMessageHandler handler = channelMessage;
            // Counts invocation-list entries, so a handler subscribed twice counts as two.
            return handler == null ? 0 : handler.GetInvocationList().Length;
        }
        
        public void SendToAllListener(object value)
        {
            IChannelEventArgs e = new IChannelEventArgs() { Value = value };

            ChannelMessageHandler handler = channelMessage;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public void GetFirstReply(object value)
        {
            // Expects an object[] whose first item is the reply variable, as BroadcastService
            // builds it.
            object[] values = value as object[];
            IVariable var = values[0] as IVariable;
            IChannelEventArgs e = new IChannelEventArgs() { Value = value };
            ChannelMessageHandler handler = channelMessage;
            if (handler != null)
            {
                // Handlers run in subscription order and share one args object; the remaining ones
                // are skipped as soon as the reply value is non-null.
                foreach (ChannelMessageHandler chan in handler.GetInvocationList())
                {
                    chan(this, e);
                    if (var.Value != null) return;
                }
            }
        }
    }
}
