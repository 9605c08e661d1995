/*
 * Two static classes convert a dragged member description from an XML type listing into an editor
 * object and back. Method and Projector each expose Init, GetXmlNode, LoadXml and FindField with
 * matching signatures. Init reads the member node and its parent type node. It fills the object's
 * Id, names, a Return object and an ObservableCollection of parameters, and hands generic data to
 * UtilsGeneric. GetXmlNode writes an ObjectElement whose ControlInit child holds Return and short
 * parameter entries and whose DisplayInfo child holds type names, generics and full parameter XML;
 * LoadXml rebuilds the same members from that shape, and FindField looks up the object, its Return
 * or a parameter by Guid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Xml;

using norvavia.LIB;

namespace norvavia.CSharp.Controls.Design
{
    /// <summary>
    /// Builds and persists an editor object for a method call whose target instance becomes
    /// parameter 0, named Object, ahead of the declared parameters.
    /// </summary>
    public static class Method
    {
        /// <summary>
        /// dropData must be an XmlNode, since the as cast yields null otherwise. Its parent node
        /// needs Name, Type and Generic attributes. The member itself needs Name, Function and
        /// Generic attributes and a Return child. Each is read through .Value, so an absent one
        /// throws NullReferenceException.
        /// </summary>
        public static void Init(IGeneralObject obj, XmlNode controlNode, Object dropData, IGeneralObject editor)
        {
            editor.TryGetMember("ItemCollection");
            XmlNode memberNode = dropData as XmlNode;
            string typeName = memberNode.ParentNode.Attributes["Name"].Value;
            // Strips a generic suffix to get the bare type name: "List<T>" gives index 4 and
            // becomes "List". A name without '<' (index -1) or starting with it (index 0) is kept
            // whole.
            int index = typeName.IndexOf('<');
            if (index > 0)
            {
                typeName = typeName.Substring(0, index);
            }
            
            // A stored Id is reused so the member keeps its identity; otherwise a fresh Guid is
            // made. A stored string not in a Guid format makes the constructor throw.
            if (memberNode.Attributes["Id"] == null)
            {
                obj.TrySetMember("Id", Guid.NewGuid());
            } else
            {
                obj.TrySetMember("Id", new Guid(memberNode.Attributes["Id"].Value));
            }
            // Name comes from the editor's GetUniqueName applied to the member name, not from the
            // raw attribute as in Projector.Init.
            obj.TrySetMember("Name", editor.ExecuteMethod("GetUniqueName", memberNode.Attributes["Name"].Value));
            obj.TrySetMember("ControlType", controlNode.Attributes["ControlType"].Value);
            obj.TrySetMember("Type", memberNode.ParentNode.Attributes["Type"].Value);
            obj.TrySetMember("TypeName", typeName);
            obj.TrySetMember("Function", memberNode.Attributes["Function"].Value);

            // The Return object gets a new Guid on every Init, so FindField can address it apart
            // from the call itself; its OrgType starts equal to its Type.
            XmlNode returnNode = memberNode.SelectSingleNode("Return");
            IGeneralObject returnObj = new GeneralObject();
            returnObj.InitMember("TypeName", returnNode.Attributes["TypeName"].Value);
            returnObj.InitMember("Type", returnNode.Attributes["Type"].Value);
            returnObj.InitMember("OrgType", returnNode.Attributes["Type"].Value);
            returnObj.InitMember("Id", Guid.NewGuid());
            obj.TrySetMember("Return", returnObj);
        
            ObservableCollection<IGeneralObject> parameters = new ObservableCollection<IGeneralObject>();
            // Parameter 0 stands for the instance: its Type and full TypeName, generic suffix
            // included, are the declaring type's, with no default value, trigger or out flag.
            IGeneralObject firstParam = new GeneralObject();
            firstParam.InitMember("Name", "Object");
            firstParam.InitMember("Type", memberNode.ParentNode.Attributes["Type"].Value);
            firstParam.InitMember("Id", Guid.NewGuid());
            firstParam.InitMember("Trigger", false);
            firstParam.InitMember("DefaultValue", "");
            firstParam.InitMember("Generic", false);
            firstParam.InitMember("TypeName", memberNode.ParentNode.Attributes["Name"].Value);
            firstParam.InitMember("Out", false);
            // For a generic declaring type, InitGeneric must run first so that ClassGeneric exists
            // before GetOrgType and GetOrgTypeName read it. OrgTypeName is built from the stripped
            // typeName.
            if (memberNode.ParentNode.Attributes["Generic"].Value == "True")
            {
                UtilsGeneric.InitGeneric(obj, memberNode.ParentNode, "ClassGeneric");
                obj.InitMember("OrgType", UtilsGeneric.GetOrgType(obj.TryGetMember("ClassGeneric") as ObservableCollection<IGeneralObject>, memberNode.ParentNode.Attributes["Type"].Value));
                ObservableCollection<IGeneralObject> generics = obj.TryGetMember("ClassGeneric") as ObservableCollection<IGeneralObject>;
                firstParam.InitMember("OrgType", UtilsGeneric.GetOrgType(generics, memberNode.ParentNode.Attributes["Type"].Value));
                firstParam.InitMember("OrgTypeName", UtilsGeneric.GetOrgTypeName(generics, typeName));
            }
            // Generic parameters of the method itself are kept apart under ProjectorGeneric.
            if (memberNode.Attributes["Generic"].Value == "True")
            {
                UtilsGeneric.InitGeneric(obj, memberNode, "ProjectorGeneric");
            }
            // Added before the declared parameters so that the instance parameter lands at
            // position 0.
            parameters.Add(firstParam);

            XmlNodeList parameterNodes = memberNode.SelectNodes("Parameter");
            foreach (XmlNode parameterNode in parameterNodes)
            {
                UtilsGeneric.CreateParameter(parameters, parameterNode);
            }
            // Parameters left without an Index get their list position. With Object plus two
            // declared parameters, these are 0, 1 and 2.
            for(int i = 0; i < parameters.Count; i++)
            {
                if (parameters[i].TryGetMember("Index") == null)
                {
                    parameters[i].InitMember("Index", i);
                }
            }
            // The Return value is numbered after all parameters, 3 in that example.
            if(returnObj.TryGetMember("Index") == null)
            {
                returnObj.InitMember("Index", parameters.Count);
            }
            obj.TrySetMember("Parameters", parameters);
        }
        /// <summary>
        /// Produces an ObjectElement through the out parameter; editor is not used. The layout
        /// built here is the one LoadXml reads back.
        /// </summary>
        public static void GetXmlNode(IGeneralObject obj, XmlDocument doc, out XmlNode elementNode, IGeneralObject editor)
        {
            // UpdateGenericTypeNames runs before any member is read, so whatever it changes on obj
            // is what gets written.
            UtilsGeneric.UpdateGenericTypeNames(obj);

            XmlElement elementNodeLocal = doc.CreateElement("ObjectElement");
            elementNodeLocal.SetAttribute("Id", obj.TryGetMember("Id").ToString());
            // The element's Name attribute carries the Function value, not the display Name;
            // LoadXml restores Name from it.
            elementNodeLocal.SetAttribute("Name", obj.TryGetMember("Function") as string);
            elementNodeLocal.SetAttribute("ControlType", obj.TryGetMember("ControlType").ToString());
            // ControlType and Property go through ToString, so both must be set on obj by now, as
            // ToString on null throws. Init in this class does not set Property.
            elementNodeLocal.SetAttribute("Property", obj.TryGetMember("Property").ToString());

            XmlElement controlInitNode = doc.CreateElement("ControlInit");
            elementNodeLocal.AppendChild(controlInitNode);

            XmlElement displayNode = doc.CreateElement("DisplayInfo");
            elementNodeLocal.AppendChild(displayNode);

            controlInitNode.SetAttribute("Type", obj.TryGetMember("Type") as string);
            controlInitNode.SetAttribute("Function", obj.TryGetMember("Function") as string);
            // OrgType is written only when present. For Method that means a generic declaring
            // type, or a non-empty value read by LoadXml.
            if (obj.TryGetMember("OrgType") != null)
            {
                displayNode.SetAttribute("OrgType", obj.TryGetMember("OrgType") as string);
            }
            displayNode.SetAttribute("TypeName", obj.TryGetMember("TypeName") as string);
            UtilsGeneric.GetXmlGeneric(obj, displayNode, "ClassGeneric");
            UtilsGeneric.GetXmlGeneric(obj, displayNode, "ProjectorGeneric");

            XmlElement returnNode = doc.CreateElement("Return");
            IGeneralObject returnObj = obj.TryGetMember("Return") as IGeneralObject;
            returnNode.SetAttribute("TypeName", returnObj.TryGetMember("TypeName") as string);
            returnNode.SetAttribute("Type", returnObj.TryGetMember("Type") as string);
            returnNode.SetAttribute("Id", returnObj.TryGetMember("Id").ToString());
            // Index must be set; both Init and LoadXml ensure that.
            returnNode.SetAttribute("Index", returnObj.TryGetMember("Index").ToString());
            controlInitNode.AppendChild(returnNode);

            // Each parameter is written twice, in the same order. The full element from
            // CreateParameterXML goes under DisplayInfo. A copy of its Id, Type, DefaultValue and
            // Trigger goes under ControlInit.
            ICollection<IGeneralObject> parameters = obj.TryGetMember("Parameters") as ICollection<IGeneralObject>;
            foreach (IGeneralObject param in parameters)
            {
                XmlElement paramNode = UtilsGeneric.CreateParameterXML(doc, param);
                XmlElement paramNodeInit = doc.CreateElement("Parameter");
                paramNodeInit.SetAttribute("Id", paramNode.Attributes["Id"].Value);
                paramNodeInit.SetAttribute("Type", paramNode.Attributes["Type"].Value);
                paramNodeInit.SetAttribute("DefaultValue", paramNode.Attributes["DefaultValue"].Value);
                paramNodeInit.SetAttribute("Trigger", paramNode.Attributes["Trigger"].Value);
                controlInitNode.AppendChild(paramNodeInit);
                displayNode.AppendChild(paramNode);
            }
            elementNode = elementNodeLocal;
        }

        /// <summary>
        /// Rebuilds the object from an ObjectElement shaped like GetXmlNode's output; every Id
        /// attribute must parse as a Guid.
        /// </summary>
        public static void LoadXml(IGeneralObject obj, XmlNode node, IGeneralObject editor)
        {
            XmlNode controlInitNode = node.SelectSingleNode("ControlInit");
            XmlNode displayNode = node.SelectSingleNode("DisplayInfo");

            obj.TrySetMember("Id", new Guid(node.Attributes["Id"].Value));
            obj.TrySetMember("Name", node.Attributes["Name"].Value);
            obj.TrySetMember("ControlType", node.Attributes["ControlType"].Value);
            obj.TrySetMember("Property", node.Attributes["Property"].Value);
            obj.TrySetMember("Function", controlInitNode.Attributes["Function"].Value);
            obj.TrySetMember("Type", controlInitNode.Attributes["Type"].Value);
            // An absent or empty OrgType leaves the member unset, so GetXmlNode will not write it
            // again.
            if (displayNode.Attributes["OrgType"] != null && displayNode.Attributes["OrgType"].Value != "")
            {
                obj.InitMember("OrgType", displayNode.Attributes["OrgType"].Value);
            }
            obj.TrySetMember("TypeName", displayNode.Attributes["TypeName"].Value);


            XmlNode returnNode = controlInitNode.SelectSingleNode("Return");
            IGeneralObject returnObj = new GeneralObject();
            // ClassGeneric and ProjectorGeneric are read from DisplayInfo, where GetXmlNode put
            // them.
            UtilsGeneric.LoadXmlGeneric(obj, displayNode, "ClassGeneric");
            UtilsGeneric.LoadXmlGeneric(obj, displayNode, "ProjectorGeneric");
            returnObj.InitMember("TypeName", returnNode.Attributes["TypeName"].Value);
            returnObj.InitMember("Type", returnNode.Attributes["Type"].Value);
            returnObj.InitMember("Id", new Guid(returnNode.Attributes["Id"].Value));
            if(returnNode.Attributes["Index"] != null)
            {
                // The Index is kept as the attribute string, not parsed to an int; a Return
                // without it is numbered below.
                returnObj.InitMember("Index", returnNode.Attributes["Index"].Value);
            }
            obj.TrySetMember("Return", returnObj);

            ObservableCollection<IGeneralObject> parameters = new ObservableCollection<IGeneralObject>();

            // Parameters are read from the full DisplayInfo form; the ControlInit copies are
            // ignored. The Object parameter written by GetXmlNode is among them, so it is restored
            // rather than recreated.
            XmlNodeList parameterNodes = displayNode.SelectNodes("Parameter");

            foreach (XmlNode parameterNode in parameterNodes)
            {
                UtilsGeneric.LoadParameter(parameters, parameterNode);
            }
            // Same numbering as Init: parameters without an Index get their list position, and the
            // Return gets the parameter count.
            for (int i = 0; i < parameters.Count; i++)
            {
                if (parameters[i].TryGetMember("Index") == null)
                {
                    parameters[i].InitMember("Index", i);
                }
            }
            if (returnObj.TryGetMember("Index") == null)
            {
                returnObj.InitMember("Index", parameters.Count);
            }
            obj.TrySetMember("Parameters", parameters);

        }
        /// <summary>
        /// Returns the first match, checking the object, then its Return, then each parameter in
        /// order, or null if none matches. Each Id is unboxed with a Guid cast, so a missing or
        /// non-Guid Id throws.
        /// </summary>
        public static void FindField(IGeneralObject obj, Guid id, out object result)
        {
            if((Guid)obj.TryGetMember("Id") == id)
            {
                result = obj;
                return;
            }
            IGeneralObject returnParam = obj.TryGetMember("Return") as IGeneralObject;
            if ((Guid)returnParam.TryGetMember("Id") == id)
            {
                result = returnParam;
                return;
            }
            ICollection<IGeneralObject> parameters = obj.TryGetMember("Parameters") as ICollection<IGeneralObject>;
            foreach(IGeneralObject param in parameters)
            {
                if((Guid)param.TryGetMember("Id") == id)
                {
                    result = param;
                    return;
                }
            }
            result = null;
        }
    }
    /// <summary>
    /// Follows the same life cycle as Method for a member called without an instance parameter. It
    /// adds no Object entry and takes the name as is. It also stores TypeName on the ObjectElement
    /// itself.
    /// </summary>
    public static class Projector
    {
        public static void Init(IGeneralObject obj, XmlNode controlNode, Object dropData, IGeneralObject editor)
        {
            XmlNode memberNode = dropData as XmlNode;
            // A stored Id is reused; otherwise a new Guid is made, and a malformed stored value
            // throws.
            if (memberNode.Attributes["Id"] == null)
            {
                obj.TrySetMember("Id", Guid.NewGuid());
            }
            else
            {
                obj.TrySetMember("Id", new Guid(memberNode.Attributes["Id"].Value));
            }
            obj.TrySetMember("Name", memberNode.Attributes["Name"].Value);
            obj.TrySetMember("ControlType", controlNode.Attributes["ControlType"].Value);
            obj.TrySetMember("Type", memberNode.ParentNode.Attributes["Type"].Value);
            obj.TrySetMember("TypeName", memberNode.ParentNode.Attributes["Name"].Value);
            // Without a Function attribute, the member's Name also serves as the function name.
            if (memberNode.Attributes["Function"] == null)
            {
                obj.TrySetMember("Function", memberNode.Attributes["Name"].Value);
            }
            else
            {
                obj.TrySetMember("Function", memberNode.Attributes["Function"].Value);
            }
                // Unlike Method.Init, the Return here gets no OrgType.
                XmlNode returnNode = memberNode.SelectSingleNode("Return");
            IGeneralObject returnObj = new GeneralObject();
            returnObj.InitMember("TypeName", returnNode.Attributes["TypeName"].Value);
            returnObj.InitMember("Type", returnNode.Attributes["Type"].Value);
            returnObj.InitMember("Id", Guid.NewGuid());
            obj.TrySetMember("Return", returnObj);
            // For a generic declaring type, TypeName is cut at the first '<', so "Dictionary<K,V>"
            // becomes "Dictionary". The name must contain '<': IndexOf returns -1 otherwise, and
            // Substring(0, -1) throws ArgumentOutOfRangeException. No OrgType is set on obj.
            if (memberNode.ParentNode.Attributes["Generic"].Value == "True")
            {
                string typeName = memberNode.ParentNode.Attributes["Name"].Value;
                typeName = typeName.Substring(0, typeName.IndexOf('<'));
                obj.TrySetMember("TypeName", typeName);
                 UtilsGeneric.InitGeneric(obj, memberNode.ParentNode, "ClassGeneric");
            }
            
            // Method-level generic parameters go under ProjectorGeneric, as in Method.Init.
            if (memberNode.Attributes["Generic"].Value == "True")
            {
                UtilsGeneric.InitGeneric(obj, memberNode, "ProjectorGeneric");
            }

            ObservableCollection<IGeneralObject> parameters = new ObservableCollection<IGeneralObject>();
            XmlNodeList parameterNodes = memberNode.SelectNodes("Parameter");
            foreach (XmlNode parameterNode in parameterNodes)
            {
                UtilsGeneric.CreateParameter(parameters, parameterNode);
            }
            // With no Object entry, the first declared parameter takes index 0, and with two
            // parameters the Return gets 2.
            for (int i = 0; i < parameters.Count; i++)
            {
                if (parameters[i].TryGetMember("Index") == null)
                {
                    parameters[i].InitMember("Index", i);
                }
            }
            if (returnObj.TryGetMember("Index") == null)
            {
                returnObj.InitMember("Index", parameters.Count);
            }
            obj.TrySetMember("Parameters", parameters);
        }
        /// <summary>
        /// Same layout as Method.GetXmlNode, except that TypeName goes on the ObjectElement rather
        /// than on DisplayInfo.
        /// </summary>
        public static void GetXmlNode(IGeneralObject obj, XmlDocument doc, out XmlNode elementNode, IGeneralObject editor)
        {
            UtilsGeneric.UpdateGenericTypeNames(obj);
            XmlElement elementNodeLocal = doc.CreateElement("ObjectElement");
            elementNodeLocal.SetAttribute("Id",obj.TryGetMember("Id").ToString());
            elementNodeLocal.SetAttribute("Name", obj.TryGetMember("Function") as string);
            elementNodeLocal.SetAttribute("TypeName", obj.TryGetMember("TypeName") as string);
            elementNodeLocal.SetAttribute("ControlType", obj.TryGetMember("ControlType").ToString());
            elementNodeLocal.SetAttribute("Property", obj.TryGetMember("Property").ToString());

            XmlElement controlInitNode = doc.CreateElement("ControlInit");
            elementNodeLocal.AppendChild(controlInitNode);

            XmlElement displayNode = doc.CreateElement("DisplayInfo");
            elementNodeLocal.AppendChild(displayNode);

            controlInitNode.SetAttribute("Type", obj.TryGetMember("Type") as string);
            controlInitNode.SetAttribute("Function", obj.TryGetMember("Function") as string);
            // Projector.Init never sets OrgType, so it is written only after LoadXml has read a
            // non-empty value.
            if (obj.TryGetMember("OrgType") != null)
            {
                displayNode.SetAttribute("OrgType", obj.TryGetMember("OrgType") as string);
            }
            UtilsGeneric.GetXmlGeneric(obj, displayNode, "ClassGeneric");
            UtilsGeneric.GetXmlGeneric(obj, displayNode, "ProjectorGeneric");

            XmlElement returnNode = doc.CreateElement("Return");
            IGeneralObject returnObj = obj.TryGetMember("Return") as IGeneralObject;
            returnNode.SetAttribute("TypeName", returnObj.TryGetMember("TypeName") as string);
            returnNode.SetAttribute("Type", returnObj.TryGetMember("Type") as string);
            returnNode.SetAttribute("Id", returnObj.TryGetMember("Id").ToString());
            returnNode.SetAttribute("Index", returnObj.TryGetMember("Index").ToString());
            controlInitNode.AppendChild(returnNode);

            // Each parameter again goes to DisplayInfo in full and to ControlInit as an Id, Type,
            // DefaultValue and Trigger entry.
            ICollection<IGeneralObject> parameters = obj.TryGetMember("Parameters") as ICollection<IGeneralObject>;
            foreach (IGeneralObject param in parameters)
            {
                XmlElement paramNode = UtilsGeneric.CreateParameterXML(doc,param);
                XmlElement paramNodeInit = doc.CreateElement("Parameter");
                paramNodeInit.SetAttribute("Id", paramNode.Attributes["Id"].Value);
                paramNodeInit.SetAttribute("Type", paramNode.Attributes["Type"].Value);
                paramNodeInit.SetAttribute("DefaultValue",paramNode.Attributes["DefaultValue"].Value);
                paramNodeInit.SetAttribute("Trigger", paramNode.Attributes["Trigger"].Value);
                controlInitNode.AppendChild(paramNodeInit);
                displayNode.AppendChild(paramNode);
            }
            elementNode = elementNodeLocal;
        }
        /// <summary>
        /// Reads the layout written by GetXmlNode above. TypeName is optional on the element; if it
        /// is absent, that member of obj is left untouched.
        /// </summary>
        public static void LoadXml(IGeneralObject obj, XmlNode node, IGeneralObject editor)
        {
            XmlNode controlInitNode = node.SelectSingleNode("ControlInit");
            XmlNode displayNode = node.SelectSingleNode("DisplayInfo");

            obj.TrySetMember("Id", new Guid(node.Attributes["Id"].Value));
            obj.TrySetMember("Name", node.Attributes["Name"].Value);
            if (node.Attributes["TypeName"] != null)
            {
                obj.TrySetMember("TypeName", node.Attributes["TypeName"].Value);
            }
            obj.TrySetMember("ControlType", node.Attributes["ControlType"].Value);
            obj.TrySetMember("Property", node.Attributes["Property"].Value);
            obj.TrySetMember("Function", controlInitNode.Attributes["Function"].Value);
            obj.TrySetMember("Type", controlInitNode.Attributes["Type"].Value);
            if (displayNode.Attributes["OrgType"] != null && displayNode.Attributes["OrgType"].Value != "")
            {
                obj.InitMember("OrgType", displayNode.Attributes["OrgType"].Value);
            }

            XmlNode returnNode = controlInitNode.SelectSingleNode("Return");
            IGeneralObject returnObj = new GeneralObject();
            UtilsGeneric.LoadXmlGeneric(obj, displayNode, "ClassGeneric");
            UtilsGeneric.LoadXmlGeneric(obj, displayNode, "ProjectorGeneric");
            returnObj.InitMember("TypeName", returnNode.Attributes["TypeName"].Value);
            returnObj.InitMember("Type", returnNode.Attributes["Type"].Value);
            returnObj.InitMember("Id", new Guid(returnNode.Attributes["Id"].Value));
            // As in Method.LoadXml, a stored Index stays a string and a missing one is numbered
            // below.
            if (returnNode.Attributes["Index"] != null)
            {
                returnObj.InitMember("Index", returnNode.Attributes["Index"].Value);
            }
            obj.TrySetMember("Return", returnObj);

            ObservableCollection<IGeneralObject> parameters = new ObservableCollection<IGeneralObject>();

            // Only the full DisplayInfo parameter elements are read back; the ControlInit entries
            // are ignored.
            XmlNodeList parameterNodes = displayNode.SelectNodes("Parameter");

            foreach (XmlNode parameterNode in parameterNodes)
            {
                UtilsGeneric.LoadParameter(parameters, parameterNode);
            }
            for (int i = 0; i < parameters.Count; i++)
            {
                if (parameters[i].TryGetMember("Index") == null)
                {
                    parameters[i].InitMember("Index", i);
                }
            }
            if (returnObj.TryGetMember("Index") == null)
            {
                returnObj.InitMember("Index", parameters.Count);
            }
            obj.TrySetMember("Parameters", parameters);

        }
        /// <summary>
        /// Same lookup order as Method.FindField: the object, then Return, then each parameter,
        /// else null; every Id must be a Guid for the cast.
        /// </summary>
        public static void FindField(IGeneralObject obj, Guid id, out object result)
        {
            if ((Guid)obj.TryGetMember("Id") == id)
            {
                result = obj;
                return;
            }
            IGeneralObject returnParam = obj.TryGetMember("Return") as IGeneralObject;
            if ((Guid)returnParam.TryGetMember("Id") == id)
            {
                result = returnParam;
                return;
            }
            ICollection<IGeneralObject> parameters = obj.TryGetMember("Parameters") as ICollection<IGeneralObject>;
            foreach (IGeneralObject param in parameters)
            {
                if ((Guid)param.TryGetMember("Id") == id)
                {
                    result = param;
                    return;
                }
            }
            result = null;
        }
    }
}
