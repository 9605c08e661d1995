/*
 * Handles a primitive-typed design object without reflected member lists, in the same pattern as
 * the interface type. Init gives the object and three helper objects (Triger, TrigerArraySize,
 * TrigerData) new Guids. GetXmlNode saves those ids with Type, ArraySize, InitType and InitValue
 * under ControlInit and DisplayInfo. LoadXml restores them, and FindField returns whichever of the
 * four parts carries a given Guid.
 */
using System;
using norvavia.LIB;
using System.Xml;

namespace norvavia.CSharp.Controls.Design
{
    public static class TypePrimitive
    {

        /// <summary>
        /// Init sets InitType to "NaN" but sets neither InitValue, ArraySize nor DataType, so
        /// GetXmlNode writes those as the caller later sets them.
        /// </summary>
        public static void Init(IGeneralObject obj, System.Xml.XmlNode controlNode, object dropData, IGeneralObject editor)
        {
            var controls = editor.TryGetMember("ItemCollection");
            var dropNode = dropData as System.Xml.XmlNode;
            obj.TrySetMember("Type", dropNode.Attributes["Type"].Value);
            obj.TrySetMember("TypeName", dropNode.Attributes["Name"].Value);
            obj.TrySetMember("Id", Guid.NewGuid());
            obj.TrySetMember("Name", editor.ExecuteMethod("GetUniqueName", dropNode.Attributes["Name"].Value));
            obj.TrySetMember("ControlType", controlNode.Attributes["ControlType"].Value);

            IGeneralObject triger = new GeneralObject();
            triger.InitMember("Id", Guid.NewGuid());
            obj.InitMember("Triger", triger);

            // TrigerArraySize follows the same id-only pattern as Triger and TrigerData and is
            // saved as TrigerArraySizeId.
            IGeneralObject talger = new GeneralObject();
            talger.InitMember("Id", Guid.NewGuid());
            obj.InitMember("TrigerArraySize", talger);

            IGeneralObject trigerData = new GeneralObject();
            trigerData.InitMember("Id", Guid.NewGuid());
            obj.InitMember("TrigerData", trigerData);

            obj.TrySetMember("InitType", "NaN");
        }

        public static void GetXmlNode(IGeneralObject obj, System.Xml.XmlDocument doc, out System.Xml.XmlNode elementNode, IGeneralObject editor)
        {

            XmlElement objElement = doc.CreateElement("ObjectElement");
            objElement.SetAttribute("Id", obj.TryGetMember("Id").ToString());
            objElement.SetAttribute("Name", obj.TryGetMember("Name") as string);
            objElement.SetAttribute("ControlType", obj.TryGetMember("ControlType").ToString());
            objElement.SetAttribute("Access", obj.TryGetMember("Access") as string);
            objElement.SetAttribute("Property", obj.TryGetMember("Property").ToString());


            XmlElement initNode = doc.CreateElement("ControlInit");
            objElement.AppendChild(initNode);

            XmlElement dispNode = doc.CreateElement("DisplayInfo");
            objElement.AppendChild(dispNode);

            IGeneralObject triger = obj.TryGetMember("Triger") as IGeneralObject;
            initNode.SetAttribute("TrigerId", triger.TryGetMember("Id").ToString());
            IGeneralObject trigerArraySize = obj.TryGetMember("TrigerArraySize") as IGeneralObject;
            initNode.SetAttribute("TrigerArraySizeId", trigerArraySize.TryGetMember("Id").ToString());
            IGeneralObject trigerData = obj.TryGetMember("TrigerData") as IGeneralObject;
            initNode.SetAttribute("TrigerDataId", trigerData.TryGetMember("Id").ToString());

            dispNode.SetAttribute("TypeName", obj.TryGetMember("TypeName") as string);
            // LoadXml does not read this DisplayInfo DataType; it rebuilds DataType from
            // ControlInit's Type attribute.
            dispNode.SetAttribute("DataType", obj.TryGetMember("DataType") as string);
            initNode.SetAttribute("Type", obj.TryGetMember("Type") as string);
            // ArraySize is written only when it is set; LoadXml parses it back with
            // Convert.ToInt32, so "5" becomes 5, and a non-numeric value throws FormatException.
            if (obj.TryGetMember("ArraySize") != null)
            {
                initNode.SetAttribute("ArraySize", obj.TryGetMember("ArraySize").ToString());
            }
            initNode.SetAttribute("InitType", obj.TryGetMember("InitType") as string);
            initNode.SetAttribute("InitValue", obj.TryGetMember("InitValue") as string);

            elementNode = objElement;

        }

        public static void LoadXml(IGeneralObject obj, XmlNode node, IGeneralObject editor)
        {
            XmlNode initNode = node.SelectSingleNode("ControlInit");
            XmlNode dispNode = node.SelectSingleNode("DisplayInfo");

            obj.TrySetMember("Id", new Guid(node.Attributes["Id"].Value));
            obj.TrySetMember("Name", node.Attributes["Name"].Value);
            obj.TrySetMember("ControlType", node.Attributes["ControlType"].Value);
            obj.TrySetMember("Property", node.Attributes["Property"].Value);
            obj.TrySetMember("Access", node.Attributes["Access"].Value);
            // DataType is taken from the same Type string as Type itself.
            obj.InitMember("DataType", initNode.Attributes["Type"].Value);
            obj.TrySetMember("TypeName", dispNode.Attributes["TypeName"].Value);
            obj.TrySetMember("Type", initNode.Attributes["Type"].Value);

            // Same array test as for interface types: if the text before the first comma ends in
            // "[]", the value is "Array", otherwise "Single".
            string[] array = initNode.Attributes["Type"].Value.Split(new char[] { ',' });
            if (array[0].EndsWith("[]"))
            {
                obj.TrySetMember("Array", "Array");
            }
            else
            {
                obj.TrySetMember("Array", "Single");
            }
            if (initNode.Attributes["ArraySize"] != null)
            {
                obj.TrySetMember("ArraySize", Convert.ToInt32(initNode.Attributes["ArraySize"].Value));
            }
            IGeneralObject triger = new GeneralObject();
            triger.InitMember("Id", new Guid(initNode.Attributes["TrigerId"].Value));
            obj.TrySetMember("Triger", triger);

            IGeneralObject talger = new GeneralObject();
            // A ControlInit without TrigerArraySizeId still loads, but it gets a new Guid on every
            // load until the object is saved again.
            if (initNode.Attributes["TrigerArraySizeId"] == null)
            {
                talger.InitMember("Id", Guid.NewGuid());
            }
            else
            {
                talger.InitMember("Id", new Guid(initNode.Attributes["TrigerArraySizeId"].Value));
            }
            obj.InitMember("TrigerArraySize", talger);

            IGeneralObject trigerData = new GeneralObject();
            trigerData.InitMember("Id", new Guid(initNode.Attributes["TrigerDataId"].Value));
            obj.TrySetMember("TrigerData", trigerData);
            obj.TrySetMember("InitType", initNode.Attributes["InitType"].Value);
            // InitValue is required here; if it is absent, the attribute access throws
            // NullReferenceException.
            obj.TrySetMember("InitValue", initNode.Attributes["InitValue"].Value);
        }



        /// <summary>
        /// Checks Triger, TrigerData, TrigerArraySize and then the object itself, and returns the
        /// first one whose Id equals id, or null; a helper missing its Id makes the Guid cast
        /// throw.
        /// </summary>
        public static void FindField(IGeneralObject obj, Guid id, out object result)
        {
            IGeneralObject triger = obj.TryGetMember("Triger") as IGeneralObject;
            if ((Guid)triger.TryGetMember("Id") == id)
            {
                result = triger;
                return;
            }
            IGeneralObject trigerData = obj.TryGetMember("TrigerData") as IGeneralObject;
            if ((Guid)trigerData.TryGetMember("Id") == id)
            {
                result = trigerData;
                return;
            }
            IGeneralObject talger = obj.TryGetMember("TrigerArraySize") as IGeneralObject;
            if ((Guid)talger.TryGetMember("Id") == id)
            {
                result = talger;
                return;
            }
            if ((Guid)obj.TryGetMember("Id") == id)
            {
                result = obj;
                return;
            }
            result = null;
        }

    }
}
