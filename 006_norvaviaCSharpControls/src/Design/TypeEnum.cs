/*
 * Builds and serializes a design-time enum object, whose name/value pairs are kept as an
 * ObservableCollection of string-to-long KeyValuePairs under EnumNameValue. Init reads the pairs
 * from the drop model, and GetXmlNode and LoadXml carry them through the DisplayInfo child along
 * with the SelectedIndex. The sub-objects use the member keys "Trigger" and "TriggerData", unlike
 * the class variant. FindField searches only the object and these two sub-objects.
 */
using norvavia.LIB;
using System.Collections.ObjectModel;
using System.Xml;

namespace norvavia.CSharp.Controls.Design
{
    public static class TypeEnum
    {
        /// <summary>
        /// Each "Name" child of the drop model must have a Name attribute and a Value attribute
        /// that parses as Int64. The list keeps the document order, and SelectedIndex positions
        /// refer to that order.
        /// </summary>
        public static void Init(IGeneralObject obj, XmlNode controlNode, object dropData, IGeneralObject editor)
        {
            var itemCollection = editor.TryGetMember("ItemCollection");            
            var model = dropData as XmlNode;
            var aGuid = System.Guid.NewGuid();
            obj.TrySetMember("Type", model.Attributes["Type"].Value);
            obj.TrySetMember("TypeName", model.Attributes["Name"].Value);
            obj.TrySetMember("Id", aGuid);            
            obj.TrySetMember("Name", editor.ExecuteMethod("GetUniqueName", model.Attributes["Name"].Value));
            obj.TrySetMember("ControlType", controlNode.Attributes["ControlType"].Value);
            IGeneralObject Trigger = new GeneralObject();
            Trigger.InitMember("Id", System.Guid.NewGuid());
            obj.InitMember("Trigger", Trigger);
            Trigger = new GeneralObject();
            Trigger.InitMember("Id", System.Guid.NewGuid());
            obj.InitMember("TriggerData", Trigger);
            var aList = new ObservableCollection<System.Collections.Generic.KeyValuePair<string, long>>();
            var nodes = model.SelectNodes("Name");

            foreach (XmlNode node in nodes)
            {
                aList.Add(new System.Collections.Generic.KeyValuePair<string, long>(
                    node.Attributes["Name"].Value,
                    System.Convert.ToInt64(node.Attributes["Value"].Value)));
            }

            obj.TrySetMember("EnumNameValue", aList);

        }
        /// <summary>
        /// SelectedIndex must be set and be a valid position in EnumNameValue, or the indexer
        /// throws. For example, with pairs (A,0) and (B,4) and SelectedIndex 1, EnumValue is
        /// written as "4". DisplayInfo is appended before ControlInit, so it comes first among the
        /// children. The full pair list goes under DisplayInfo as Enum elements.
        /// </summary>
        public static void GetXmlNode(IGeneralObject obj, XmlDocument doc, out XmlNode elementNode, IGeneralObject editor)
        {
            var node = doc.CreateElement("ObjectElement");            
            node.SetAttribute("Id", obj.TryGetMember("Id").ToString());
            node.SetAttribute("Name", obj.TryGetMember("Name") as string);
            node.SetAttribute("ControlType", obj.TryGetMember("ControlType").ToString());
            node.SetAttribute("Property", obj.TryGetMember("Property").ToString());
            node.SetAttribute("Access", obj.TryGetMember("Access") as string);
            var control = doc.CreateElement("ControlInit");
            var display = doc.CreateElement("DisplayInfo");
            node.AppendChild(display);
            var trigger = obj.TryGetMember("Trigger") as IGeneralObject;
            control.SetAttribute("TriggerId", trigger.TryGetMember("Id").ToString());
            var triggerData = obj.TryGetMember("TriggerData") as IGeneralObject;
            control.SetAttribute("TriggerDataId", triggerData.TryGetMember("Id").ToString());
            control.SetAttribute("TypeName", obj.TryGetMember("TypeName") as string);
            control.SetAttribute("Type", obj.TryGetMember("Type") as string);
            var enumList = obj.TryGetMember("EnumNameValue") as ObservableCollection<System.Collections.Generic.KeyValuePair<string, long>>;
            var index = System.Convert.ToInt32(obj.TryGetMember("SelectedIndex").ToString());
            control.SetAttribute("EnumValue", enumList[index].Value.ToString());
            display.SetAttribute("SelectedIndex", obj.TryGetMember("SelectedIndex").ToString());
            control.SetAttribute("SelectedIndex", obj.TryGetMember("SelectedIndex").ToString());

            foreach (var item in enumList)
            {
                var aEnum = node.OwnerDocument.CreateElement("Enum");
                aEnum.SetAttribute("Name", item.Key);
                aEnum.SetAttribute("Value", item.Value.ToString());
                display.AppendChild(aEnum);
            }

            node.AppendChild(control);

            elementNode = node;
        }
        /// <summary>
        /// Reads the identity attributes from the element and the Trigger and TriggerData ids,
        /// TypeName and Type from ControlInit. SelectedIndex and the enum pairs come from
        /// DisplayInfo, so the SelectedIndex and EnumValue copies on ControlInit are not read here.
        /// The pairs are rebuilt in document order, which keeps the saved SelectedIndex pointing at
        /// the same entry.
        /// </summary>
        public static void LoadXml(IGeneralObject obj, XmlNode node, IGeneralObject editor)
        {
            obj.TrySetMember("Id", new System.Guid(node.Attributes["Id"].Value));
            obj.TrySetMember("Name", node.Attributes["Name"].Value);
            obj.TrySetMember("ControlType", node.Attributes["ControlType"].Value);
            obj.TrySetMember("Access", node.Attributes["Access"].Value);
            obj.TrySetMember("Property", node.Attributes["Property"].Value);
            var ControlInit = node.SelectSingleNode("ControlInit");
            var DisplayInfo = node.SelectSingleNode("DisplayInfo");
            obj.TrySetMember("TypeName", ControlInit.Attributes["TypeName"].Value);
            obj.TrySetMember("Type", ControlInit.Attributes["Type"].Value);
            var Trigger = new GeneralObject();
            Trigger.InitMember("Id", new System.Guid(ControlInit.Attributes["TriggerId"].Value));
            obj.TrySetMember("Trigger", Trigger);
            var TriggerData = new GeneralObject();
            TriggerData.InitMember("Id", new System.Guid(ControlInit.Attributes["TriggerDataId"].Value));
            obj.TrySetMember("TriggerData", TriggerData);
            obj.TrySetMember("SelectedIndex", System.Convert.ToInt32(DisplayInfo.Attributes["SelectedIndex"].Value));
            var nodeEnumList = DisplayInfo.SelectNodes("Enum");
            var aList = new ObservableCollection<System.Collections.Generic.KeyValuePair<string, long>>();

            foreach (XmlNode tmpEnum in nodeEnumList)
            {
                aList.Add(new System.Collections.Generic.KeyValuePair<string, long>(
                    tmpEnum.Attributes["Name"].Value,
                    System.Convert.ToInt64(tmpEnum.Attributes["Value"].Value)));
            }

            obj.TrySetMember("EnumNameValue", aList);
        }
        /// <summary>
        /// Checks the object itself, then Trigger, then TriggerData, and returns the first match or
        /// null. Both sub-objects are read without a null check.
        /// </summary>
        public static void FindField(IGeneralObject obj, System.Guid id, out object result)
        {
            result = null;

            if ((System.Guid)obj.TryGetMember("Id") == id)
            {
                result = obj;
                return;
            }

            var triger = obj.TryGetMember("Trigger") as IGeneralObject;

            if ((System.Guid)triger.TryGetMember("Id") == id)
            {
                result = triger;
                return;
            }

            var trigerData = obj.TryGetMember("TriggerData") as IGeneralObject;

            if ((System.Guid)trigerData.TryGetMember("Id") == id)
            {
                result = trigerData;
                return;
            }
        }
    }
}
