/*
 * Swaps a placeholder selector on the design surface for a real control. Init stores the drop data
 * and the editor, and it lists the child ControlItem entries with each ModuleFile rebased onto the
 * directory of the parent's module file. SetControl has the project copy the chosen control's
 * dependents and fetches its designer schema, first through AddOn and then through the project. It
 * builds a template object from that schema, copies position and width into it, and runs the
 * template's Init and Loaded. It then announces the template with NewControl and points the
 * placeholder's element at it. SetControl reads Editor and DropData, so Init must run first.
 * GetXmlNode writes only a marker, LoadXml does nothing, and FindField matches nothing.
 */
using norvavia.LIB;
using norvavia.LIB.Class;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using System.Xml;

namespace norvavia.System.Controls.Design
{
    public static class ControlSelector
    {
        /// <summary>
        /// controlNode is the control chosen in the selector and obj is the placeholder. Editor and
        /// DropData come from Init, and MemberDisplayInfo must already be set on the placeholder.
        /// </summary>
        public static void SetControl(IGeneralObject obj, XmlNode controlNode)
        {
            IGeneralObject editor = obj.TryGetMember("Editor") as IGeneralObject;
            Guid projectId = (Guid)editor.TryGetMember("ProjectId");

            Collection<FrameworkElement> collection = editor.TryGetMember("ItemCollection") as Collection<FrameworkElement>;
            IGeneralObject displayInfoSource = obj.TryGetMember("MemberDisplayInfo") as IGeneralObject;
            //编辑中的界面文件拷贝：
            BroadcastService.GetFirstReply("Designer.ProjectMessage", projectId, "CopyDependents", controlNode);
            //获取指定的控件模板：
            XmlDocument controlDoc = BroadcastService.GetFirstReply("AddOn.GetSchemaById", new Guid(controlNode.Attributes["Designer"].Value)) as XmlDocument;
            // The "as" cast yields null when AddOn returns no XmlDocument for the designer Guid.
            // Only then is the project asked for the schema by the same Guid.
            if (controlDoc == null)
                controlDoc = BroadcastService.GetFirstReply("Designer.ProjectMessage", projectId,
            "GetSchemaById", new Guid(controlNode.Attributes["Designer"].Value)) as XmlDocument;

            IGeneralObject templateObj = new GeneralObject(controlDoc, "EditorInfo");
            IGeneralObject targetDisplayInfo = templateObj.TryGetMember("MemberDisplayInfo") as IGeneralObject;

            // A template schema without display info gets an empty one, so the copies below have a
            // target.
            if (targetDisplayInfo == null)
            {
                targetDisplayInfo = new GeneralObject();
                templateObj.InitMember("MemberDisplayInfo", targetDisplayInfo);
            }
            //拷贝呈现信息；
            targetDisplayInfo.InitMember("Width", displayInfoSource.TryGetMember("Width"));

            // The new control takes the placeholder's X, Y and Width, so it appears where the
            // selector was.
            targetDisplayInfo.InitMember("X", displayInfoSource.TryGetMember("X"));
            targetDisplayInfo.InitMember("Y", displayInfoSource.TryGetMember("Y"));
            targetDisplayInfo.InitMember("Designer", new Guid(controlNode.Attributes["Designer"].Value));
            // The display info gets a new Id on each call.
            targetDisplayInfo.InitMember("Id", Guid.NewGuid());

            // DesignCategory, ElementCategory and Icon are optional. Each is copied only when the
            // control node has it.
            if (controlNode != null && controlNode.Attributes["DesignCategory"] != null)
                targetDisplayInfo.InitMember("Category", controlNode.Attributes["DesignCategory"].Value);
            if (controlNode != null && controlNode.Attributes["ElementCategory"] != null)
                targetDisplayInfo.InitMember("Type", controlNode.Attributes["ElementCategory"].Value);
            if (controlNode != null && controlNode.Attributes["Icon"] != null)
                targetDisplayInfo.InitMember("Icon", controlNode.Attributes["Icon"].Value);

            templateObj.InitMember("Comments", "");
            templateObj.InitMember("OnlineHelp", new OnlineHelpCommand(new Guid(controlNode.Attributes["Designer"].Value)));

            // Init runs before Loaded, and both get the same arguments. These are the chosen
            // control node plus the drop data and editor that the placeholder's Init stored. This
            // is the same signature the Init handlers in these design classes take.
            if (templateObj.ContainMethod("Init"))
            {
                templateObj.ExecuteMethod("Init", controlNode, obj.TryGetMember("DropData"), editor);
            }

            if (templateObj.ContainMethod("Loaded"))
            {
                templateObj.ExecuteMethod("Loaded", controlNode, obj.TryGetMember("DropData"), editor);
            }
            //添加近来的新控件：
            BroadcastService.GetFirstReply("NewControl", targetDisplayInfo, templateObj);

            Binding xLocation = new Binding("MemberDisplayInfo.X") { Mode = BindingMode.TwoWay };
            Binding yLocation = new Binding("MemberDisplayInfo.Y") { Mode = BindingMode.TwoWay };
            Binding widthBinding = new Binding("MemberDisplayInfo.Width") { Mode = BindingMode.TwoWay };

            // Finds the element whose DataContext is this very placeholder, by reference and not
            // by value, and rebinds it to the template. Only the first match changes; if no
            // element matches, nothing is swapped.
            foreach (FrameworkElement ele in collection)
            {
                IGeneralObject o = ele.DataContext as IGeneralObject;
                if(o!=null && Object.ReferenceEquals(o,obj))
                {
                    ele.DataContext = templateObj;
                    break;
                }
            }
        }

        /// <summary>
        /// Example of the rebasing below: parent ModuleFile "C:\a\b.xml" and child ModuleFile
        /// "c.xml" give "C:\a\c.xml". Both attributes must exist.
        /// </summary>
        public static void Init(IGeneralObject obj, XmlNode controlNode,Object dropData,IGeneralObject editor)
        {
            XmlDocument replyDoc = new XmlDocument();
            XmlNode replyNode = replyDoc.CreateElement("ControlItem");
            // Copying the inner XML into a new document means that rewriting ModuleFile changes
            // the copies and not controlNode's children.
            replyNode.InnerXml = controlNode.InnerXml;
            // The selection takes only the direct ControlItem children of the copy.
            XmlNodeList itemsNodes = replyNode.SelectNodes("ControlItem");
            foreach (XmlNode controlInfo in itemsNodes)
                (controlInfo as XmlElement).SetAttribute("ModuleFile", global::System.IO.Path.GetDirectoryName(controlNode.Attributes["ModuleFile"].Value) + "\\" + controlInfo.Attributes["ModuleFile"].Value);
  
            obj.TrySetMember("Id", Guid.NewGuid());
            obj.TrySetMember("ControlList", itemsNodes);
            obj.TrySetMember("DropData", dropData);
            obj.TrySetMember("Editor", editor);
        }

        /// <summary>
        /// Only a marker element with fixed text is saved. None of the placeholder's members are
        /// written.
        /// </summary>
        public static void GetXmlNode(IGeneralObject obj, XmlDocument doc, out XmlNode elementNode, IGeneralObject editor)
        {
            XmlElement controlNode = doc.CreateElement("ObjectElement");

            controlNode.InnerText = "Select Control";
            elementNode = controlNode;
        }

        public static void LoadXml(IGeneralObject obj, XmlNode node, IGeneralObject editor)
        {
        }

        /// <summary>
        /// No Id ever resolves to anything inside the placeholder.
        /// </summary>
        public static void FindField(IGeneralObject obj, Guid id, out Object result)
        {
            result = null;
        }

}
}
