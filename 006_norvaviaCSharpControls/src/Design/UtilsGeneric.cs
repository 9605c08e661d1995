/*
 * Converts schema tree nodes dropped onto a designer into type descriptions stored in
 * IGeneralObject members, and keeps those descriptions current as generic arguments change. The
 * drop methods read the XmlNode behind the dragged DesignItem. LoadGenericType, CreateParameter
 * and LoadParameterType build up to four strings per type: a concrete Type, a display TypeName,
 * and the templates OrgType and OrgTypeName, in which open generic parameters appear as {T} and
 * [T]. UpdateGenericTypeNames later maps each generic Name to its chosen concrete argument and
 * substitutes it into the placeholders of the object and its parameters. The Xml methods save and
 * reload parameters and generic argument trees, each save method writing the attribute names its
 * load method reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows;
using System.Collections.ObjectModel;
using norvavia.LIB;
using norvavia.LIB.Class;
using norvavia.LIB.UI;

namespace norvavia.CSharp.Controls.Design
{
    /// <summary>
    /// Common Utils for generic type controls
    /// </summary>
    public class UtilsGeneric
    {
        /// <summary>
        /// Set the type, typelongname and generic types according to the xml-node of the treeview dropped into the viewer 
        /// </summary>
        /// <param name="dragEvent">event with the drop tree node</param>
        /// <param name="SchemaId">generic id schema</param>
        /// <param name="typeName">output typeName</param>
        /// <param name="type">output type</param>
        /// <param name="typeShort">output: type without version information</param>
        /// <param name="generics">output: Generic types </param>
        public static void SetType(object dragEvent, Guid SchemaId, out string typeName, out string type, out string typeShort, ObservableCollection<IGeneralObject> generics)
        {
            // dragEvent is expected to be an object array whose second element is the
            // DragEventArgs, and the dragged DesignItem's DataContext supplies the schema XmlNode
            // that describes the dropped type.
            object[] param = dragEvent as object[];
            DragEventArgs e = param[1] as DragEventArgs;
            DesignItem s = e.Data.GetData(typeof(DesignItem)) as DesignItem;
            XmlNode node = (s as FrameworkElement).DataContext as XmlNode;
            // The caller's collection is emptied and refilled with one entry per ClassGeneric
            // child of the node. Each entry is bound to the schema document fetched once for
            // SchemaId, and gets a fresh Id and the child's TypeName.
            generics.Clear();
            XmlDocument doc = BroadcastService.GetFirstReply("AddOn.GetSchemaById", SchemaId) as XmlDocument;
            foreach (XmlNode childNode in node.SelectNodes("ClassGeneric"))
            {
                IGeneralObject initObj = new GeneralObject(doc);
                initObj.TrySetMember("Id", Guid.NewGuid());
                initObj.TrySetMember("TypeName", childNode.Attributes["TypeName"].Value);
                generics.Add(initObj);
            }
            // With generic arguments present, the display name loses its argument list, so Name
            // "List<T>" becomes "List". Such a Name must therefore contain '<', because Substring
            // cuts at its index.
            if (generics.Count > 0)
            {
                typeName = node.Attributes["Name"].Value;
                typeName = typeName.Substring(0, typeName.IndexOf('<'));
            }
            else
            {
                typeName = node.Attributes["Name"].Value;
            }
            type = node.Attributes["Type"].Value;
            // typeShort keeps only the first two comma-separated parts, the type name and the
            // assembly name. For example, "System.Int32, mscorlib, Version=..." gives
            // "System.Int32, mscorlib", and the leading space of the second part is kept.
            string[] params1 = node.Attributes["Type"].Value.Split(',');
            if (params1.Length > 1)
            {
                typeShort = params1[0] + "," + params1[1];
            }
            else
            {
                typeShort = params1[0];
            }
        }

        /// <summary>
        /// Get the original generic type from the dropped type including the generic types
        /// </summary>
        /// <param name="generics">generic types</param>
        /// <param name="type">target type with generic parameters</param>
        /// <returns>type with generic formatting parameters</returns>
        public static string GetOrgType(ObservableCollection<IGeneralObject> generics, string type)
        {
            // Builds the OrgType template that UpdateGenericTypeNames fills in. Each generic's
            // TypeName becomes a {name} placeholder inside the bracketed argument list, and the
            // assembly parts after the first comma are rejoined unchanged. With Type "List`1,
            // mscorlib" and generics T and U, the result is "List`1[[{T}], [{U}]], mscorlib".
            string[] pp = type.Split(',');
            StringBuilder sb = new StringBuilder();
            sb.Append(pp[0] + "[");
            bool first = true;
            foreach (IGeneralObject genericType in generics)
            {
                if (!first)
                {
                    sb.Append(", ");
                }
                first = false;
                sb.Append("[{" + genericType.TryGetMember("TypeName") + "}]");
            }
            sb.Append("]");
            pp[0] = sb.ToString();
            return string.Join(",", pp);
        }

        /// <summary>
        /// Get the original generic type from the dropped type including the generic type names
        /// </summary>
        /// <param name="generics">generic types</param>
        /// <param name="typeName">target type with generic parameters</param>
        /// <returns>type with generic formatting parameters</returns>
        public static string GetOrgTypeName(ObservableCollection<IGeneralObject> generics, string typeName)
        {
            // Builds the matching OrgTypeName template with [name] placeholders, which
            // GetAssemblyQualifiedNameName later replaces. For example, "List" with generic T
            // gives "List<[T]>", and an empty collection yields "List<>".
            StringBuilder sb = new StringBuilder();
            sb.Append(typeName + "<");
            bool first = true;
            foreach (IGeneralObject genericType in generics)
            {
                if (!first)
                {
                    sb.Append((", "));
                }
                first = false;
                sb.Append("[" + genericType.TryGetMember("TypeName") + "]");
            }
            sb.Append(">");
            return sb.ToString();
        }

        #region Update Generic Control

        /// <summary>
        /// Create xml node for parameter serializing
        /// </summary>
        /// <param name="doc">xml schema document</param>
        /// <param name="parameter">parameter to create node for</param>
        /// <returns></returns>
        public static XmlElement CreateParameterXML(XmlDocument doc, IGeneralObject parameter)
        {
            // Writes the attributes that LoadParameter reads back. OrgTypeName and OrgType are
            // written only when set, and ByRef only when true. Id, Trigger and Out are converted
            // with ToString and so must be set; booleans become "True" or "False", which
            // LoadParameter compares against "True".
            XmlElement paramNode = doc.CreateElement("Parameter");
            paramNode.SetAttribute("Name", parameter.TryGetMember("Name") as string);
            paramNode.SetAttribute("TypeName", parameter.TryGetMember("TypeName") as string);
            if (parameter.TryGetMember("Index") != null)
            {
                // Index is written with ToString, and LoadParameter restores it as a string.
                paramNode.SetAttribute("Index", parameter.TryGetMember("Index").ToString());
            }
            if (parameter.TryGetMember("OrgTypeName") != null)
            {
                paramNode.SetAttribute("OrgTypeName", parameter.TryGetMember("OrgTypeName") as string);
            }
            paramNode.SetAttribute("Type", parameter.TryGetMember("Type") as string);
            if (parameter.TryGetMember("OrgType") != null)
            {
                paramNode.SetAttribute("OrgType", parameter.TryGetMember("OrgType") as string);
            }
            if (parameter.TryGetMember("ByRef") != null && (bool)parameter.TryGetMember("ByRef"))
            {
                paramNode.SetAttribute("ByRef", "True");
            }
            paramNode.SetAttribute("Id", parameter.TryGetMember("Id").ToString());
            paramNode.SetAttribute("DefaultValue", parameter.TryGetMember("DefaultValue") as string);
            paramNode.SetAttribute("Trigger", parameter.TryGetMember("Trigger").ToString());
            paramNode.SetAttribute("Out", parameter.TryGetMember("Out").ToString());
            return paramNode;
        }

        /// <summary>
        /// Load parameter from xml node
        /// </summary>
        /// <param name="parameteres">output parameter list</param>
        /// <param name="parameterNode">xml parameter node to load</param>
        public static void LoadParameter(ObservableCollection<IGeneralObject> parameteres, XmlNode parameterNode)
        {
            // Rebuilds a parameter from an element written by CreateParameterXML and appends it to
            // the list. Name, Type, TypeName, Id, Trigger, DefaultValue and Out must all be
            // present, and Id must parse as a Guid.
            IGeneralObject parameter = new GeneralObject() as IGeneralObject;
            parameter.InitMember("Name", parameterNode.Attributes["Name"].Value);
            parameter.InitMember("Type", parameterNode.Attributes["Type"].Value);
            if (parameterNode.Attributes["Index"] != null)
            {
                parameter.InitMember("Index", parameterNode.Attributes["Index"].Value);
            }
            // An empty OrgType or OrgTypeName is treated like a missing one, so the member stays
            // unset and UpdateGenericTypeNames skips substitution for that parameter.
            if (parameterNode.Attributes["OrgType"] != null && parameterNode.Attributes["OrgType"].Value != "")
            {
                parameter.InitMember("OrgType", parameterNode.Attributes["OrgType"].Value);
            }
            parameter.InitMember("TypeName", parameterNode.Attributes["TypeName"].Value);
            if (parameterNode.Attributes["OrgTypeName"] != null && parameterNode.Attributes["OrgTypeName"].Value != "")
            {
                parameter.InitMember("OrgTypeName", parameterNode.Attributes["OrgTypeName"].Value);
            }
            // ByRef is set only for the exact text "True"; otherwise the member stays unset, and
            // every reader of ByRef checks for null before casting.
            if (parameterNode.Attributes["ByRef"] != null && parameterNode.Attributes["ByRef"].Value == "True")
            {
                parameter.InitMember("ByRef", true);
            }
            parameter.InitMember("Id", new Guid(parameterNode.Attributes["Id"].Value));
            parameter.InitMember("Trigger", parameterNode.Attributes["Trigger"].Value.Equals("True") ? true : false);
            parameter.InitMember("DefaultValue", parameterNode.Attributes["DefaultValue"].Value);
            parameter.InitMember("Out", parameterNode.Attributes["Out"].Value.Equals("True") ? true : false);
            parameteres.Add(parameter);
        }

        /// <summary>
        /// Create parameter from xml schmema node
        /// </summary>
        /// <param name="parameteres">output: parameter list</param>
        /// <param name="parameterNode">xml schema parameter node</param>
        public static void CreateParameter(ObservableCollection<IGeneralObject> parameteres, XmlNode parameterNode)
        {
            // Builds a new parameter from a schema node with a fresh Id, Trigger false and an
            // empty DefaultValue. It then picks one of three cases from the node's flags before
            // appending the parameter.
            IGeneralObject parameter = new GeneralObject() as IGeneralObject;
            parameter.InitMember("Name", parameterNode.Attributes["Name"].Value);
            parameter.InitMember("TypeName", parameterNode.Attributes["TypeName"].Value);
            parameter.InitMember("Type", parameterNode.Attributes["Type"].Value);
            parameter.InitMember("Id", Guid.NewGuid());
            parameter.InitMember("Trigger", false);
            parameter.InitMember("DefaultValue", "");
            parameter.InitMember("Out", parameterNode.Attributes["Out"].Value.Equals("True") ? true : false);
            // A constructed generic type is handed to LoadParameterType, which sets Type and
            // TypeName again from the node's nested ClassGeneric children.
            if (parameterNode.Attributes["GenericType"] != null && parameterNode.Attributes["GenericType"].Value == "True")
            {
                LoadParameterType(parameter, parameterNode);
            }
            else if (parameterNode.Attributes["GenericParameter"] != null && parameterNode.Attributes["GenericParameter"].Value == "True")
            {
                // An open generic parameter gets placeholders instead of a concrete type. A by-ref
                // schema TypeName "T&" gives TypeName "[T]&", OrgTypeName "[T]" and OrgType "{T}".
                // The '&' is trimmed so the templates hold only the name, and
                // UpdateGenericTypeNames adds it back after substitution.
                string name = parameterNode.Attributes["TypeName"].Value;
                if (parameterNode.Attributes["ByRef"] != null && parameterNode.Attributes["ByRef"].Value == "True")
                {
                    parameter.InitMember("ByRef", true);
                    name = name.TrimEnd('&');
                    parameter.InitMember("TypeName", "[" + name + "]&");
                }
                else
                {
                    parameter.InitMember("TypeName", "[" + name + "]");
                }
                parameter.InitMember("OrgTypeName", "[" + name + "]");
                parameter.InitMember("OrgType", "{" + name + "}");
            }
            else if(parameterNode.Attributes["ByRef"] != null && parameterNode.Attributes["ByRef"].Value == "True")
            {
                // A plain by-ref type marks only the type-name part, so "System.Int32, mscorlib"
                // becomes "System.Int32&, mscorlib".
                string[] pp = parameterNode.Attributes["Type"].Value.Split(',');
                pp[0] = pp[0] + "&";
                parameter.InitMember("Type", string.Join(",", pp));
            }
            parameteres.Add(parameter);
        }

        /// <summary>
        /// Load parameter type information from xml schema node.
        /// </summary>
        /// <param name="parameter">output parameter</param>
        /// <param name="parameterNode">parameter schema node</param>
        public static void LoadParameterType(IGeneralObject parameter, XmlNode parameterNode)
        {
            string type;
            string typeName;
            string orgType;
            
            // In the generic case the OrgType and OrgTypeName templates are kept and ByRef is only
            // recorded, because the '&' is added when UpdateGenericTypeNames substitutes concrete
            // types. A type with no open parameter is final, so its by-ref marker is written into
            // Type and TypeName here.
            bool isGeneric = LoadGenericType(parameterNode, out type, out typeName, out orgType);
            parameter.InitMember("Type", type);
            parameter.InitMember("TypeName", typeName);
            if (isGeneric)
            {
                parameter.InitMember("OrgType", orgType);
                parameter.InitMember("OrgTypeName", typeName);
                if (parameterNode.Attributes["ByRef"] != null && parameterNode.Attributes["ByRef"].Value == "True")
                {
                    parameter.InitMember("ByRef", true);
                }
            }
            else 
            {                
                if (parameterNode.Attributes["ByRef"] != null && parameterNode.Attributes["ByRef"].Value == "True")
                {
                    string[] pp = type.Split(',');
                    pp[pp.Length - 5] = pp[pp.Length - 5] + "&";
                    parameter.TrySetMember("Type", string.Join(",", pp));
                    parameter.TrySetMember("TypeName", typeName + "&");
                }
            }
        }

        /// <summary>
        /// Load generic type from parameter node
        /// </summary>
        /// <param name="parameterNode">parameter node from schema</param>
        /// <param name="type">output: type</param>
        /// <param name="typeName">output: typeName</param>
        /// <param name="orgType">output: orgType</param>
        /// <returns>tru if it is a generic type</returns>
        public static bool LoadGenericType(XmlNode parameterNode, out string type, out string typeName, out string orgType)
        {
            // Recursively builds three strings from a schema node and its ClassGeneric children,
            // each using the node's Type as the outer name with its assembly parts appended at the
            // end. It returns true when any descendant is an open generic parameter, which tells
            // callers that the strings still hold placeholders.
            bool isGeneric = false;
            StringBuilder sbType = new StringBuilder();
            StringBuilder sbOrgType = new StringBuilder();
            StringBuilder sbTypeName = new StringBuilder();
            string[] pp = parameterNode.Attributes["Type"].Value.Split(',');
            bool first = true;
            sbType.Append(pp[0] + "[");
            sbOrgType.Append(pp[0] + "[");

            // An argument list already on TypeName is cut off before the new one is built, so
            // "List<T>" restarts as "List<". A name without '<' is used whole.
            string name = parameterNode.Attributes["TypeName"].Value;
            int index = name.IndexOf('<');
            if (index > 0)
            {
                name = name.Substring(0, index);
            }

            sbTypeName.Append(name + "<");
            foreach (XmlNode childNode in parameterNode.SelectNodes("ClassGeneric"))
            {
                string ctype; 
                string corgType;
                string ctypeName;

                // Type arguments are separated by "," in Type but by ", " in OrgType and TypeName.
                if (!first)
                {
                    sbType.Append(",");
                    sbOrgType.Append(", ");
                    sbTypeName.Append(", ");
                }
                first = false;
                // Nested constructed types recurse and are wrapped in brackets. Open parameters
                // become [T] in Type and TypeName and [{T}] in OrgType, while concrete arguments
                // use their own assembly-qualified Type.
                if (childNode.Attributes["GenericType"] != null && childNode.Attributes["GenericType"].Value == "True")
                {
                    if (LoadGenericType(childNode, out ctype, out ctypeName, out corgType))
                    {
                        isGeneric = true;
                    }
                    sbType.Append("[" + ctype + "]");
                    sbOrgType.Append("[" + corgType + "]");
                    sbTypeName.Append(ctypeName);
                }
                else if(childNode.Attributes["GenericParameter"] != null && childNode.Attributes["GenericParameter"].Value == "True")
                {
                    isGeneric = true;
                    sbType.Append("[" + childNode.Attributes["TypeName"].Value + "]");
                    sbOrgType.Append("[{" + childNode.Attributes["TypeName"].Value + "}]");
                    sbTypeName.Append("[" + childNode.Attributes["TypeName"].Value + "]");
                }
                else
                {
                    sbType.Append("[" + childNode.Attributes["Type"].Value + "]");
                    sbOrgType.Append("[" + childNode.Attributes["Type"].Value + "]");
                    sbTypeName.Append(childNode.Attributes["TypeName"].Value);
                }
            }
            sbType.Append("]");
            sbOrgType.Append("]");
            sbTypeName.Append( ">");
            // Example: for Type "List`1, mscorlib", TypeName "List<T>" and one GenericParameter
            // child "T", the results are Type "List`1[[T]], mscorlib", OrgType "List`1[[{T}]],
            // mscorlib" and TypeName "List<[T]>", returning true. With a concrete child of Type
            // "System.Int32, mscorlib" and TypeName "Int32", the results are
            // "List`1[[System.Int32, mscorlib]], mscorlib" and "List<Int32>", returning false.
            for (int i = 1; i < pp.Length; i++)
            {
                sbType.Append("," + pp[i]);
                sbOrgType.Append("," + pp[i]);
            }
            type = sbType.ToString();
            typeName = sbTypeName.ToString();
            orgType = sbOrgType.ToString();
            return isGeneric;
        }


        #endregion

        /// <summary>
        /// Check whether the dropped tree node has one of the given node names
        /// </summary>
        /// <param name="dragEvent">event with the drop tree node</param>
        /// <param name="checkType">allowed node names, separated by ';'</param>
        /// <returns>true if the dropped node name matches</returns>
        public static bool CheckDropDataType(object dragEvent, string checkType)
        {
            // checkType lists accepted XML element names separated by ';'. With "Class;Struct", a
            // dropped node named Class matches and one named Method does not. Matching is exact
            // and case-sensitive, and a DataContext that isn't an XmlNode yields false.
            object[] param = dragEvent as object[];
            DragEventArgs e = param[1] as DragEventArgs;
            DesignItem s = e.Data.GetData(typeof(DesignItem)) as DesignItem;
            if ((s as FrameworkElement).DataContext is XmlNode)
            {
                string[] types = checkType.Split(';');
                XmlNode node = (s as FrameworkElement).DataContext as XmlNode;
                string dropType = node.Name;
                return types.Any(t => dropType == t);
            }
            return false;
        }

        /// <summary>
        /// Update generic types
        /// </summary>
        /// <param name="obj">Generic method object to update</param>
        public static void UpdateGenericTypeNames(IGeneralObject obj)
        {
            // Two maps keyed by generic Name. names holds assembly-qualified types for the {name}
            // placeholders in OrgType, and typeNames holds display names for the [name]
            // placeholders in OrgTypeName.
            Dictionary<string, string> names = new Dictionary<string, string>();
            Dictionary<string, string> typeNames = new Dictionary<string, string>();
            ObservableCollection<IGeneralObject> generics = obj.TryGetMember("ClassGeneric") as ObservableCollection<IGeneralObject>;
            if (generics != null && generics.Count > 0)
            {
                foreach (IGeneralObject genericObj in generics)
                {
                    names[genericObj.TryGetMember("Name") as string] = GetGenericType(genericObj);
                    typeNames[genericObj.TryGetMember("Name") as string] = GetGenericTypeName(genericObj);
                }
            }
            // ProjectorGeneric entries are added after the ClassGeneric ones, so when both share a
            // Name, the ProjectorGeneric value is the one kept.
            ObservableCollection<IGeneralObject> pGenerics = obj.TryGetMember("ProjectorGeneric") as ObservableCollection<IGeneralObject>;
            if (pGenerics != null && pGenerics.Count > 0)
            {
                foreach (IGeneralObject genericObj in pGenerics)
                {
                    names[genericObj.TryGetMember("Name") as string] = GetGenericType(genericObj);
                    typeNames[genericObj.TryGetMember("Name") as string] = GetGenericTypeName(genericObj);
                }
            }
            // Example: with ClassGeneric T set to Type "System.Int32, mscorlib" and TypeName
            // "Int32", OrgType "List`1[[{T}]], mscorlib" yields Type "List`1[[System.Int32,
            // mscorlib]], mscorlib". OrgTypeName "List<[T]>" yields TypeName "List<Int32>". Type
            // is written only when it differs, while TypeName is always written.
            string orgType = obj.TryGetMember("OrgType") as string;
            if (orgType != null && orgType != "")
            {
                string newType = GetAssemblyQualifiedName(orgType, names);
                if (obj.TryGetMember("Type") as string != newType)
                {
                    obj.TrySetMember("Type", newType);
                }
            }
            string orgTypeName = obj.TryGetMember("OrgTypeName") as string;
            if (orgTypeName != null)
            {
                string newTypeName = GetAssemblyQualifiedNameName(orgTypeName, typeNames);
                obj.TrySetMember("TypeName", newTypeName);
            }
            // Each parameter that carries templates is rewritten the same way. The by-ref marker
            // is added after substitution, since the templates themselves hold none.
            ICollection<IGeneralObject> parameters = obj.TryGetMember("Parameters") as ICollection<IGeneralObject>;
            if (parameters != null)
            {
                foreach (IGeneralObject parameter in parameters)
                {
                    string pOrgType = parameter.TryGetMember("OrgType") as string;
                    if (pOrgType != null)
                    {
                        string pNewType = GetAssemblyQualifiedName(pOrgType, names);
                        // Substitution starts from the OrgType template, which has no '&', so the
                        // by-ref marker is added fresh each time and never repeats: "T,..."
                        // becomes "System.Int32&,...". It goes before the first comma after the
                        // argument list, so "List`1[[System.Int32,...]],..." becomes
                        // "List`1[[System.Int32,...]]&,...".
                        if (parameter.TryGetMember("ByRef") != null && (bool)parameter.TryGetMember("ByRef"))
                        {
                            int cut = pNewType.IndexOf(',', pNewType.LastIndexOf(']') + 1);
                            // When no comma follows the last ']', as for a type with no assembly
                            // part, the marker is appended at the end. With no ']' at all, the
                            // comma search starts at index 0, so for "System.Int32, mscorlib" the
                            // cut is the comma at index 12.
                            pNewType = cut < 0 ? pNewType + "&" : pNewType.Insert(cut, "&");
                        }
                        
                        if (parameter.TryGetMember("Type")as string != pNewType)
                        {
                            parameter.TrySetMember("Type", pNewType);
                        }
                    }
                    string pOrgTypeName = parameter.TryGetMember("OrgTypeName") as string;
                    if (pOrgTypeName != null)
                    {
                        string pNewTypeName = GetAssemblyQualifiedNameName(pOrgTypeName, typeNames);
                        // The display name takes a plain trailing '&', so "[T]" with T mapped to
                        // "Int32" becomes "Int32&".
                        if (parameter.TryGetMember("ByRef") != null && (bool)parameter.TryGetMember("ByRef"))
                        {
                            pNewTypeName = pNewTypeName + "&";
                        }
                        parameter.TrySetMember("TypeName", pNewTypeName);
                    }
                }
            }
        }

        /// <summary>
        /// Get native type for generic name, also with observed address
        /// </summary>
        /// <param name="genericTypes">generic types</param>
        /// <param name="genericName">name to retrieve</param>
        /// <returns>aseembly name</returns>
        private static string GetReferenceType(Dictionary<string, string> genericTypes, string genericName)
        {
            string name = genericName;
            if (name.Length != genericName.Length)
            {
                string type = genericTypes[name];
                string[] pp = type.Split(',');
                StringBuilder sb = new StringBuilder();
                sb.Append(pp[0] + genericName.Substring(name.Length, genericName.Length - name.Length));
                for(int i = 1; i<pp.Length; i++)
                {
                    sb.Append("," + pp[i]);
                }
                return sb.ToString();
            }
            return genericTypes[genericName];
        }

        private static string GetReferenceTypeName(Dictionary<string, string> genericNames, string genericName)
        {
            string name = genericName.TrimEnd("[!@#$%&/{()}=?+]".ToCharArray());
            if (name.Length != genericName.Length)
            {
                return genericNames[name] + genericName.Substring(name.Length, genericName.Length - name.Length);
            }
            return genericNames[genericName];
        }

        /// <summary>
        /// Get native type
        /// </summary>
        /// <param name="orgType">type with generic parameters</param>
        /// <param name="genericTypes">generic typenames</param>
        /// <returns>aseembly name</returns>
        private static string GetAssemblyQualifiedNameName(string orgType, Dictionary<string, string> genericTypes)
        {
            // Replaces each mapped [name] token with its display name, scanning left to right.
            // Replace swaps every occurrence of a token at once, so "Pair<[T], [T]>" with T mapped
            // to "Int32" becomes "Pair<Int32, Int32>" in one step. After a replacement the scan
            // resumes from the same position, so a replacement that itself contains a mapped
            // [name] is expanded too.
            string currentType = orgType;
            int from = 0;
            while (true)
            {
                int start = currentType.IndexOf('[', from);
                if (start < 0) break;
                int end = currentType.IndexOf(']', start);
                string found = currentType.Substring(start, end - start + 1);
                string name = currentType.Substring(start + 1, end - start - 1);
                // A token with no mapping, such as the brackets of an array type, stays as it is,
                // and the search goes on after it.
                if (!genericTypes.ContainsKey(name))
                {
                    from = end + 1;
                    continue;
                }
                currentType = currentType.Replace(found, genericTypes[name]);
            }
            return currentType;
        }

        /// <summary>
        /// Get native type
        /// </summary>
        /// <param name="orgType">type with generic parameters</param>
        /// <param name="genericTypes">generic typenames</param>
        /// <returns>aseembly name</returns>
        private static string GetAssemblyQualifiedName(string orgType, Dictionary<string, string> genericTypes)
        {
            // Replaces {name} placeholders with assembly-qualified types, searching again from the
            // start of the string each time. It stops at the first unmapped placeholder and
            // returns the string as it stands. With only K mapped, "Dictionary`2[[{K}], [{V}]]"
            // keeps "{V}"; if {V} came first, {K} would stay unreplaced as well.
            string currentType = orgType;
            while (true)
            {
                int start = currentType.IndexOf('{', 0);
                if (start < 0) break;
                int end = currentType.IndexOf('}', start);
                string found = currentType.Substring(start, end - start + 1);
                string name = currentType.Substring(start + 1, end - start - 1);
                if (!genericTypes.ContainsKey(name))
                {
                    return currentType;
                }
                currentType = currentType.Replace(found, genericTypes[name]);
            }
            return currentType;
        }

        /// <summary>
        /// get generic type for typeObj
        /// </summary>
        /// <param name="typeObj"></param>
        /// <returns>generic type</returns>
        static string GetGenericType(IGeneralObject typeObj)
        {
            // Recursively composes the assembly-qualified type of a chosen generic argument from
            // its Type and its nested GenericTypes, inserting the argument list before the
            // assembly parts. For example, Type "List`1, mscorlib" with a nested "System.Int32,
            // mscorlib" gives "List`1[[System.Int32, mscorlib]], mscorlib". Without nested types,
            // Type is returned unchanged.
            ObservableCollection<IGeneralObject> nestedObjs = typeObj.TryGetMember("GenericTypes") as ObservableCollection<IGeneralObject>;
            if (nestedObjs != null && nestedObjs.Count > 0)
            {
                string type = typeObj.TryGetMember("Type") as string;
                string[] pp = type.Split(',');
                StringBuilder sb = new StringBuilder();
                sb.Append(pp[0] + "[");
                bool first = true;
                foreach (IGeneralObject nestedObj in nestedObjs)
                {
                    if (!first)
                    {
                        sb.Append(",");
                    }
                    string nestedType = GetGenericType(nestedObj);
                    sb.Append("[" + nestedType + "]");
                    first = false;
                }
                sb.Append("]");
                for (int i = 1; i < pp.Length; i++)
                {
                    sb.Append("," + pp[i]);
                }
                return sb.ToString();
            }
            else
            {
                return typeObj.TryGetMember("Type") as string;
            }
        }
                
        /// <summary>
        /// get generic type for typeObj
        /// </summary>
        /// <param name="typeObj"></param>
        /// <returns>generic type</returns>
        static string GetGenericTypeName(IGeneralObject typeObj)
        {
            // Applies the same recursion to the display name, so TypeName "List" with nested
            // "Int32" gives "List<Int32>". Nested names are joined by "," with no space.
            ObservableCollection<IGeneralObject> nestedObjs = typeObj.TryGetMember("GenericTypes") as ObservableCollection<IGeneralObject>;
            if (nestedObjs != null && nestedObjs.Count > 0)
            {
                string type = typeObj.TryGetMember("Type") as string;
                StringBuilder sb = new StringBuilder();
                sb.Append((typeObj.TryGetMember("TypeName") as string) + "<");
                bool first = true;
                foreach (IGeneralObject nestedObj in nestedObjs)
                {
                    if (!first)
                    {
                        sb.Append(",");
                    }
                    string nestedType = GetGenericTypeName(nestedObj);
                    sb.Append(nestedType);
                    first = false;
                }
                sb.Append(">");
                return sb.ToString();
            }
            else
            {
                return typeObj.TryGetMember("TypeName") as string;
            }
        }
        
        /// <summary>
        /// Init generic value for a generic value control
        /// </summary>
        /// <param name="obj">target generic method with value and output generic values</param>
        /// <param name="schem">xml schema node for types</param>
        /// <param name="genericType">containing type, for vaue or method</param>
        public static void InitGeneric(IGeneralObject obj, XmlNode schem, string genericType)
        {
            // Appends one generic entry per ClassGeneric child of the schema node, so the member
            // named genericType must already hold a collection. Each entry gets the child's
            // TypeName as both its TypeName and its Name, plus a fresh Id, and is bound to the
            // schema document looked up by the object's CSharpTypeId, which must be a Guid.
            ObservableCollection<IGeneralObject> generics = obj.TryGetMember(genericType) as ObservableCollection<IGeneralObject>;
            XmlDocument doc = BroadcastService.GetFirstReply("AddOn.GetSchemaById", (Guid)obj.TryGetMember("CSharpTypeId")) as XmlDocument;
            XmlNodeList nodes = schem.SelectNodes("ClassGeneric");
            foreach (XmlNode childNode in nodes)
            {
                IGeneralObject initObj = new GeneralObject(doc);
                initObj.TrySetMember("TypeName", childNode.Attributes["TypeName"].Value);
                initObj.TrySetMember("Name", childNode.Attributes["TypeName"].Value);
                initObj.TrySetMember("Id", Guid.NewGuid());
                generics.Add(initObj);
            }
            obj.TrySetMember(genericType, generics);
        }

        /// <summary>
        /// Get generic value information from target generic method with value
        /// </summary>
        /// <param name="obj">Target method to retrieve values from </param>
        /// <param name="node">the resulting main valueOrMethod node for xml serialization</param>
        /// <param name="genericType">containing type, for vaue or method</param>
        public static void GetXmlGeneric(IGeneralObject obj, XmlElement node, string genericType)
        {
            // Writes one element per entry, named after genericType, and writes nested
            // GenericTypes recursively as child elements named "GenericTypes". LoadXmlGeneric and
            // LoadGenericNodes read this same shape. Name is written only when set, while Id must
            // be set.
            ObservableCollection<IGeneralObject> generics = obj.TryGetMember(genericType) as ObservableCollection<IGeneralObject>;
            if (generics != null)
            {
                foreach (IGeneralObject child in generics)
                {
                    XmlElement childNode = node.OwnerDocument.CreateElement(genericType);
                    if (child.TryGetMember("Name") != null)
                    {
                        childNode.SetAttribute("Name", child.TryGetMember("Name").ToString());
                    }
                    childNode.SetAttribute("TypeName", child.TryGetMember("TypeName") as string);
                    childNode.SetAttribute("BackgroundClor", child.TryGetMember("BackgroundClor") as string);
                    childNode.SetAttribute("Type", child.TryGetMember("Type") as string);
                    childNode.SetAttribute("Id", child.TryGetMember("Id").ToString());
                    GetXmlGeneric(child, childNode, "GenericTypes");
                    node.AppendChild(childNode);
                }
            }
        }

        /// <summary>
        /// Load generic value information from node
        /// </summary>
        /// <param name="obj">target method to resulting generic value</param>
        /// <param name="node">node value with generic information</param>
        /// <param name="genericType">containing type, for vaue or method</param>
        public static void LoadXmlGeneric(IGeneralObject obj, XmlNode node, string genericType)
        {
            // Builds a fresh collection and replaces the member named genericType with it, unlike
            // InitGeneric, which appends. Top-level elements must carry Name, Type, TypeName and a
            // Guid Id, and a missing BackgroundClor becomes "Transparent".
            ObservableCollection<IGeneralObject> generics = new ObservableCollection<IGeneralObject>();
            XmlDocument doc = BroadcastService.GetFirstReply("AddOn.GetSchemaById", (Guid)obj.TryGetMember("CSharpTypeId")) as XmlDocument;
            foreach (XmlNode child in node.SelectNodes(genericType))
            {
                IGeneralObject parameter = new GeneralObject(doc) as IGeneralObject;

                parameter.InitMember("Name", child.Attributes["Name"].Value);
                parameter.InitMember("Type", child.Attributes["Type"].Value);
                parameter.InitMember("TypeName", child.Attributes["TypeName"].Value);
                if (child.Attributes["BackgroundClor"] == null)
                {
                    parameter.InitMember("BackgroundClor", "Transparent");
                }
                else
                {
                    parameter.InitMember("BackgroundClor", child.Attributes["BackgroundClor"].Value);
                }
                parameter.InitMember("Id", new Guid(child.Attributes["Id"].Value));
                XmlNodeList typeNodes = child.SelectNodes("GenericTypes");
                if (typeNodes != null && typeNodes.Count > 0)
                {
                    LoadGenericNodes(parameter, typeNodes, doc);
                }
                generics.Add(parameter);
            }
            obj.TrySetMember(genericType, generics);
        }

        /// <summary>
        /// Load generic type from type node
        /// </summary>
        /// <param name="typeObj">target generic type</param>
        /// <param name="typeNodes">Node with generic values</param>
        /// <param name="schemaDoc">schema document for the created types</param>
        static void LoadGenericNodes(IGeneralObject typeObj, XmlNodeList typeNodes, XmlDocument schemaDoc)
        {
            // Recursively rebuilds nested generic arguments and stores them as GenericTypes on
            // typeObj. Unlike the top level, nested elements have no Name read, and they must
            // carry BackgroundClor, Type, TypeName and a Guid Id.
            ObservableCollection<IGeneralObject> types = new ObservableCollection<IGeneralObject>();
            foreach (XmlNode typeNode in typeNodes)
            {
                IGeneralObject type = new GeneralObject(schemaDoc) as IGeneralObject;
                type.InitMember("Type", typeNode.Attributes["Type"].Value);
                type.InitMember("TypeName", typeNode.Attributes["TypeName"].Value);
                type.InitMember("BackgroundClor", typeNode.Attributes["BackgroundClor"].Value);
                type.InitMember("Id", new Guid(typeNode.Attributes["Id"].Value));
                XmlNodeList untypeNodes = typeNode.SelectNodes("GenericTypes");
                if (untypeNodes != null && untypeNodes.Count > 0)
                {
                    LoadGenericNodes(type, untypeNodes, schemaDoc);
                }
                types.Add(type);
            }
            typeObj.InitMember("GenericTypes", types);
        }
    }
}
