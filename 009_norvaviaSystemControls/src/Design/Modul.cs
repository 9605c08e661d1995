/*
 * Design-time handlers for a module control that embeds another schema. Init names the module
 * through the editor's GetUniqueName and loads the dropped schema by path through a project
 * message. GetModuleContents turns that schema's public Attribute elements into property objects
 * and its public Method elements into method objects. GetXmlNode saves the module and one
 * Properity child for each property whose Visibility is true. LoadXml fetches the schema again by
 * SchemaId, rebuilds both lists, and marks the saved properties visible again under their saved
 * Ids. FindField searches the module Id, TriggerData, the Triger object, the properties and the
 * methods, in that order.
 */
using norvavia.LIB;
using norvavia.LIB.Class;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Xml;

namespace norvavia.System.Controls.Design
{
    /// <summary>
    /// 控件创建时的设计时函式；
    /// </summary>
    public static class Modul
    {
        /// <summary>
        /// 获取模块的内容，将其中的数据项与方法收集起来，以ObservableCollection<IGeneralObject>的形式回到模块对象中
        /// </summary>
        public static void GetModuleContents(IGeneralObject obj, XmlDocument schemaDoc,ObservableCollection<IGeneralObject> properties,ObservableCollection<IGeneralObject> methods)
        {
            // The schema must have a Schema root, or the next line dereferences null. When
            // ObjectElements is absent, the method returns and both collections stay as the caller
            // passed them.
            XmlNode schemaNode = schemaDoc.SelectSingleNode("Schema");
            XmlNode contentNode = schemaNode.SelectSingleNode("ObjectElements");

            if(contentNode == null)
                 return;

            foreach(XmlNode node in contentNode.ChildNodes)
            {
                //属性
                //如果不是公开的，跳过
                if (node.Attributes["Access"] == null || node.Attributes["Access"].Value.ToString()!="Public")
                    continue;
                // Public elements whose Property is neither "Attribute" nor "Method" are ignored.
                if (node.Attributes["Property"].Value == "Attribute")
                {
                    IGeneralObject element = new GeneralObject();
                    element.InitMember("Name", node.Attributes["Name"].Value);
                    element.InitMember("Id", new Guid(node.Attributes["Id"].Value));
                    // Properties start hidden. LoadXml turns on the saved ones, and GetXmlNode
                    // writes only those with Visibility true.
                    element.InitMember("Visibility",false);
                    properties.Add(element);
                }
                //方法
                else if (node.Attributes["Property"].Value == "Method")
                {
                    // The scratch document exists only to create the ModuleMethod element below.
                    // That element is never appended to it.
                    XmlDocument methodDoc = new XmlDocument();

                    IGeneralObject methodObj = new GeneralObject();
                    methodObj.InitMember("Id", new Guid(node.Attributes["Id"].Value));
                    methodObj.InitMember("Name",node.Attributes["Name"].Value);
                    // The XPath is relative to the method element. If no InputParameter matches,
                    // the method object gets no InputParameters member at all, not an empty
                    // collection.
                    XmlNodeList inputElements = node.SelectNodes("ControlInit/InputParameter");
                    if (inputElements != null && inputElements.Count > 0)
                    {
                        var inputParameters = new ObservableCollection<IGeneralObject>();

                        foreach (XmlNode inputNode in inputElements)
                        {
                            IGeneralObject inputPara = new GeneralObject();
                            // Each parameter needs Id, Name, Type and TypeName attributes, and Id
                            // must parse as a Guid.
                            inputPara.InitMember("Id", new Guid(inputNode.Attributes["Id"].Value));
                            inputPara.InitMember("Name",inputNode.Attributes["Name"].Value);
                            inputPara.InitMember("Type",inputNode.Attributes["Type"].Value);
                            inputPara.InitMember("TypeName", inputNode.Attributes["TypeName"].Value);
                            inputParameters.Add(inputPara);
                        }
                        methodObj.InitMember("InputParameters", inputParameters);
                    }

                    // This follows the same rule as the inputs: with no OutputParameter elements,
                    // OutputParameters is left unset.
                    XmlNodeList outputElements = node.SelectNodes("ControlInit/OutputParameter");
                    if (outputElements != null && outputElements.Count > 0)
                    {
                        var outputParameters = new ObservableCollection<IGeneralObject>();
                        foreach (XmlNode outputNode in outputElements)
                        {
                            IGeneralObject outputPara = new GeneralObject();
                            outputPara.InitMember("Id", new Guid(outputNode.Attributes["Id"].Value));
                            outputPara.InitMember("Name",outputNode.Attributes["Name"].Value);
                            outputPara.InitMember("Type",outputNode.Attributes["Type"].Value);
                            outputPara.InitMember("TypeName", outputNode.Attributes["TypeName"].Value);
                            outputParameters.Add(outputPara);
                        }
                        methodObj.InitMember("OutputParameters", outputParameters);
                    }




                    // The element describes the method to a ModuleMethod designer, with a copy
                    // category. ModuleId reads the module's Id, so obj must have its Id before
                    // this runs; Init and LoadXml both set it first.
                    XmlElement function = methodDoc.CreateElement("ModuleMethod");
                    function.SetAttribute("Name",node.Attributes["Name"].Value);
                    function.SetAttribute("Designer","ModuleMethod");
                    function.SetAttribute("DesignCategory", "Copy");
                    function.SetAttribute("ElementCategory", "ElementCopy");
                    function.SetAttribute("ModuleId",obj.TryGetMember("Id").ToString());
                    function.SetAttribute("MethodId",node.Attributes["Id"].Value);
                    function.SetAttribute("MethodName",node.Attributes["Name"].Value);
                    methodObj.InitMember("MethodNode",function);
                    methods.Add(methodObj);
                }
            }
        }

        /// <summary>
        /// Steps run in order: the Id first, then the name, the trigger members, the schema lookup,
        /// and finally the property and method lists that depend on the Id. The editor must supply
        /// ProjectId and a GetUniqueName method, and dropData must be an XmlNode with Name and
        /// LocalPath attributes.
        /// </summary>
        public static void Init(IGeneralObject obj, XmlNode controlNode, Object dropData, IGeneralObject editor)
        {
            Guid projectId = (Guid)editor.TryGetMember("ProjectId");
            Collection<FrameworkElement> collection = editor.TryGetMember("ItemCollection") as Collection<FrameworkElement>;
            XmlNode dropNode = dropData as XmlNode;
            obj.TrySetMember("Id", Guid.NewGuid());
            
            // GetUniqueName gets the file name without its extension, so "Motor.xml" is offered as
            // "Motor". TypeName and SchemaName keep the full "Motor.xml".
            obj.TrySetMember("Name",editor.ExecuteMethod("GetUniqueName",global::System.IO.Path.GetFileNameWithoutExtension(dropNode.Attributes["Name"].Value)));
            obj.TrySetMember("TypeName",dropNode.Attributes["Name"].Value);
            obj.TrySetMember("ControlType",controlNode.Attributes["ControlType"].Value);
            // TriggerData is a bare Guid. Triger is a separate object holding a second Guid, and
            // FindField matches both.
            obj.TrySetMember("TriggerData",Guid.NewGuid());
            
            IGeneralObject trigerObj = new GeneralObject();
            trigerObj.InitMember("Id", Guid.NewGuid());
            obj.InitMember("Triger", trigerObj);
            // The schema is looked up by the dropped LocalPath. If the reply is not an
            // XmlDocument, the "as" cast gives null and the next lines throw.
            XmlDocument schemaDoc = BroadcastService.GetFirstReply("Designer.ProjectMessage",projectId, "GetSchemaByPath",dropNode.Attributes["LocalPath"].Value) as XmlDocument;

            obj.TrySetMember("SchemaName",dropNode.Attributes["Name"].Value);
            // The schema's own Id is kept so that LoadXml can fetch the schema by Id rather than
            // by path.
            Guid schemaId = new Guid(schemaDoc.SelectSingleNode("Schema").Attributes["Id"].Value);
            obj.TrySetMember("SchemaId", schemaId);

            XmlNode schemaNode = schemaDoc.SelectSingleNode("Schema");
            var properities = new ObservableCollection<IGeneralObject>();
            var methods = new ObservableCollection<IGeneralObject>();

            GetModuleContents(obj, schemaDoc,properities,methods);
            obj.InitMember("ProperityList", properities);
            obj.InitMember("MethodList", methods);
        }

        /// <summary>
        /// Access and Property come from LoadXml; Init sets neither. SchemaId and TriggerData are
        /// written as Guid strings, which is the form LoadXml parses.
        /// </summary>
        public static void GetXmlNode(IGeneralObject obj, XmlDocument doc, out XmlNode elementNode, IGeneralObject editor)
        {
            XmlElement moduleNode = doc.CreateElement("ObjectElement");
            moduleNode.SetAttribute("Id", obj.TryGetMember("Id").ToString());
            moduleNode.SetAttribute("Name",obj.TryGetMember("Name") as String);
            moduleNode.SetAttribute("ControlType", obj.TryGetMember("ControlType").ToString());
            moduleNode.SetAttribute("Access",obj.TryGetMember("Access") as String);
            moduleNode.SetAttribute("Property", obj.TryGetMember("Property").ToString());

            XmlElement controlInit = doc.CreateElement("ControlInit");
            moduleNode.AppendChild(controlInit);
            XmlElement displayInfo = doc.CreateElement("DisplayInfo");
            moduleNode.AppendChild(displayInfo);

            displayInfo.SetAttribute("DataType", obj.TryGetMember("Type") as String);
            displayInfo.SetAttribute("TypeName", obj.TryGetMember("TypeName") as String);

            IGeneralObject trigerObj = obj.TryGetMember("Triger") as IGeneralObject;
            controlInit.SetAttribute("TrigerId",trigerObj.TryGetMember("Id").ToString());
            controlInit.SetAttribute("TriggerData", obj.TryGetMember("TriggerData").ToString());
            controlInit.SetAttribute("SchemaId", obj.TryGetMember("SchemaId").ToString());
            displayInfo.SetAttribute("SchemaName", obj.TryGetMember("SchemaName") as String);

            // Only the visible properties are saved, by Id and Name. Hidden ones are rebuilt from
            // the schema on load.
            ObservableCollection<IGeneralObject> attributes = obj.TryGetMember("ProperityList") as ObservableCollection<IGeneralObject>;
            if(attributes!=null)
            {
                foreach(IGeneralObject o in attributes)
                {
                    // The value is unboxed, so each property object must hold a Boolean
                    // Visibility, which GetModuleContents sets to false.
                    if((Boolean)o.TryGetMember("Visibility"))
                    {
                        var e = doc.CreateElement("Properity");
                        e.SetAttribute("Id",o.TryGetMember("Id").ToString());
                        e.SetAttribute("Name",o.TryGetMember("Name") as String);
                        
                        controlInit.AppendChild(e);
                    }
                }
            }
            elementNode = moduleNode;
        }

        /// <summary>
        /// The schema is fetched again through the project and not saved in the element, so any
        /// change to the schema's public members shows up in the lists after the next load.
        /// </summary>
        public static void LoadXml(IGeneralObject obj, XmlNode node, IGeneralObject editor)
        {
            Guid projectId = (Guid)editor.TryGetMember("ProjectId");
            XmlNode controlInit = node.SelectSingleNode("ControlInit");
            XmlNode displayInfo = node.SelectSingleNode("DisplayInfo");

            obj.TrySetMember("Id",new Guid(node.Attributes["Id"].Value));
            obj.TrySetMember("Name",node.Attributes["Name"].Value);
            obj.TrySetMember("ControlType",node.Attributes["ControlType"].Value);
            obj.TrySetMember("Property",node.Attributes["Property"].Value);
            obj.TrySetMember("Access",node.Attributes["Access"].Value);
            obj.TrySetMember("TypeName",displayInfo.Attributes["TypeName"].Value);
            // TriggerData, TrigerId and SchemaId must parse as Guids, or loading throws
            // FormatException.
            obj.TrySetMember("TriggerData",new Guid(controlInit.Attributes["TriggerData"].Value));
            IGeneralObject trigerObj = new GeneralObject();
            trigerObj.InitMember("Id", new Guid(controlInit.Attributes["TrigerId"].Value));
            obj.TrySetMember("Triger", trigerObj);

            obj.TrySetMember("SchemaName", displayInfo.Attributes["SchemaName"].Value);
            Guid schemaId = new Guid(controlInit.Attributes["SchemaId"].Value);
            obj.TrySetMember("SchemaId",schemaId);
            // The lookup uses the SchemaId saved by GetXmlNode.
            XmlDocument schemaDoc = BroadcastService.GetFirstReply("Designer.ProjectMessage", projectId, "GetSchemaById",schemaId) as XmlDocument;

            var properities = new ObservableCollection<IGeneralObject>();
            var methods = new ObservableCollection<IGeneralObject>(); 
            // GetModuleContents reads obj's Id for each method's ModuleId, which was restored
            // above.
            GetModuleContents(obj, schemaDoc,properities,methods);

            // Saved entries are matched to schema properties by Name. The saved Id then replaces
            // the one from the schema, and the property is shown. Example: the saved Properity has
            // Name="Speed" and Id=X, and the schema's Speed has Id=Y, so Speed ends up with Id X
            // and Visibility true. A saved name missing from the schema is dropped, and when names
            // repeat only the first match changes.
            XmlNodeList selectedList = controlInit.SelectNodes("Properity");
            foreach(XmlNode selectedNode in selectedList)
            {
                foreach (IGeneralObject o in properities)
                {
                    if ((o.TryGetMember("Name") as String) == selectedNode.Attributes["Name"].Value)
                    {
                        o.TrySetMember("Id",new Guid(selectedNode.Attributes["Id"].Value));
                        o.TrySetMember("Visibility",true);
                        break;
                    }
                }
            }
            // The lists are stored only after the saved properties have been marked.
            obj.InitMember("MethodList",methods);
            obj.InitMember("ProperityList", properities);
        }

        /// <summary>
        /// 根据指定的Id,在控件对象中查找对应的对象，返回对象；如果没有找到则返回null
        /// </summary>
        public static void FindField(IGeneralObject obj,Guid id, out Object result)
        {
            // The first match wins, and the result stays null when nothing matches.
            result = null;
            Guid controlID = (Guid)obj.TryGetMember("Id");

            if (id == controlID)
            {
                result = obj;
                return;
            }

            // TriggerData holds a Guid, so a match returns that stored Guid value itself.
            Guid triggerDataId = (Guid)obj.TryGetMember("TriggerData");
            if(id == triggerDataId)
            {
                result = obj.TryGetMember("TriggerData");
                return;
            }
            IGeneralObject triger = obj.TryGetMember("Triger") as IGeneralObject;
            Guid trigerId = (Guid)triger.TryGetMember("Id");
            if(trigerId == id)
            {
                result = triger;
                return;
            }

            // The "as" casts give null when a list is missing, and that list is then skipped.
            ICollection<IGeneralObject> properityList = obj.TryGetMember("ProperityList") as ICollection<IGeneralObject>;
            if(properityList!=null)
            {
                foreach(IGeneralObject o in properityList)
                {
                    Guid objId = (Guid)o.TryGetMember("Id");
                    if(objId == id)
                    {
                        result = o;
                        return;
                    }
                }
            }

            ICollection<IGeneralObject> methodList = obj.TryGetMember("MethodList") as ICollection<IGeneralObject>;
            if (methodList != null)
            {
                foreach (IGeneralObject o in methodList)
                {
                    Guid objId = (Guid)o.TryGetMember("Id");
                    if (objId == id)
                    {
                        result = o;
                        return;
                    }
                }
            }

        }
}
}
