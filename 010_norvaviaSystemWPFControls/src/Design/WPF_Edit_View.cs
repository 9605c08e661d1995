/*
 * Keeps the design-time data of a view element in an IGeneralObject. Init fills a newly dropped
 * element from the drop node's LocalPath and gives it three fresh Guids: its own Id, plus one each
 * for the Triger and DataContextConnector sub-objects. GetXmlNode writes these members as an
 * ObjectElement node with ControlInit and DisplayInfo children, the layout that the run-time
 * InitElement reads. LoadXml reads the same layout back, so the Guids survive a save and reload.
 * FindField resolves a connector Guid to the matching object.
 */
using norvavia.LIB;
using System.Collections.ObjectModel;
using System.Windows;
using System.IO;
using System;
using System.Xml;

namespace norvavia.System.WPF.Controls.Design
{
    public static class WPF_Edit_View
    {
        public static void Init(IGeneralObject obj, XmlNode controlNode, object dropData, IGeneralObject editor)
        {
            Collection<FrameworkElement> collection = editor.TryGetMember("ItemCollection") as Collection<FrameworkElement>;

            // The drop data must be an XmlNode carrying LocalPath; otherwise xn is null and the
            // attribute read below throws.
            XmlNode xn = dropData as XmlNode;

            obj.TrySetMember("Id", Guid.NewGuid());
            // The editor supplies a name that is unique within it, built from the prefix View.
            obj.TrySetMember("Name", editor.ExecuteMethod("GetUniqueName",
            "View"));

            obj.TrySetMember("ControlType", controlNode.Attributes["ControlType"].Value);

            string path = xn.Attributes["LocalPath"].Value;
            // TypeName is only the file part, so Views/Main.xaml gives Main.xaml, while ViewPath
            // keeps the full path.
            obj.TrySetMember("TypeName", Path.GetFileName(path));
            obj.TrySetMember("ViewPath", path);

            // Each connector gets its own Guid, which GetXmlNode later writes as TrigerId or
            // DataContextId.
            IGeneralObject tiger = new GeneralObject();
            tiger.InitMember("Id", Guid.NewGuid());
            obj.InitMember("Triger", tiger);

            IGeneralObject data = new GeneralObject();
            data.InitMember("Id", Guid.NewGuid());
            obj.InitMember("DataContextConnector", data);
        }

        public static void GetXmlNode(IGeneralObject obj, XmlDocument doc, out XmlNode elementNode, IGeneralObject editor)
        {
            XmlElement xmlElement = doc.CreateElement("ObjectElement");
            xmlElement.SetAttribute("Id", obj.TryGetMember("Id").ToString());
            xmlElement.SetAttribute("Name", obj.TryGetMember("Name") as string);
            xmlElement.SetAttribute("ControlType", obj.TryGetMember("ControlType").ToString());
            xmlElement.SetAttribute("Access", "Public");
            // Property must already hold a value, as it does after LoadXml, or the ToString call
            // throws.
            xmlElement.SetAttribute("Property", obj.TryGetMember("Property").ToString());

            XmlElement controlInit = doc.CreateElement("ControlInit");
            xmlElement.AppendChild(controlInit);
            XmlElement display = doc.CreateElement("DisplayInfo");
            xmlElement.AppendChild(display);

            controlInit.SetAttribute("ViewPath", obj.TryGetMember("ViewPath") as string);
            display.SetAttribute("DataContextString", obj.TryGetMember("DataContextString") as string);

            controlInit.SetAttribute("InitType", "Empty");
            display.SetAttribute("TypeName", obj.TryGetMember("TypeName") as string);

            IGeneralObject tigerObj = obj.TryGetMember("Triger") as IGeneralObject;
            controlInit.SetAttribute("TrigerId", tigerObj.TryGetMember("Id").ToString());

            IGeneralObject dataContextObj = obj.TryGetMember("DataContextConnector") as IGeneralObject;
            controlInit.SetAttribute("DataContextId", dataContextObj.TryGetMember("Id").ToString());

            elementNode = xmlElement;
        }

        /// <summary>
        /// Mirrors GetXmlNode attribute by attribute; a missing attribute or child node throws, and
        /// the connector sub-objects are rebuilt with their saved Guids so run-time links still
        /// match.
        /// </summary>
        public static void LoadXml(IGeneralObject obj, XmlNode node, IGeneralObject editor)
        {
            XmlNode controlInit = node.SelectSingleNode("ControlInit");
            XmlNode display = node.SelectSingleNode("DisplayInfo");

            obj.TrySetMember("Id", new Guid(node.Attributes["Id"].Value));
            obj.TrySetMember("Name", node.Attributes["Name"].Value);
            obj.TrySetMember("ControlType", node.Attributes["ControlType"].Value);
            obj.TrySetMember("Property", node.Attributes["Property"].Value);

            obj.TrySetMember("TypeName", display.Attributes["TypeName"].Value);
            obj.TrySetMember("ViewPath", controlInit.Attributes["ViewPath"].Value);

            obj.TrySetMember("DataContextString", display.Attributes["DataContextString"].Value);

            IGeneralObject tiger = new GeneralObject();
            tiger.InitMember("Id", new Guid(controlInit.Attributes["TrigerId"].Value));
            obj.TrySetMember("Triger", tiger);

            IGeneralObject data = new GeneralObject();
            data.InitMember("Id", new Guid(controlInit.Attributes["DataContextId"].Value));
            obj.TrySetMember("DataContextConnector", data);
        }

        /// <summary>
        /// Checks Triger, then DataContextConnector, then the element's own Id, and returns the
        /// first match or null; the element Id resolves to the element object itself, where the
        /// run-time GetField returns trigerData.
        /// </summary>
        public static void FindField(IGeneralObject obj, Guid id, out object result)
        {
            IGeneralObject tiger = obj.TryGetMember("Triger") as IGeneralObject;
            if ((Guid)tiger.TryGetMember("Id") == id)
            {
                result = tiger;
                return;
            }

            IGeneralObject data = obj.TryGetMember("DataContextConnector") as IGeneralObject;
            if ((Guid)data.TryGetMember("Id") == id)
            {
                result = data;
                return;
            }

            if ((Guid)obj.TryGetMember("Id") == id)
            {
                result = obj;
                return;
            }

            result = null;
        }

        public static void Dispose(IGeneralObject obj)
        {
        }
    }
}
