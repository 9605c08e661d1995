/*
 * Receives messages published on a channel and shows each message body on Message. Whatever is
 * then written to Reply is routed back into the reply variable that came with that message. Each
 * channel message is an object array: element 0 is the sender's reply variable and element 1 is
 * the body. The ListenerType attribute chooses between handling each message on the raising thread
 * and queuing messages for a thread pool work item. The channel event is subscribed through
 * WeakEventManager, so the subscription alone does not keep this control alive.
 */
using norvavia.LIB;
using norvavia.LIB.Class;
using norvavia.LIB.Interface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Xml;

namespace norvavia.System.Controls.Controls
{
    /// <summary>
    /// Bu wrappere. datani berilen valuage gore elan edir. yeni datanin Verilme zamani ile kohne datanin geri qaytarilmasi arasinda gecen zaman valueOrigin araciligi ile bildirilir. 
    /// 
    /// Messageden geri qaytarilan data  ListenerReplye teyin edilir.
    /// </summary>
    public class Listener : IObjectElement, IDisposable
    {
        private IVariable reply;
        /// <summary>
        /// Holds the reply variable of the most recently delivered message. Reply is forwarded to
        /// whatever this holds at the moment Reply is set.
        /// </summary>
        private IVariable messageReply;
        private Channel channel;
        private BlockingCollection<object> bq;
        private Guid id;
        /// <summary>
        /// Message chanel uzerinden gonderilen datalardir.
        /// </summary>
        public IVariable Message { get; private set; }
        public void InitElement(XmlNode schema, IGeneralObject obj)
        {
            XmlNode moduleControlNode = schema.SelectSingleNode("ControlInit");
            id = new Guid(schema.Attributes["Id"].Value);

            Message = new ConnectionVariable(typeof(object));
            Message.Name = "Message";
            Message.Id = new Guid(schema.Attributes["Id"].Value);

            reply = new ConnectionVariable(typeof(object));
            reply.Name = "Reply";
            reply.VariableUpdate += reply_OnVariableUpdate;
            reply.Id = new Guid(moduleControlNode.Attributes["ReplyId"].Value);
            
            // ChannelName is required here, because its Value is read with no null check.
            channel = BroadcastService.GetChannel(moduleControlNode.Attributes["ChannelName"].Value);
            if (schema.Attributes["ListenerType"]==null || schema.Attributes["ListenerType"].Value == "Wait") {
                // The handler is bound to the channel's ChannelMessage event by name. A missing
                // ListenerType, or "Wait", selects direct handling; any other value selects the
                // queue.
                WeakEventManager<Channel, IChannelEventArgs>.AddHandler(channel, "ChannelMessage", WaitChannel_OnUpdate);
            } else {
                bq = new BlockingCollection<object>();
                WeakEventManager<Channel, IChannelEventArgs>.AddHandler(channel, "ChannelMessage", NoWaitChannel_OnUpdate);
            }
        }

        private void reply_OnVariableUpdate(object sender, IVariableEventArgs e)
        {
           // The incoming ValueOrigin is passed on with the value. If no message has arrived yet,
           // the reply goes nowhere. Reply is cleared in either case.
           if(messageReply!=null) messageReply.SetValue(e.Value, e.ValueOrigin);
            reply.ClearData();
        }

        private void WaitChannel_OnUpdate(object sender, IChannelEventArgs e)
        {
            object[] s = e.Value as object[];
            // messageReply is set before Message.Value. A reply written by a subscriber of Message
            // during that assignment therefore goes back to this message's sender.
            messageReply = s[0] as IVariable;
            Message.Value = s[1];
            Message.ClearData();
        }

        /// <summary>
        /// Messages are queued, and one pool work item drains them while the working flag is set.
        /// The flag is tested and cleared under a lock on the queue, so a message that arrives as
        /// the item finds the queue empty starts a new one.
        /// </summary>
        private void NoWaitChannel_OnUpdate(object sender, IChannelEventArgs e)
        {
            bq.Add(e.Value);
            lock (bq)
            {
                if (!working)
                {

                    working = true;

                    ThreadPool.QueueUserWorkItem(DoWork);
                }
            }

        }
        /// <summary>
        /// Set while a DoWork item is queued or running. It is tested and cleared only under the
        /// lock on bq.
        /// </summary>
        bool working = false;
        void DoWork(object state)
        {

            object s;
            
          while(true)
            {
                lock (bq)
                {
                    if (!bq.TryTake(out s))
                    {
                        working = false;
                        return;
                    }
                }
                // Uses the same array layout as the direct path: element 0 is the reply variable
                // and element 1 is the body.
                object[] a = s as object[];
                messageReply = a[0] as IVariable;
                Message.Value = a[1];

                Message.ClearData();
            }
        }

        public IVariable GetField(Guid id)
        {
            if (Message.Id == id) return Message;
            if (reply.Id == id) return reply;
            return null;
        }

        public void Dispose()
        {
           
            // Both handlers are removed, because the mode decides which one InitElement added.
            WeakEventManager<Channel, IChannelEventArgs>.RemoveHandler(channel, "ChannelMessage", NoWaitChannel_OnUpdate);
            WeakEventManager<Channel, IChannelEventArgs>.RemoveHandler(channel, "ChannelMessage", WaitChannel_OnUpdate);

            Message.ClearData();
            reply.ClearData();
            if(messageReply !=null) {
                // The last sender's reply variable is cleared and the reference to it is dropped.
                messageReply.ClearData();
                messageReply = null;
            }
        }

    

        public List<KeyValuePair<Guid, IVariable>> GetAllConnector()
        {
            return new List<KeyValuePair<Guid, IVariable>>() { new KeyValuePair<Guid, IVariable>(Message.Id, Message), new KeyValuePair<Guid, IVariable>(reply.Id, reply) };


        }

        public Guid Id
        {
            get
            {
                return id;
            }
        }
    }
}
