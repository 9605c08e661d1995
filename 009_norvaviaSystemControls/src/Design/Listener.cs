/*
 * Design-time handlers for a listener control tied to a channel. Init gives the listener an Id and
 * a ReplyId and takes the channel name from Broadcast.GetChannelName. It also builds a Reply
 * element in the drop node's document that carries both Ids and the channel name and names Replier
 * as its designer. GetXmlNode saves ChannelName and ReplyId under ControlInit, and it copies that
 * Reply element under DisplayInfo next to ReplyEnable. LoadXml reads all of it back. FindField
 * matches only the listener's own Id.
 */
using norvavia.LIB;
using norvavia.LIB.Class;
using System;
using System.Xml;

namespace norvavia.System.Controls.Design
{
    public static class Listener
    {
        public static void Init(IGeneralObject obj, XmlNode controlNode, Object dropData, IGeneralObject editor)
        {
            // Unlike Broadcast.Init, this method later reads dropNode.OwnerDocument, so dropData
            // must be an XmlNode.
            XmlNode dropNode = dropData as XmlNode;
            Guid id = Guid.NewGuid();
            // The same ReplyId is stored on the object and written into the Reply element, which
            // links the two.
            Guid replyId = Guid.NewGuid();
            String channelName = Broadcast.GetChannelName(dropNode);
            obj.TrySetMember("Id", id);
            obj.TrySetMember("Name", "Listener");
            obj.TrySetMember("ControlType", controlNode.Attributes["ControlType"].Value);

            obj.TrySetMember("ChannelName", channelName);
            obj.TrySetMember("ReplyId", replyId);
            // The Reply element is created in the drop document but not appended to it; it is kept
            // only on the object.
            XmlElement replyNode = dropNode.OwnerDocument.CreateElement("Reply");
            // The Reply element gets a third Guid of its own, separate from the listener Id and
            // the ReplyId.
            replyNode.SetAttribute("Id", Guid.NewGuid().ToString());
            replyNode.SetAttribute("ListenerId", id.ToString());
            replyNode.SetAttribute("ReplyId", replyId.ToString());
            replyNode.SetAttribute("ChannelName", channelName);
            replyNode.SetAttribute("Designer","Replier");

            obj.TrySetMember("ReplyNode", replyNode);
            obj.TrySetMember("Editor", editor);
            obj.InitMember("PropertyText", channelName);
        }

        /// <summary>
        /// Property, ListenerType and ReplyEnable are not set by Init; LoadXml sets them. ToString
        /// is called on each of them here.
        /// </summary>
        public static void GetXmlNode(IGeneralObject obj, XmlDocument doc, out XmlNode elementNode, IGeneralObject editor)
        {
            XmlElement listenerNode = doc.CreateElement("ObjectElement");
            listenerNode.SetAttribute("Id", obj.TryGetMember("Id").ToString());
            listenerNode.SetAttribute("Name", obj.TryGetMember("Name").ToString());
            listenerNode.SetAttribute("ControlType", obj.TryGetMember("ControlType").ToString());
            listenerNode.SetAttribute("Property", obj.TryGetMember("Property").ToString());
            listenerNode.SetAttribute("ListenerType", obj.TryGetMember("ListenerType").ToString());


            XmlElement controlInit = doc.CreateElement("ControlInit");
            listenerNode.AppendChild(controlInit);
            XmlElement displayInfo = doc.CreateElement("DisplayInfo");
            listenerNode.AppendChild(displayInfo);

            displayInfo.SetAttribute("ReplyEnable", obj.TryGetMember("ReplyEnable").ToString());

            controlInit.SetAttribute("ChannelName",obj.TryGetMember("ChannelName") as String);
            controlInit.SetAttribute("ReplyId", obj.TryGetMember("ReplyId").ToString());

            XmlNode replyNode = obj.TryGetMember("ReplyNode") as XmlNode;
            // The Reply element belongs to another document, either the drop document or a loaded
            // one. ImportNode makes a deep copy owned by doc, and appending a node from a
            // different document throws ArgumentException.
            XmlNode clonedReplyNode = doc.ImportNode(replyNode, true);
            displayInfo.AppendChild(clonedReplyNode);

            elementNode = listenerNode;
        }

        public static void LoadXml(IGeneralObject obj, XmlNode node, IGeneralObject editor)
        {
            XmlNode controlInit = node.SelectSingleNode("ControlInit");
            XmlNode displayInfo = node.SelectSingleNode("DisplayInfo");

            obj.TrySetMember("Id", new Guid(node.Attributes["Id"].Value));
            obj.TrySetMember("Name", node.Attributes["Name"].Value);
            obj.TrySetMember("ChannelName", controlInit.Attributes["ChannelName"].Value);
            // The stored node stays in the loaded document, so the next save imports it again.
            obj.TrySetMember("ReplyNode", displayInfo.SelectSingleNode("Reply"));
            // Convert.ToBoolean accepts "True" or "False" in any letter case; any other text
            // throws FormatException.
            obj.TrySetMember("ReplyEnable", Convert.ToBoolean(displayInfo.Attributes["ReplyEnable"].Value));
            obj.TrySetMember("ControlType", node.Attributes["ControlType"].Value);
            obj.TrySetMember("Property", node.Attributes["Property"].Value);
            obj.TrySetMember("ReplyId", new Guid(controlInit.Attributes["ReplyId"].Value));
            obj.InitMember("PropertyText", controlInit.Attributes["ChannelName"].Value);
            // An element saved without ListenerType is loaded as "Wait".
            if(node.Attributes["ListenerType"]==null)
                obj.TrySetMember("ListenerType","Wait");
            else
                obj.TrySetMember("ListenerType", node.Attributes["ListenerType"].Value);
            obj.TrySetMember("Editor", editor);
        }

        /// <summary>
        /// 根据指定的Id,在控件对象中查找对应的对象，返回对象；如果没有找到则返回null
        /// </summary>
        public static void FindField(IGeneralObject obj,Guid id, out Object result)
        {
            // Only the listener's own Id is matched. The ReplyId and the Reply element's Id give
            // null.
            Guid controlID = (Guid)obj.TryGetMember("Id");

            if (id == controlID)
            {
                result = obj;
                return;
            }
            else
                result = null;
        }
}
}
