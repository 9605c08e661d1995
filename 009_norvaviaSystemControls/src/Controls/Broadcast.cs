/*
 * Sends each value written to Message to every listener of a named channel, together with a
 * private reply variable that listeners answer into, and shows those answers on Reply. InitElement
 * picks one of two modes from the BroadcastType attribute. In Wait mode, replies are copied to
 * Reply only while SendToAllListener is running. Message and Reply are then cleared. In the other
 * mode, replies are queued, and a thread pool work item writes them to Reply one at a time,
 * clearing Reply after each one.
 */
using norvavia.LIB;
using norvavia.LIB.Class;
using norvavia.LIB.Interface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml;
using System.Threading;

namespace norvavia.System.Controls.Controls
{
    /// <summary>
    /// Messageden geri qaytarilan data  ListenerReplye teyin edilir.
    /// </summary>
    public class Broadcast:IObjectElement,IDisposable
    {
        private Channel channel;
        /// <summary>
        /// Goes out as the first element of every channel message. Listeners answer by setting it,
        /// which raises its VariableUpdate here.
        /// </summary>
        public IVariable listenerReply;
        private BlockingCollection<object> bq;
        private Guid id;

        /// <summary>
        /// Message chanel uzerinden gonderilen datalardir.
        /// </summary>
        public IVariable Message { get; private set; }
        /// <summary>
        /// Listenerlerden cavab kimi alinan datalardir
        /// </summary>
        public IVariable Reply { get; private set; }

        public void InitElement(XmlNode schema,IGeneralObject obj)
        {
            XmlNode moduleControlNode = schema.SelectSingleNode("ControlInit");
            // The control Id and Message share the schema Id, so GetField returns Message for the
            // control's own Id.
            id = new Guid(schema.Attributes["Id"].Value);

            Message = new ConnectionVariable(typeof(object));

            Message.Name = "Message";
               Message.Id = new Guid(schema.Attributes["Id"].Value);

            Reply = new ConnectionVariable(typeof(object));
            Reply.Name = "Reply";
            Reply.Id = new Guid(moduleControlNode.Attributes["ReplyId"].Value);
            
            // Without a ChannelName attribute, channel stays null. Messages are then not sent, but
            // Message is still cleared.
            if (moduleControlNode.Attributes["ChannelName"] != null) channel = BroadcastService.GetChannel(moduleControlNode.Attributes["ChannelName"].Value);
            listenerReply = new ConnectionVariable(typeof(object));

           // A missing BroadcastType, or the value "Wait", selects Wait mode. Any other value
           // selects the queued mode, and only that mode creates bq.
           if (schema.Attributes["BroadcastType"]==null || schema.Attributes["BroadcastType"].Value == "Wait")
            {
                Message.VariableUpdate += WaitMessage_OnUpdate;
            }
            else {
                listenerReply.VariableUpdate += NoWaitListenerReply_VariableUpdate;
                bq = new BlockingCollection<object>();
                Message.VariableUpdate += NoWaitMessage_OnUpdate;
            }

        }

        private void WaitMessage_OnUpdate(object sender, IVariableEventArgs e)
        {
            // The reply handler is attached only for the length of the send, so only replies
            // raised while SendToAllListener runs reach Reply.
            if(channel!=null) { listenerReply.VariableUpdate += WaitListenerReply_VariableUpdate;
                channel.SendToAllListener(new object[] { listenerReply, e.Value });
            }
            listenerReply.VariableUpdate -= WaitListenerReply_VariableUpdate;
            // Both variables are cleared after every send, so the next message starts with an
            // empty Reply.
            Message.ClearData();
            Reply.ClearData();
        }

        private void WaitListenerReply_VariableUpdate(object sender, IVariableEventArgs e)
        {
            Reply.Value = e.Value;
        }

        private void NoWaitMessage_OnUpdate(object sender, IVariableEventArgs e)
        {
           if(channel!=null)  channel.SendToAllListener(new object[] { listenerReply , e.Value });
            Message.ClearData();
        }

        /// <summary>
        /// Replies are queued, and only one pool work item is started while the working flag is
        /// set. That item drains the whole queue. The flag is tested and cleared under a lock on
        /// the queue, so a reply that arrives as the item finds the queue empty starts a new one.
        /// </summary>
        private void NoWaitListenerReply_VariableUpdate(object sender, IVariableEventArgs e)
        {
            bq.Add(e.Value);
            lock (bq)
            {
                if (!working)
                {

                    working = true;
                    ThreadPool.QueueUserWorkItem(ReplyMessage);
                }
            }
        }

        /// <summary>
        /// True while a ReplyMessage item is queued or running. It is read and written only under
        /// the lock on bq.
        /// </summary>
        bool working = false;

        void ReplyMessage(object state)
        {

            object s;

            while (true)
            {
                lock (bq)
                {
                    if (!bq.TryTake(out s))
                    {
                        working = false;
                        return;
                    }
                }
                // Reply is set and then cleared for each value, so every queued reply reaches
                // Reply's subscribers as its own update, on the pool thread, in queue order.
                Reply.Value = s;
                Reply.ClearData();
            }
        }

        public IVariable GetField(Guid id)
        {
            if (Message.Id == id) return Message;
            if (Reply.Id == id) return Reply;
           
            return null;
        }

        public void Dispose()
        {
            // Both Message handlers are removed, because which one InitElement attached depends on
            // the mode.
            Message.VariableUpdate -= WaitMessage_OnUpdate;
            Message.VariableUpdate -= NoWaitMessage_OnUpdate;
            listenerReply.VariableUpdate -= NoWaitListenerReply_VariableUpdate;
            Message.ClearData();
            Reply.ClearData();
        }

        public List<KeyValuePair<Guid, IVariable>> GetAllConnector()
        {
            // listenerReply is not listed, so only Message and Reply can be wired from outside.
            return new List<KeyValuePair<Guid, IVariable>>() { new KeyValuePair<Guid, IVariable>(Message.Id, Message), new KeyValuePair<Guid, IVariable>(Reply.Id, Reply) };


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
