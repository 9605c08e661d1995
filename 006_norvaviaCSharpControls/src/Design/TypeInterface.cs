/*
 * Describes a reflected .NET type as a design-time object held in a dynamic IGeneralObject, and
 * writes that object to and reads it from XML. Init fills a new object from a dropped XML node,
 * and SetupObject then lists the type's public events and properties. GetXmlNode writes an
 * ObjectElement with ControlInit and DisplayInfo children, LoadXml rebuilds the object from one,
 * and FindField finds any of its parts by Guid. Each part (the object, its Triger and TrigerData
 * helpers, each property and its Trigger, each event) carries its own Guid. Only entries marked
 * visible are saved, and on load they are matched by name against a freshly reflected list, so the
 * stored type name must still resolve.
 */
using norvavia.LIB;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Xml;
using System.Runtime.CompilerServices;

namespace norvavia.CSharp.Controls.Design
{
    public static class TypeInterface
    {

        /// <summary>
        /// The dropped data must be an XmlNode with Type, Name and Generic attributes; if the cast
        /// yields null or an attribute is missing, the attribute access throws
        /// NullReferenceException.
        /// </summary>
        public static void Init(IGeneralObject obj, System.Xml.XmlNode controlNode, object dropData, IGeneralObject editor)
        {
            var controls = editor.TryGetMember("ItemCollection");

            var dropNode = dropData as System.Xml.XmlNode;

            Guid controlId = Guid.NewGuid();
            obj.TrySetMember("Type", dropNode.Attributes["Type"].Value);
            obj.TrySetMember("Id", controlId);
            // use unique name
            obj.TrySetMember("Name", editor.ExecuteMethod("GetUniqueName", dropNode.Attributes["Name"].Value));
            obj.TrySetMember("ControlType", controlNode.Attributes["ControlType"].Value);

            // Triger and TrigerData each hold only an Id; they are saved as TrigerId and
            // TrigerDataId, and FindField matches against them.
            IGeneralObject triger = new GeneralObject();
            triger.InitMember("Id", Guid.NewGuid());
            obj.InitMember("Triger", triger);

            IGeneralObject trigerData = new GeneralObject();
            trigerData.InitMember("Id", Guid.NewGuid());
            obj.InitMember("TrigerData", trigerData);

            // SetupObject is given the full Type string, so that string must be a name
            // System.Type.GetType can resolve, not the display Name.
            SetupObject(obj, dropNode.Attributes["Type"].Value, controlId);

            // The comparison is an exact string match, so only "True" takes the generic branch;
            // "true" or any other value is treated as non-generic.
            if (dropNode.Attributes["Generic"].Value == "True")
            {
                string typeName = dropNode.Attributes["Name"].Value;
                // Cuts the generic argument list off the display name, e.g. "List<T>" becomes
                // "List"; a name with no '<' makes IndexOf return -1 and Substring throw
                // ArgumentOutOfRangeException.
                typeName = typeName.Substring(0, typeName.IndexOf('<'));
                obj.TrySetMember("TypeName", typeName);
                UtilsGeneric.InitGeneric(obj, dropNode, "ClassGeneric");

                // OrgType is derived from the ClassGeneric collection that InitGeneric has just
                // created, so these two calls must stay in this order.
                obj.InitMember("OrgType", UtilsGeneric.GetOrgType(obj.TryGetMember("ClassGeneric") as ObservableCollection<IGeneralObject>, dropNode.Attributes["Type"].Value));
            }
            else
            {
                obj.TrySetMember("TypeName", dropNode.Attributes["Name"].Value);
            }
        }

        /// <summary>
        /// Type.GetType returns null for a name it cannot resolve, and then GetEvents throws
        /// NullReferenceException. Each call replaces ProperityList and EventList with new
        /// collections. Every entry starts hidden (Visibility false) with a new Guid, and each
        /// property also gets a Trigger with its own Guid.
        /// </summary>
        private static void SetupObject(IGeneralObject obj, string typeName, Guid classId)
        {
            Type refType = System.Type.GetType(typeName);

            ObservableCollection<IGeneralObject> properityList = new ObservableCollection<IGeneralObject>();
            ObservableCollection<IGeneralObject> eventList = new ObservableCollection<IGeneralObject>();
            obj.TrySetMember("ProperityList", properityList);
            obj.TrySetMember("EventList", eventList);
            // Entries are sorted by name, so the list order does not depend on the order in which
            // reflection returns members; GetEvents and GetProperties return only public members.
            foreach (EventInfo evt in (from x in refType.GetEvents() orderby x.Name select x))
            {
                IGeneralObject evtInfo = new GeneralObject();
                evtInfo.InitMember("Name", evt.Name);
                evtInfo.InitMember("Id", Guid.NewGuid());
                evtInfo.InitMember("Visibility", false);
                eventList.Add(evtInfo);
            }
            foreach (PropertyInfo pro in (from x in refType.GetProperties() orderby x.Name select x))
            {
                IGeneralObject proInfo = new GeneralObject();
                proInfo.InitMember("Name", pro.Name);
                proInfo.InitMember("Id", Guid.NewGuid());
                proInfo.InitMember("Visibility", false);

                IGeneralObject trigger = new GeneralObject();
                trigger.InitMember("Id", Guid.NewGuid());
                proInfo.InitMember("Trigger", trigger);

                properityList.Add(proInfo);
            }
        }

        /// <summary>
        /// The result is returned through elementNode and is not appended to doc. Id, ControlType
        /// and Property are converted with ToString, so the object must already have them set, or a
        /// NullReferenceException follows.
        /// </summary>
        public static void GetXmlNode(IGeneralObject obj, System.Xml.XmlDocument doc, out XmlNode elementNode, IGeneralObject editor)
        {
            UtilsGeneric.UpdateGenericTypeNames(obj);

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

            initNode.SetAttribute("DataType", obj.TryGetMember("DataType") as string);
            IGeneralObject triger = obj.TryGetMember("Triger") as IGeneralObject;
            initNode.SetAttribute("TrigerId", triger.TryGetMember("Id").ToString());
            IGeneralObject trigerData = obj.TryGetMember("TrigerData") as IGeneralObject;
            initNode.SetAttribute("TrigerDataId", trigerData.TryGetMember("Id").ToString());
            dispNode.SetAttribute("TypeName", obj.TryGetMember("TypeName") as string);
            initNode.SetAttribute("Type", obj.TryGetMember("Type") as string);
            // OrgType is written only when it is set, which happens for generic types created by
            // Init or loaded with a non-empty OrgType.
            if (obj.TryGetMember("OrgType") != null)
            {
                dispNode.SetAttribute("OrgType", obj.TryGetMember("OrgType") as string);
            }
            initNode.SetAttribute("InitType", obj.TryGetMember("InitType") as string);

            UtilsGeneric.GetXmlGeneric(obj, dispNode, "ClassGeneric");

            ObservableCollection<IGeneralObject> eventList = obj.TryGetMember("EventList") as ObservableCollection<IGeneralObject>;
            // Hidden events are not written. Since SetupObject gives every entry a new Guid on
            // load, the Guid of a hidden event or property changes each time the object is
            // reloaded.
            foreach (IGeneralObject evt in eventList)
            {
                // The cast throws if Visibility is missing or is not a bool.
                if ((bool)evt.TryGetMember("Visibility"))
                {
                    XmlElement evtNode = doc.CreateElement("Event");
                    evtNode.SetAttribute("Id", evt.TryGetMember("Id").ToString());
                    evtNode.SetAttribute("Name", evt.TryGetMember("Name") as string);
                    initNode.AppendChild(evtNode);
                }
            }
            ObservableCollection<IGeneralObject> proList = obj.TryGetMember("ProperityList") as ObservableCollection<IGeneralObject>;
            foreach (IGeneralObject Pro in proList)
            {
                if ((bool)Pro.TryGetMember("Visibility"))
                {
                    XmlElement proNode = doc.CreateElement("Properity");
                    proNode.SetAttribute("Id", Pro.TryGetMember("Id").ToString());
                    proNode.SetAttribute("Name", Pro.TryGetMember("Name") as string);
                    // Each visible property writes the Guid of its own Trigger as TriggerId, which
                    // LoadXml reads back into a new Trigger object.
                    IGeneralObject trigger = Pro.TryGetMember("Trigger") as IGeneralObject;
                    proNode.SetAttribute("TriggerId", trigger.TryGetMember("Id").ToString());
                    initNode.AppendChild(proNode);
                }
            }
            elementNode = objElement;
        }

        /// <summary>
        /// Attributes Id, Name, ControlType, Property and Access on the node, and DataType, Type,
        /// TrigerId, TrigerDataId and InitType on ControlInit are all required; a missing one
        /// throws, and a malformed Guid string makes the Guid constructor throw FormatException.
        /// </summary>
        public static void LoadXml(IGeneralObject obj, XmlNode node, IGeneralObject editor)
        {
            XmlNode initNode = node.SelectSingleNode("ControlInit");
            XmlNode dispNode = node.SelectSingleNode("DisplayInfo");

            obj.TrySetMember("Id", new Guid(node.Attributes["Id"].Value));
            obj.TrySetMember("Name", node.Attributes["Name"].Value);
            obj.TrySetMember("ControlType", node.Attributes["ControlType"].Value);
            obj.TrySetMember("Property", node.Attributes["Property"].Value);
            obj.TrySetMember("Access", node.Attributes["Access"].Value);
            obj.InitMember("DataType", initNode.Attributes["DataType"].Value);
            obj.TrySetMember("TypeName", dispNode.Attributes["TypeName"].Value);
            obj.TrySetMember("Type", initNode.Attributes["Type"].Value);
            // When OrgType is absent or empty, obj keeps whatever OrgType it had before.
            if (dispNode.Attributes["OrgType"] != null && dispNode.Attributes["OrgType"].Value != "")
            {
                obj.TrySetMember("OrgType", dispNode.Attributes["OrgType"].Value);
            }

            IGeneralObject triger = new GeneralObject();
            triger.InitMember("Id", new Guid(initNode.Attributes["TrigerId"].Value));
            obj.TrySetMember("Triger", triger);

            IGeneralObject trigerData = new GeneralObject();
            trigerData.InitMember("Id", new Guid(initNode.Attributes["TrigerDataId"].Value));
            obj.TrySetMember("TrigerData", trigerData);

            obj.TrySetMember("InitType", initNode.Attributes["InitType"].Value);

            // Only the part before the first comma is tested, e.g. "System.Int32[], mscorlib"
            // gives "System.Int32[]", which ends in "[]" and yields "Array"; "System.String"
            // yields "Single".
            string[] array = initNode.Attributes["Type"].Value.Split(new char[] { ',' });
            if (array[0].EndsWith("[]"))
            {
                obj.TrySetMember("Array", "Array");
            }
            else
            {
                obj.TrySetMember("Array", "Single");
            }


            // SetupObject rebuilds both lists as hidden entries with new Guids, so the saved Event
            // and Properity entries must be merged in after this call, not before.
            SetupObject(obj, initNode.Attributes["Type"].Value, new Guid(node.Attributes["Id"].Value));

            UtilsGeneric.LoadXmlGeneric(obj, dispNode, "ClassGeneric");

            ObservableCollection<IGeneralObject> eventList = obj.TryGetMember("EventList") as ObservableCollection<IGeneralObject>;

            // Each saved event is matched by name to the first reflected event with that name,
            // which takes the saved Guid and becomes visible; a saved name the type no longer has
            // is skipped.
            foreach (XmlNode eventNode in initNode.SelectNodes("Event"))
            {
                foreach (IGeneralObject evt in eventList)
                {
                    if (evt.TryGetMember("Name") as string == eventNode.Attributes["Name"].Value )
                    {
                        evt.TrySetMember("Id", new Guid(eventNode.Attributes["Id"].Value));
                        evt.TrySetMember("Visibility", true);
                        break;
                    }
                }
            }

            obj.TrySetMember("EventList", eventList);


            ObservableCollection<IGeneralObject> proList = obj.TryGetMember("ProperityList") as ObservableCollection<IGeneralObject>;
            foreach (XmlNode proNode in initNode.SelectNodes("Properity"))
            {
                foreach (IGeneralObject Pro in proList)
                {
                    if (Pro.TryGetMember("Name") as string == proNode.Attributes["Name"].Value)
                    {
                        Pro.TrySetMember("Id", new Guid(proNode.Attributes["Id"].Value));
                        Pro.TrySetMember("Visibility", true);
                        // This replaces the Trigger that SetupObject created, so the property
                        // keeps the TriggerId that was saved.
                        IGeneralObject trigger = new GeneralObject();
                        trigger.InitMember("Id", new Guid(proNode.Attributes["TriggerId"].Value));
                        Pro.InitMember("Trigger", trigger);
                        break;
                    }
                }
            }

            obj.TrySetMember("ProperityList", proList);
        }



        /// <summary>
        /// The search order is fixed: the object, Triger, TrigerData, then each property followed
        /// by its Trigger, then each event. The first match is returned, or null if none matches. A
        /// missing Id makes the Guid cast throw.
        /// </summary>
        public static void FindField(IGeneralObject obj, Guid id, out object result)
        {
            result = null;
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
            IGeneralObject trigerData = obj.TryGetMember("TrigerData") as IGeneralObject;
            if ((Guid)trigerData.TryGetMember("Id") == id)
            {
                result = trigerData;
                return;
            }
            ObservableCollection<IGeneralObject> proList = obj.TryGetMember("ProperityList") as ObservableCollection<IGeneralObject>;
            foreach (IGeneralObject pro in proList)
            {
                if ((Guid)pro.TryGetMember("Id") == id)
                {
                    result = pro;
                    return;
                }
                IGeneralObject trigger = pro.TryGetMember("Trigger") as IGeneralObject;
                if ((Guid)trigger.TryGetMember("Id") == id)
                {
                    result = trigger;
                    return;
                }
            }
            ObservableCollection<IGeneralObject> evtList = obj.TryGetMember("EventList") as ObservableCollection<IGeneralObject>;
            foreach (IGeneralObject evt in evtList)
            {
                if ((Guid)evt.TryGetMember("Id") == id)
                {
                    result = evt;
                    return;
                }
            }
        }
    }
}
