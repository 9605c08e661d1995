/*
 * Builds, saves and restores a designer item that points at a schema chosen by file path. Init
 * fills a new item from a dropped file node, asks the project over the broadcast service for the
 * schema at that path and keeps the schema's Id as ModuleId. GetXmlNode writes the item as an
 * ObjectElement with a ControlInit child, and LoadXml reads that same layout back.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using norvavia.LIB;
using norvavia.LIB.Interface;
using norvavia.LIB.Class;

namespace norvavia.System.Controls.Design
{
	public static class ModuleId
	{
        public static void Init(IGeneralObject obj, XmlNode controlNode, Object dropData, IGeneralObject editor)
        {
            Guid projectId = (Guid)editor.TryGetMember("ProjectId");
            // The drop data must be an XmlNode with a LocalPath attribute; its file name, without
            // the directory, becomes the item's Name.
            XmlNode fileNode = dropData as XmlNode;
            string path = fileNode.Attributes["LocalPath"].Value;

            obj.TrySetMember("Id", Guid.NewGuid());
            obj.TrySetMember("Name", Path.GetFileName(fileNode.Attributes["LocalPath"].Value));
            obj.TrySetMember("ControlType", controlNode.Attributes["ControlType"].Value);

            // The trigger is a separate object with its own new Guid, so FindField can return it
            // apart from the item.
            IGeneralObject triger = new GeneralObject();
            triger.InitMember("Id", Guid.NewGuid());
            obj.TrySetMember("Triger", triger);

            // Takes the first reply on the Designer.ProjectMessage channel for this project; the
            // Id attribute of the root Schema element is then parsed as a Guid.
            XmlDocument schema = BroadcastService.GetFirstReply("Designer.ProjectMessage", 
                                    projectId, "GetSchemaByPath", path) as XmlDocument;
            Guid schemaId = new Guid(schema.SelectSingleNode("Schema").Attributes["Id"].Value);
            obj.TrySetMember("ModuleId", schemaId);
        }

        /// <summary>
        /// Attributes are written with ToString, so Guids come out in the form the Guid constructor
        /// in LoadXml parses back.
        /// </summary>
        public static void GetXmlNode(IGeneralObject obj, XmlDocument doc, out XmlNode elementNode, IGeneralObject editor)
        {
            XmlElement objElement = doc.CreateElement("ObjectElement");
            objElement.SetAttribute("Id", obj.TryGetMember("Id").ToString());
            objElement.SetAttribute("Name", obj.TryGetMember("Name").ToString());
            objElement.SetAttribute("ControlType", obj.TryGetMember("ControlType").ToString());
            objElement.SetAttribute("Property", obj.TryGetMember("Property").ToString());
            
            XmlElement controlInit = doc.CreateElement("ControlInit");
            objElement.AppendChild(controlInit);

            IGeneralObject triger = obj.TryGetMember("Triger") as IGeneralObject;
            controlInit.SetAttribute("TrigerId", triger.TryGetMember("Id").ToString());
            controlInit.SetAttribute("ModuleId", obj.TryGetMember("ModuleId").ToString());
            elementNode = objElement;
        }

        public static void LoadXml(IGeneralObject obj, XmlNode node, IGeneralObject editor)
        {
            // Expects the layout GetXmlNode writes: Id, Name, ControlType and Property on the
            // node, TrigerId and ModuleId on its ControlInit child.
            XmlNode controlInit = node.SelectSingleNode("ControlInit");

            obj.TrySetMember("Id", new Guid(node.Attributes["Id"].Value));
            obj.TrySetMember("Name", node.Attributes["Name"].Value);
            obj.TrySetMember("ControlType", node.Attributes["ControlType"].Value);
            obj.TrySetMember("Property", node.Attributes["Property"].Value);

            IGeneralObject triger = new GeneralObject();
            triger.InitMember("Id", new Guid(controlInit.Attributes["TrigerId"].Value));
            obj.TrySetMember("Triger", triger);
            obj.TrySetMember("ModuleId", new Guid(controlInit.Attributes["ModuleId"].Value));
        }

        public static void FindField(IGeneralObject obj, Guid id, out object result)
        {
            // The item's own Id is checked before the trigger's; if neither matches, result is
            // null.
            if ((Guid)obj.TryGetMember("Id") == id)
            {
                result = obj;
                return;
            }
            IGeneralObject triger = obj.TryGetMember("Triger") as IGeneralObject;
            if ((Guid)triger.TryGetMember("Id") == id)
            {
                result = triger;
                return;
            }
            result = null;
        }
    }
}
