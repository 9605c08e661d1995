/*
 * Turns a dropped class or type description into a design-time object and maps it to and from an
 * XML element. Init fills the object from the drop model, with a new Id and new ids for its Triger
 * and TrigerData sub-objects. SetupObject uses reflection on the named type to build sorted event
 * and property lists, each entry starting hidden. GetXmlNode writes only the visible entries.
 * LoadXml rebuilds the lists by reflection first, then matches saved entries by name to restore
 * their Ids and make them visible. FindField searches the object and its sub-objects by Guid.
 */
using norvavia.LIB;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Reflection;

namespace norvavia.CSharp.Controls.Design
{
    public static class TypeClass
    {
        /// <summary>
        /// The drop data must be an XmlNode with Name, Type and Generic attributes. The controlNode
        /// must carry a ControlType attribute. The editor's GetUniqueName supplies the display
        /// Name.
        /// </summary>
        public static void Init(IGeneralObject obj, XmlNode controlNode, object dropData, IGeneralObject editor)
        {
            var itemCollection = editor.TryGetMember("ItemCollection");
            var model = dropData as XmlNode;
            var aGuid = Guid.NewGuid();
            obj.TrySetMember("Id", aGuid);
            obj.TrySetMember("ControlType", controlNode.Attributes["ControlType"].Value);
            obj.TrySetMember("Name", editor.ExecuteMethod("GetUniqueName", model.Attributes["Name"].Value));
            IGeneralObject Triger = new GeneralObject();
            Triger.InitMember("Id", Guid.NewGuid());
            obj.InitMember("Triger", Triger);
            IGeneralObject TrigerData = new GeneralObject();
            TrigerData.InitMember("Id", Guid.NewGuid());
            obj.InitMember("TrigerData", TrigerData);
            obj.TrySetMember("Type", model.Attributes["Type"].Value);

            // Generic names must contain '<', because IndexOf returns -1 otherwise and Substring
            // then throws. For example, "List<T>" gives the TypeName "List". The generic
            // parameters are stored under ClassGeneric, and OrgType is derived from them and the
            // raw Type string.
            if (model.Attributes["Generic"].Value == "True")
            {
                string name = model.Attributes["Name"].Value;
                name = name.Substring(0, name.IndexOf('<'));
                obj.TrySetMember("TypeName", name);
                UtilsGeneric.InitGeneric(obj, model, "ClassGeneric");
                obj.InitMember("OrgType", UtilsGeneric.GetOrgType(obj.TryGetMember("ClassGeneric") as ObservableCollection<IGeneralObject>, model.Attributes["Type"].Value));
            }
            else
            {
                obj.TrySetMember("Name", editor.ExecuteMethod("GetUniqueName", model.Attributes["Name"].Value));
                obj.TrySetMember("TypeName", model.Attributes["Name"].Value);
            }
        }
        /// <summary>
        /// Resolves typeName with Type.GetType. If the name can't be resolved, the method returns
        /// without replacing any lists. Otherwise it replaces ProperityList and EventList with
        /// fresh collections, sorted by name, where every entry has a new Id and Visibility false.
        /// Each property also gets its own Trigger sub-object with a new Id. Because the Ids are
        /// new on every call, LoadXml has to write the saved Ids back after calling this.
        /// </summary>
        public static void SetupObject(IGeneralObject obj, string typeName, Guid classId)
        {
            var tmpType = Type.GetType(typeName);

            if (tmpType == null)
                return;

            var pList = new ObservableCollection<IGeneralObject>();
            var eList = new ObservableCollection<IGeneralObject>();

            // The lists are attached before they are filled. The object sees the same collection
            // instances that the loops below add to.
            obj.TrySetMember("ProperityList", pList);
            obj.TrySetMember("EventList", eList);

            foreach (var tmpEvent in tmpType.GetEvents().OrderBy(x => x.Name))
            {
                var evt = new GeneralObject();
                evt.InitMember("Name", tmpEvent.Name);
                evt.InitMember("Id", Guid.NewGuid());
                evt.InitMember("Visibility", false);

                eList.Add(evt);
            }

            foreach (PropertyInfo tmpPro in tmpType.GetProperties().OrderBy(x => x.Name))
            {
                var pro = new GeneralObject();
                pro.InitMember("Name", tmpPro.Name);
                pro.InitMember("Id", Guid.NewGuid());
                pro.InitMember("Visibility", false);
                var trigger = new GeneralObject();
                trigger.InitMember("Id", Guid.NewGuid());
                pro.InitMember("Trigger", trigger);

                pList.Add(pro);
            }
        }
        /// <summary>
        /// Produces an ObjectElement with the object's identity attributes, a ControlInit child for
        /// runtime data and a DisplayInfo child for editor data. The generic type names are
        /// refreshed first so that the DisplayInfo written here matches the current generic
        /// parameters.
        /// </summary>
        public static void GetXmlNode(IGeneralObject obj, XmlDocument doc, out XmlNode elementNode, IGeneralObject editor)
        {
            UtilsGeneric.UpdateGenericTypeNames(obj);
            var node = doc.CreateElement("ObjectElement");
            node.SetAttribute("Id", obj.TryGetMember("Id").ToString());
            node.SetAttribute("Name", obj.TryGetMember("Name") as string);
            node.SetAttribute("ControlType", obj.TryGetMember("ControlType").ToString());
            node.SetAttribute("Access", obj.TryGetMember("Access") as string);
            node.SetAttribute("Property", obj.TryGetMember("Property").ToString());

            var control = doc.CreateElement("ControlInit");
            node.AppendChild(control);

            var display = doc.CreateElement("DisplayInfo");
            node.AppendChild(display);

            control.SetAttribute("TrigerId", (obj.TryGetMember("Triger") as IGeneralObject).TryGetMember("Id").ToString());
            control.SetAttribute("TrigerDataId", (obj.TryGetMember("TrigerData") as IGeneralObject).TryGetMember("Id").ToString());
            // Dispose is written through ToString, which gives "True" or "False". LoadXml reads
            // this back with Convert.ToBoolean.
            control.SetAttribute("Dispose", obj.TryGetMember("Dispose").ToString());
            control.SetAttribute("Type", obj.TryGetMember("Type") as string);
            control.SetAttribute("InitType", obj.TryGetMember("InitType") as string);

            display.SetAttribute("TypeName", obj.TryGetMember("TypeName") as string);
            // OrgTypeName and OrgType are written only when they hold strings, so objects without
            // them produce no attribute. LoadXml checks for the attribute before it reads it.
            if ((obj.TryGetMember("OrgTypeName") is string))
            {
                display.SetAttribute("OrgTypeName", obj.TryGetMember("OrgTypeName") as string);
            }
            display.SetAttribute("TypeName", obj.TryGetMember("TypeName") as string);
            if ((obj.TryGetMember("OrgType") is string))
            {
                display.SetAttribute("OrgType", obj.TryGetMember("OrgType") as string);
            }
            UtilsGeneric.GetXmlGeneric(obj, display, "ClassGeneric");

            var eList = obj.TryGetMember("EventList") as ObservableCollection<IGeneralObject>;

            // Only events flagged visible are saved, as Event children of ControlInit. Hidden ones
            // are rebuilt by reflection when the element is loaded.
            foreach (var aEvent in eList)
            {
                if ((bool)aEvent.TryGetMember("Visibility"))
                {
                    var evt = doc.CreateElement("Event");
                    evt.SetAttribute("Id", aEvent.TryGetMember("Id").ToString());
                    evt.SetAttribute("Name", aEvent.TryGetMember("Name") as string);

                    control.AppendChild(evt);
                }
            }

            var pList = obj.TryGetMember("ProperityList") as ObservableCollection<IGeneralObject>;

            // Visible properties are saved as "Properity" elements, and that element name must
            // match the one LoadXml selects. The TriggerId attribute keeps the property's own
            // Trigger id so that links to it survive a reload.
            foreach (var pro in pList)
            {
                if ((bool)pro.TryGetMember("Visibility"))
                {
                    var proNode = doc.CreateElement("Properity");
                    proNode.SetAttribute("Id", pro.TryGetMember("Id").ToString());
                    proNode.SetAttribute("Name", pro.TryGetMember("Name") as string);

                    var trigger = pro.TryGetMember("Trigger") as IGeneralObject;

                    proNode.SetAttribute("TriggerId", trigger.TryGetMember("Id").ToString());

                    control.AppendChild(proNode);
                }
            }

            elementNode = node;
        }
        /// <summary>
        /// Rebuilds the object from an element written by GetXmlNode. The order matters:
        /// SetupObject replaces both lists with reflected entries that have new Ids, and only
        /// afterwards are the saved entries matched by name and given back their Ids and
        /// visibility. Saved names that no longer exist on the type are skipped.
        /// </summary>
        public static void LoadXml(IGeneralObject obj, XmlNode node, IGeneralObject editor)
        {
            var ControlInit = node.SelectSingleNode("ControlInit");
            var DisplayInfo = node.SelectSingleNode("DisplayInfo");

            obj.TrySetMember("Id", new Guid(node.Attributes["Id"].Value));
            obj.TrySetMember("Name", node.Attributes["Name"].Value);
            obj.TrySetMember("ControlType", node.Attributes["ControlType"].Value);
            obj.TrySetMember("Property", node.Attributes["Property"].Value);
            obj.TrySetMember("Access", node.Attributes["Access"].Value);

            obj.TrySetMember("Type", ControlInit.Attributes["Type"].Value);
            obj.TrySetMember("Dispose", Convert.ToBoolean(ControlInit.Attributes["Dispose"].Value));
            var Triger = new GeneralObject();
            Triger.InitMember("Id", new Guid(ControlInit.Attributes["TrigerId"].Value));
            obj.TrySetMember("Triger", Triger);
            var TrigerData = new GeneralObject();
            TrigerData.InitMember("Id", new Guid(ControlInit.Attributes["TrigerDataId"].Value));
            obj.TrySetMember("TrigerData", TrigerData);

            obj.TrySetMember("InitType", ControlInit.Attributes["InitType"].Value);

            // The part before the first comma is the type name. For example, "System.Int32[],
            // mscorlib" splits to "System.Int32[]", which ends with "[]", so Array becomes
            // "Array".
            var tmpTypeName = ControlInit.Attributes["Type"].Value.Split(',');

            if (tmpTypeName[0].EndsWith("[]"))
            {
                obj.TrySetMember("Array", "Array");
            }
            else
            {
                obj.TrySetMember("Array", "Single");
            }

            SetupObject(obj, ControlInit.Attributes["Type"].Value, new Guid(node.Attributes["Id"].Value));

            var eventList = obj.TryGetMember("EventList") as ObservableCollection<IGeneralObject>;

            foreach (XmlNode tmpEvent in ControlInit.SelectNodes("Event"))
            {
                foreach (var eList in eventList)
                {
                    if (eList.TryGetMember("Name") as string == tmpEvent.Attributes["Name"].Value)
                    {
                        eList.TrySetMember("Id", new Guid(tmpEvent.Attributes["Id"].Value));
                        eList.TrySetMember("Visibility", true);
                        break;
                    }
                }
            }
            obj.TrySetMember("EventList", eventList);
            var properityList = obj.TryGetMember("ProperityList") as ObservableCollection<IGeneralObject>;

            foreach (XmlNode tmpP in ControlInit.SelectNodes("Properity"))
            {
                foreach (var pList in properityList)
                {
                    if (pList.TryGetMember("Name") as string == tmpP.Attributes["Name"].Value)
                    {
                        pList.TrySetMember("Id", new Guid(tmpP.Attributes["Id"].Value));
                        pList.TrySetMember("Visibility", true);
                        IGeneralObject trigger = new GeneralObject();
                        trigger.InitMember("Id", new Guid(tmpP.Attributes["TriggerId"].Value));
                        // The Trigger that SetupObject created is replaced with one carrying the
                        // saved id.
                        pList.InitMember("Trigger", trigger);
                        break;
                    }
                }
            }

            obj.TrySetMember("ProperityList", properityList);

            // OrgType is restored only when the attribute exists, is not empty and differs from
            // the Type. An OrgType equal to the Type is therefore not set on load.
            if (DisplayInfo.Attributes["OrgType"] != null && DisplayInfo.Attributes["OrgType"].Value != "" && DisplayInfo.Attributes["OrgType"].Value != ControlInit.Attributes["Type"].Value)
            {
                obj.TrySetMember("OrgType", DisplayInfo.Attributes["OrgType"].Value);
            }

            obj.TrySetMember("TypeName", DisplayInfo.Attributes["TypeName"].Value);
            if (DisplayInfo.Attributes["OrgTypeName"] != null)
            {
                obj.TrySetMember("OrgTypeName", DisplayInfo.Attributes["OrgTypeName"].Value);
            }
            UtilsGeneric.LoadXmlGeneric(obj, DisplayInfo, "ClassGeneric");
        }
        /// <summary>
        /// Looks for the Guid in a fixed order and returns the first match: the object itself,
        /// Triger, TrigerData, then each property followed by its Trigger, then MethodList when
        /// present, then EventList. The result stays null when nothing matches. Triger and
        /// TrigerData are read without a null check, so Init or LoadXml must have run first.
        /// </summary>
        public static void FindField(IGeneralObject obj, Guid id, out object result)
        {
            result = null;

            if ((Guid)obj.TryGetMember("Id") == id)
            {
                result = obj;
                return;
            }

            var triger = obj.TryGetMember("Triger") as IGeneralObject;

            if ((Guid)triger.TryGetMember("Id") == id)
            {
                result = triger;
                return;
            }

            var trigerData = obj.TryGetMember("TrigerData") as IGeneralObject;

            if ((Guid)trigerData.TryGetMember("Id") == id)
            {
                result = trigerData;
                return;
            }

            var proList = obj.TryGetMember("ProperityList") as ObservableCollection<IGeneralObject>;

            if (proList != null)
            {
                foreach (var pList in proList)
                {
                    if ((Guid)pList.TryGetMember("Id") == id)
                    {
                        result = pList;
                        return;
                    }
                    var trigger = pList.TryGetMember("Trigger") as IGeneralObject;

                    if ((Guid)trigger.TryGetMember("Id") == id)
                    {
                        result = trigger;
                        return;
                    }
                }
            }

            var mList = obj.TryGetMember("MethodList") as ObservableCollection<IGeneralObject>;

            if (mList != null)
            {
                foreach (var mMenthod in mList)
                {
                    if ((Guid)mMenthod.TryGetMember("Id") == id)
                    {
                        result = mMenthod;
                        return;
                    }
                }
            }

            var eventList = obj.TryGetMember("EventList") as ObservableCollection<IGeneralObject>;

            if (eventList != null)
            {
                foreach (var eList in eventList)
                {
                    if ((Guid)eList.TryGetMember("Id") == id)
                    {
                        result = eList;
                        return;
                    }
                }
            }

        }
    }
}
