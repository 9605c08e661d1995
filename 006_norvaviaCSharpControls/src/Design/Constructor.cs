/*
 * Design-time helpers that build, save, reload and search the editor object describing one
 * function node of a class. Init fills it from a dropped node whose parent describes the class,
 * and GetXmlNode writes it to an ObjectElement with ControlInit and DisplayInfo children. LoadXml
 * reads such an element back, and FindField locates the object, its TrigerData or a parameter by
 * Id. All state lives in IGeneralObject members, chiefly Id, Name, Type, TypeName, Function,
 * TrigerData, Index and Parameters.
 */
using norvavia.LIB;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

namespace norvavia.CSharp.Controls.Design
{
    public static class Constructor
    {
        /// <summary>
        /// dropData must be an XmlNode whose parent carries Name, Type and Generic; the node's Id
        /// is reused when present, otherwise a new Guid is made.
        /// </summary>
        public static void Init(IGeneralObject obj, XmlNode controlNode, object dropData, IGeneralObject editor)
        {
            editor.TryGetMember("ItemCollection");
            XmlNode node = dropData as XmlNode;
            if (node.Attributes["Id"] == null)
                obj.TrySetMember("Id", Guid.NewGuid());
            else
                obj.TrySetMember("Id", new Guid(node.Attributes["Id"].Value));
            string iName = node.ParentNode.Attributes["Name"].Value;
            // For a generic class the Name is cut at its first '<', e.g. "List<T>" becomes "List",
            // and that short form is also used as TypeName.
            if (node.ParentNode.Attributes["Generic"].Value == "True")
            {
                iName = iName.Substring(0, iName.IndexOf('<'));
            }
            obj.TrySetMember("Name", iName);
            obj.TrySetMember("ControlType", controlNode.Attributes["ControlType"].Value);
            // TrigerData holds only a fresh Id, which GetXmlNode later writes as TriggerId.
            IGeneralObject trigerData = new GeneralObject();
            trigerData.InitMember("Id", Guid.NewGuid());
            obj.TrySetMember("TrigerData", trigerData);


            obj.TrySetMember("Type",node.ParentNode.Attributes["Type"].Value);
            if (node.ParentNode.Attributes["Generic"].Value == "True")
            {
                obj.TrySetMember("TypeName", iName);
            }
            else
            {
                obj.TrySetMember("TypeName", node.ParentNode.Attributes["Name"].Value);
            }
            // Function falls back to the node's Name when no Function attribute is given.
            if (node.Attributes["Function"] == null)
            {
                obj.TrySetMember("Function", node.Attributes["Name"].Value);
            }
            else
            {
                obj.TrySetMember("Function", node.Attributes["Function"].Value);
            }


            #region Generics
            // Class generics come from the parent node and projector generics from the function
            // node itself; OrgType is derived from the class generics and the parent's Type.
            if (node.ParentNode.Attributes["Generic"].Value == "True")
            {
                UtilsGeneric.InitGeneric(obj, node.ParentNode, "ClassGeneric");
                obj.InitMember("OrgType", UtilsGeneric.GetOrgType(obj.TryGetMember("ClassGeneric") as ObservableCollection<IGeneralObject>, node.ParentNode.Attributes["Type"].Value));
            }
            if (node.Attributes["Generic"].Value == "True")
            {
                UtilsGeneric.InitGeneric(obj, node, "ProjectorGeneric");

            }
            #endregion Generics
            #region Parameters
            ObservableCollection<IGeneralObject> objParameters = new ObservableCollection<IGeneralObject>();

            var parametersList = node.SelectNodes("Parameter");
            foreach (XmlNode item in parametersList)
            {
                UtilsGeneric.CreateParameter(objParameters, item);
            }
            obj.TrySetMember("Parameters", objParameters);
            // Parameters without an Index get their position; the object's own Index, if unset,
            // becomes the parameter count, e.g. three parameters give 3.
            for (int i = 0; i < objParameters.Count; i++)
            {
                if (objParameters[i].TryGetMember("Index") == null)
                    objParameters[i].InitMember("Index", i);
            }
            if (obj.TryGetMember("Index") == null)
                obj.InitMember("Index", objParameters.Count);

            #endregion Parameters
        }

        public static void GetXmlNode(IGeneralObject obj, XmlDocument doc, out XmlNode elementNode, IGeneralObject editor)
        {
            UtilsGeneric.UpdateGenericTypeNames(obj);
            // ControlType, Property and Index are written with ToString, so they must be set
            // before saving.
            XmlElement node = doc.CreateElement("ObjectElement");
            node.SetAttribute("Id", obj.TryGetMember("Id").ToString());
            node.SetAttribute("Name", obj.TryGetMember("Name") as string);
            node.SetAttribute("ControlType", obj.TryGetMember("ControlType").ToString());
            node.SetAttribute("Property", obj.TryGetMember("Property").ToString());
            node.SetAttribute("Index", obj.TryGetMember("Index").ToString());
            XmlElement controlInit = doc.CreateElement("ControlInit");
            node.AppendChild(controlInit);
            XmlElement displayInfo = doc.CreateElement("DisplayInfo");
            node.AppendChild(displayInfo);

            controlInit.SetAttribute("Type", obj.TryGetMember("Type") as string);
            controlInit.SetAttribute("Function", obj.TryGetMember("Function") as string);
            IGeneralObject trigerData = obj.TryGetMember("TrigerData") as IGeneralObject;
            // The TrigerData Id is stored as TriggerId, the attribute LoadXml reads back.
            controlInit.SetAttribute("TriggerId", trigerData.TryGetMember("Id").ToString());
            if (obj.TryGetMember("OrgType") != null)
                displayInfo.SetAttribute("OrgType", obj.TryGetMember("OrgType") as string);
            displayInfo.SetAttribute("TypeName", obj.TryGetMember("TypeName") as string);
            #region Generics

            UtilsGeneric.GetXmlGeneric(obj, displayInfo, "ClassGeneric");
            UtilsGeneric.GetXmlGeneric(obj, displayInfo, "ProjectorGeneric");
            #endregion Generics
            #region Parameters
            ICollection<IGeneralObject> objParameters = obj.TryGetMember("Parameters") as ICollection<IGeneralObject>;
            // Each parameter is written twice: the full element from CreateParameterXML goes into
            // DisplayInfo, and a reduced copy with only Id, Type, DefaultValue and Trigger goes
            // into ControlInit.
            foreach (var item in objParameters)
            {
                XmlElement itemParameter = UtilsGeneric.CreateParameterXML(doc, item);

                XmlElement parameter = doc.CreateElement("Parameter");
                parameter.SetAttribute("Id", itemParameter.Attributes["Id"].Value);
                parameter.SetAttribute("Type", itemParameter.Attributes["Type"].Value);
                parameter.SetAttribute("DefaultValue", itemParameter.Attributes["DefaultValue"].Value);
                parameter.SetAttribute("Trigger", itemParameter.Attributes["Trigger"].Value);
                controlInit.AppendChild(parameter);
                displayInfo.AppendChild(itemParameter);
            }
            #endregion Parameters

            elementNode = node;
        }

        /// <summary>
        /// Reverses GetXmlNode. The node needs ControlInit and DisplayInfo children and the Id,
        /// Name, ControlType and Property attributes; Index is optional.
        /// </summary>
        public static void LoadXml(IGeneralObject obj, XmlNode node, IGeneralObject editor)
        {
            XmlNode controlInit = node.SelectSingleNode("ControlInit");
            XmlNode displayInfo = node.SelectSingleNode("DisplayInfo");
            obj.TrySetMember("Id", new Guid(node.Attributes["Id"].Value));
            obj.TrySetMember("Name", node.Attributes["Name"].Value);
            obj.TrySetMember("ControlType", node.Attributes["ControlType"].Value);
            obj.TrySetMember("Property", node.Attributes["Property"].Value);
            // Index keeps the attribute text as a string here, whereas Init stores an int.
            if (node.Attributes["Index"] != null)
                obj.InitMember("Index", node.Attributes["Index"].Value);
            obj.TrySetMember("Function", controlInit.Attributes["Function"].Value);

            obj.TrySetMember("Type", controlInit.Attributes["Type"].Value);
            IGeneralObject trigerData = new GeneralObject();
            trigerData.InitMember("Id", new Guid(controlInit.Attributes["TriggerId"].Value));
            obj.TrySetMember("TrigerData", trigerData);

            // An empty OrgType is treated as absent.
            if (displayInfo.Attributes["OrgType"] != null && displayInfo.Attributes["OrgType"].Value != "")
                obj.InitMember("OrgType", displayInfo.Attributes["OrgType"].Value);
            obj.TrySetMember("TypeName", displayInfo.Attributes["TypeName"].Value);
            #region Generics
            UtilsGeneric.LoadXmlGeneric(obj, displayInfo, "ClassGeneric");
            UtilsGeneric.LoadXmlGeneric(obj, displayInfo, "ProjectorGeneric");
            #endregion Generics

            #region Parameters
            ObservableCollection<IGeneralObject> objParameters = new ObservableCollection<IGeneralObject>();

            // Parameters are read only from DisplayInfo; the reduced copies in ControlInit are not
            // used.
            var parametersList = displayInfo.SelectNodes("Parameter");
            foreach (XmlNode item in parametersList)
            {
                UtilsGeneric.LoadParameter(objParameters, item);
            }
            for (int i = 0; i < objParameters.Count; i++)
            {
                if (objParameters[i].TryGetMember("Index") == null)
                    objParameters[i].InitMember("Index", i);
            }
            if (obj.TryGetMember("Index") == null)
                obj.InitMember("Index", objParameters.Count);
            obj.TrySetMember("Parameters", objParameters);
            #endregion Parameters

        }


        /// <summary>
        /// Checks the object's Id, then TrigerData's, then each parameter in order; the first match
        /// wins, and result is null when nothing matches.
        /// </summary>
        public static void FindField(IGeneralObject obj, Guid id, out object result)
        {
            if ((Guid)obj.TryGetMember("Id") == id)
            {
                result = obj;
                return;
            }
            IGeneralObject trigerData = obj.TryGetMember("TrigerData") as IGeneralObject;
            if ((Guid)trigerData.TryGetMember("Id") == id)
            {
                result = trigerData;
                return;
            }
            ICollection<IGeneralObject> objParameters = obj.TryGetMember("Parameters") as ICollection<IGeneralObject>;
            foreach (var item in objParameters)
            {
                if ((Guid)item.TryGetMember("Id") == id)
                {
                    result = item;
                    return;
                }
            }

            result = null;
        }

    }
}
