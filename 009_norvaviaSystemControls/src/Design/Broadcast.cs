/*
 * Design-time handlers for a broadcast control. Init fills a new control object from the dropped
 * channel node. GetXmlNode writes the object as an ObjectElement with a ControlInit child, and
 * LoadXml reads that element back. The control holds a nested reply object whose Id is saved as
 * ReplyId, so both Ids survive a save and load. FindField checks a Guid against the control's Id
 * and then the reply's Id. GetChannelName builds the dotted channel path used by Init here and by
 * Listener.Init.
 */
using norvavia.LIB;
using norvavia.LIB.Class;
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows;
using System.Collections.ObjectModel;

namespace norvavia.System.Controls.Design
{
    /// <summary>
    /// 控件创建时的设计时函式；
    /// </summary>
    public static class Broadcast
    {
        public static void Init(IGeneralObject obj, XmlNode controlNode, Object dropData, IGeneralObject editor)
        {
            var collection = editor.TryGetMember("ItemCollection") as Collection<FrameworkElement>;
            // The cast uses "as", so a drop that is not an XmlNode gives null, and GetChannelName
            // then returns an empty channel name.
            XmlNode dropNode = dropData as XmlNode;
            // Each dropped broadcast gets a new Guid; LoadXml restores the saved Id instead of
            // making one.
            obj.TrySetMember("Id", Guid.NewGuid());
            obj.TrySetMember("Name", "Broadcast");
            // controlNode must carry a ControlType attribute: the attribute indexer returns null
            // when it is absent, and reading Value then throws NullReferenceException.
            obj.TrySetMember("ControlType", controlNode.Attributes["ControlType"].Value);
            String channelName = GetChannelName(dropNode);
            obj.TrySetMember("ChannelName", channelName);

            // The reply object holds only an Id. GetXmlNode saves it as ReplyId, LoadXml rebuilds
            // a reply around it, and FindField matches against it.
            IGeneralObject replyObj = new GeneralObject();
            replyObj.InitMember("Id", Guid.NewGuid());

            obj.TrySetMember("Reply", replyObj);
            // PropertyText repeats the channel name, the same way LoadXml sets it from the saved
            // ChannelName.
            obj.InitMember("PropertyText", channelName);
        }

        /// <summary>
        /// Walks upward from the node's parent and joins each ancestor's Name with dots; the node's
        /// own name is left out. Example: a node under Name="B", whose parent is Name="A", whose
        /// parent is "Channels", gives "A.B". Every ancestor it visits must have a Name attribute,
        /// or reading Value throws.
        /// </summary>
        public static String GetChannelName(XmlNode node)
        {
            // A missing or detached node gives an empty string, and callers store that as the
            // ChannelName.
            if (node == null || node.ParentNode == null)
                return "";
            StringBuilder channelName = new StringBuilder();
            XmlNode parent = node.ParentNode;
            channelName.Append(parent.Attributes["Name"].Value);
            parent = parent.ParentNode;
            // Stops at "Channels" or at the document, so a node outside a Channels tree collects
            // names up to the top element.
            while (parent != null && !(parent is XmlDocument) && parent.Name != "Channels")
            {
                // Inserting at index 0 prepends each ancestor, so the outermost name ends up
                // first.
                channelName.Insert(0,parent.Attributes["Name"].Value + ".");
                parent = parent.ParentNode;
            }
            return channelName.ToString();
        }

        /// <summary>
        /// Property and BroadcastType are set by LoadXml and not by Init, yet this method calls
        /// ToString on both.
        /// </summary>
        public static void GetXmlNode(IGeneralObject obj, XmlDocument doc, out XmlNode elementNode, IGeneralObject editor)
        {
            XmlElement broadcastNode = doc.CreateElement("ObjectElement");
            broadcastNode.SetAttribute("Id", obj.TryGetMember("Id").ToString());
            broadcastNode.SetAttribute("Name", "Broadcast");
            broadcastNode.SetAttribute("ControlType", obj.TryGetMember("ControlType").ToString());
            broadcastNode.SetAttribute("Property", obj.TryGetMember("Property").ToString());
            broadcastNode.SetAttribute("BroadcastType", obj.TryGetMember("BroadcastType").ToString());

            XmlElement controlInit = doc.CreateElement("ControlInit");
            broadcastNode.AppendChild(controlInit);
            controlInit.SetAttribute("ChannelName", obj.TryGetMember("ChannelName") as String);

            IGeneralObject replyObj = obj.TryGetMember("Reply") as IGeneralObject;
            // Only the reply's Id is written. The reply object itself is not serialized.
            controlInit.SetAttribute("ReplyId", replyObj.TryGetMember("Id").ToString());

            elementNode = broadcastNode;
        }

        /// <summary>
        /// Reverses GetXmlNode. The Id and ReplyId attributes must parse as Guids, or the Guid
        /// constructor throws FormatException.
        /// </summary>
        public static void LoadXml(IGeneralObject obj, XmlNode node, IGeneralObject editor)
        {
            XmlNode controlInit = node.SelectSingleNode("ControlInit");

            obj.TrySetMember("Id", new Guid(node.Attributes["Id"].Value));
            obj.TrySetMember("Name", "Broadcast");
            obj.TrySetMember("ChannelName", controlInit.Attributes["ChannelName"].Value);
            obj.TrySetMember("ControlType",node.Attributes["ControlType"].Value);
            obj.TrySetMember("Property",node.Attributes["Property"].Value);
            obj.InitMember("PropertyText", controlInit.Attributes["ChannelName"].Value);
            // An element saved without BroadcastType is loaded as "Wait".
            if(node.Attributes["BroadcastType"]==null)
                obj.TrySetMember("BroadcastType","Wait");
            else
                obj.TrySetMember("BroadcastType", node.Attributes["BroadcastType"].Value);

            IGeneralObject replyObj = new GeneralObject();
            replyObj.InitMember("Id", new Guid(controlInit.Attributes["ReplyId"].Value));

            obj.TrySetMember("Reply", replyObj);
        }

        /// <summary>
        /// 根据指定的Id,在控件对象中查找对应的对象，返回对象；如果没有找到则返回null
        /// </summary>
        public static void FindField(IGeneralObject obj, Guid id, out Object result)
        {
            // The cast unboxes, so Id must hold a Guid, as Init and LoadXml set it.
            Guid objId = (Guid)obj.TryGetMember("Id");
            if(objId == id)
            {
                result = obj;
                return;
            }
            // The reply is checked only after the control's own Id. If neither Id matches, the
            // result is null.
            IGeneralObject replyObj = obj.TryGetMember("Reply") as IGeneralObject;
            Guid replyId = (Guid)replyObj.TryGetMember("Id");

            if (replyId == id)
            {
                result = replyObj;
            }
            else
                result = null;

        }
}
}
