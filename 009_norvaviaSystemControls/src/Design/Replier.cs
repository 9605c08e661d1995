/*
 * Builds, saves, reloads and searches a replier object whose state is held as named members on an
 * IGeneralObject: an Id, a Name, a CopyObjectId pointing at another editor item, and a nested
 * reply object with its own Id. Init fills these members from dropped XML and resolves the
 * referenced item through the editor. GetXmlNode writes them to a "Copy" element, and LoadXml
 * reads that element back without resolving the referenced item. FindField matches a Guid against
 * either Id.
 */
using norvavia.LIB;
using System;
using System.Xml;

namespace norvavia.System.Controls.Design
{
    public static class Replier
    {
        /// <summary>
        /// dropData must be an XmlNode with ListenerId, ReplyId and Name attributes; ListenerId
        /// becomes CopyObjectId and ReplyId the reply's Id, while Id is freshly generated on every
        /// call.
        /// </summary>
        public static void Init(IGeneralObject obj, XmlNode controlNode, object dropData, IGeneralObject editor)
        {
            var itemCollection = editor.TryGetMember("ItemCollection") as global::System.Collections.ObjectModel.Collection<global::System.Windows.FrameworkElement>;
            XmlNode node = dropData as XmlNode;

            obj.TrySetMember("Id", Guid.NewGuid());
            obj.TrySetMember("Name", "Replier");
            obj.TrySetMember("CopyObjectId", new Guid(node.Attributes["ListenerId"].Value));
            {
                IGeneralObject reply = new GeneralObject();
                reply.InitMember("Id", new Guid(node.Attributes["ReplyId"].Value));
                obj.TrySetMember("Reply", reply);
            }

            Guid copyObjectId = new Guid(node.Attributes["ListenerId"].Value);
            // If the editor's GetItemById finds nothing, CopyObject stays unset and only an error
            // is logged.
            IGeneralObject copyObject= editor.ExecuteMethod("GetItemById", copyObjectId) as IGeneralObject;
            if (copyObject != null)
            {
                obj.TrySetMember("CopyObject",copyObject);
            }
            else
             norvavia.LIB.Class.Log.Error("Can't find property control '" + node.Attributes["Name"].Value + "' Id:" + node.Attributes["ListenerId"].Value);
        }
        public static void GetXmlNode(IGeneralObject obj, XmlDocument doc, out XmlNode elementNode, IGeneralObject editor)
        {
            // The element is returned through elementNode and is not appended to doc.
            XmlElement e = doc.CreateElement("Copy");
            e.SetAttribute("Name", obj.TryGetMember("Name").ToString());
            e.SetAttribute("Id", obj.TryGetMember("Id").ToString());
            e.SetAttribute("CopyObjectId", obj.TryGetMember("CopyObjectId").ToString());

            {
                IGeneralObject reply = obj.TryGetMember("Reply") as IGeneralObject;
                e.SetAttribute("ReplyId", reply.TryGetMember("Id").ToString());
            }

            elementNode = e;
        }
        public static void LoadXml(IGeneralObject obj, XmlNode node, IGeneralObject editor)
        {
            // The saved Id is restored here instead of a new one being generated as in Init.
            obj.TrySetMember("Id", new Guid(node.Attributes["Id"].Value));
            obj.TrySetMember("Name", node.Attributes["Name"].Value);
            obj.TrySetMember("CopyObjectId", new Guid(node.Attributes["CopyObjectId"].Value));

            {
                IGeneralObject reply = new GeneralObject();
                reply.InitMember("Id", new Guid(node.Attributes["ReplyId"].Value));
                obj.TrySetMember("Reply", reply);
            }
        }

        /// <summary>
        /// The object's own Id is checked before the reply's, so an id equal only to ReplyId yields
        /// the reply object, and no match yields null.
        /// </summary>
        public static void FindField(IGeneralObject obj, Guid id, out object result)
        {
            if ((Guid)obj.TryGetMember("Id") == id)
            {
                result = obj;
                return;
            }
            {
                IGeneralObject reply = obj.TryGetMember("Reply") as IGeneralObject;
                if ((Guid)reply.TryGetMember("Id") == id)
                {
                    result = reply;
                    return;
                }

            }
            result = null;
        }
    }
}
