using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using norvavia.LIB;
using norvavia.LIB.Class;
using Xunit;

namespace norvavia.Tests
{
    /// <summary>
    /// The designer's editor object: its methods as the design handlers call them.
    /// </summary>
    public static class FakeEditor
    {
        /// <summary>
        /// Appending "1" gives the names the tests expect: Substring1, Int321, DayOfWeek1, Gauge1.
        /// </summary>
        public static string GetUniqueName(IGeneralObject editor, string name)
        {
            return name + "1";
        }

        public static object GetItemById(IGeneralObject editor, Guid id)
        {
            return null;
        }
    }

    public static class Baskets
    {
        /// <summary>
        /// A generic method with a by-ref parameter, used to check how such a parameter's type name
        /// is written.
        /// </summary>
        public static void Refill<T>(ref List<T> items)
        {
            items = new List<T>();
        }
    }

    /// <summary>
    /// Calls the design handlers on design objects the way the designer does.
    /// </summary>
    public class DesignTests
    {
        /// <summary>
        /// Assembly suffixes completing the handler and control type names.
        /// </summary>
        private const string System = ", norvavia.System.Controls";
        private const string CSharp = ", norvavia.CSharp.Controls";

        private static GeneralObject Design(string handler)
        {
            // The EditorInfo Type names the handler class. The object is built from that node.
            return new GeneralObject(Schema.Doc("<Schema><EditorInfo Type='" + handler + "' /></Schema>"), "EditorInfo");
        }

        private static GeneralObject Editor()
        {
            GeneralObject editor = Design(typeof(FakeEditor).AssemblyQualifiedName);
            editor.InitMember("ProjectId", Guid.NewGuid());
            return editor;
        }

        /// <summary>
        /// CSharpTypeId is set before Init. The designer members are set after it, so they override
        /// whatever Init chose.
        /// </summary>
        private static GeneralObject Init(string handler, IGeneralObject editor, string controlType, XmlNode dropData, params object[] designerMembers)
        {
            GeneralObject obj = Design(handler);
            obj.InitMember("CSharpTypeId", Guid.NewGuid());
            obj.ExecuteMethod("Init", Schema.Doc("<Control ControlType='" + controlType + "' />").DocumentElement, dropData, editor);
            return Set(obj, designerMembers);
        }

        private static T Set<T>(T obj, params object[] members) where T : IGeneralObject
        {
            // Members alternate name and value. An odd count throws at members[i + 1].
            for (int i = 0; i < members.Length; i += 2)
                obj.TrySetMember((string)members[i], members[i + 1]);
            return obj;
        }

        private static XmlNode Save(IGeneralObject obj, IGeneralObject editor)
        {
            return (XmlNode)obj.ExecuteMethod("GetXmlNode", new XmlDocument(), null, editor);
        }

        /// <summary>
        /// Loads a saved node into a new design object and checks it holds the same members.
        /// </summary>
        private static GeneralObject Reload(string handler, IGeneralObject saved, XmlNode node, IGeneralObject editor, params string[] members)
        {
            // A fresh CSharpTypeId is set before LoadXml, as Init gets one, so only loaded values
            // decide the compared members.
            GeneralObject loaded = Design(handler);
            loaded.InitMember("CSharpTypeId", Guid.NewGuid());
            loaded.ExecuteMethod("LoadXml", node, editor);
            foreach (string member in members)
                Assert.Equal(saved.TryGetMember(member), loaded.TryGetMember(member));
            return loaded;
        }

        /// <summary>
        /// FindField finds each object under its Id, and nothing under an unknown one.
        /// </summary>
        private static void Finds(IGeneralObject obj, params IGeneralObject[] fields)
        {
            foreach (IGeneralObject field in fields)
                Assert.Same(field, obj.ExecuteMethod("FindField", field.TryGetMember("Id")));
            Assert.Null(obj.ExecuteMethod("FindField", Guid.NewGuid()));
        }

        private static IGeneralObject Member(IGeneralObject obj, string name)
        {
            return (IGeneralObject)obj.TryGetMember(name);
        }

        private static IEnumerable<IGeneralObject> List(IGeneralObject obj, string name)
        {
            return (IEnumerable<IGeneralObject>)obj.TryGetMember(name);
        }

        /// <summary>
        /// The runtime element the saved node describes, built as a schema would build it.
        /// </summary>
        private static GeneralObject Run(XmlNode saved)
        {
            // The saved node is the only element of the built schema, and its Id must resolve to
            // an element.
            GeneralObject runtime = Schema.Build(saved.OuterXml);
            Assert.NotNull(runtime.TryGetElement(new Guid(saved.Attributes["Id"].Value)));
            return runtime;
        }

        [Fact]
        public void ListenerDesignKeepsItsChannelAndReply()
        {
            string handler = "norvavia.System.Controls.Design.Listener" + System;
            GeneralObject editor = Editor();
            // The drop target is the Listen node inside a Channel inside a Folder.
            XmlNode channel = Schema.Doc("<Channels><Folder Name='Market'><Channel Name='Quotes'><Listen /></Channel></Folder></Channels>").SelectSingleNode("//Listen");
            GeneralObject obj = Init(handler, editor, "Listener", channel, "Property", "Control", "ListenerType", "Wait", "ReplyEnable", true);
            Assert.True(obj.ContainMethod("FindField"));
            Assert.False(obj.ContainMethod("Loaded"));
            // The channel name joins the folder and channel names with a dot.
            Assert.Equal("Market.Quotes", obj.TryGetMember("ChannelName"));

            XmlNode node = Save(obj, editor);
            Assert.Equal("Market.Quotes", node.SelectSingleNode("ControlInit/@ChannelName").Value);
            GeneralObject loaded = Reload(handler, obj, node, editor, "Id", "Name", "ControlType", "ChannelName", "ReplyId", "ReplyEnable", "ListenerType", "PropertyText");
            // The two nodes belong to different documents, so only their markup can be compared.
            Assert.Equal(((XmlElement)obj.TryGetMember("ReplyNode")).OuterXml, ((XmlElement)loaded.TryGetMember("ReplyNode")).OuterXml);
            Finds(loaded, loaded);
        }

        [Fact]
        public void BroadcastDesignNamesTheChannelByTheDroppedNodesFolders()
        {
            // A Channels root is not part of the name. With or without it the result is
            // Market.Quotes.
            Assert.Equal("Market.Quotes", norvavia.System.Controls.Design.Broadcast.GetChannelName(
                Schema.Doc("<Channels><Folder Name='Market'><Channel Name='Quotes'><Send /></Channel></Folder></Channels>").SelectSingleNode("//Send")));
            Assert.Equal("Market.Quotes", norvavia.System.Controls.Design.Broadcast.GetChannelName(
                Schema.Doc("<Folder Name='Market'><Channel Name='Quotes'><Send /></Channel></Folder>").SelectSingleNode("//Send")));
        }

        [Fact]
        public void BroadcastAndReplierDesignsKeepTheirReply()
        {
            GeneralObject editor = Editor();
            string broadcast = "norvavia.System.Controls.Design.Broadcast" + System;
            GeneralObject reply = Set(new GeneralObject(), "Id", Guid.NewGuid());
            GeneralObject obj = Set(Design(broadcast), "Id", Guid.NewGuid(), "ControlType", "norvavia.System.Controls.Controls.Broadcast" + System, "Property", "Control",
                "BroadcastType", "NoWait", "ChannelName", "Market.Quotes", "Reply", reply);
            XmlNode node = Save(obj, editor);
            // The saved node must also build into a runtime element.
            Run(node);
            GeneralObject loaded = Reload(broadcast, obj, node, editor, "Id", "ControlType", "ChannelName", "BroadcastType");
            Finds(loaded, loaded, Member(loaded, "Reply"));
            // Saving what was loaded reproduces the node exactly.
            Assert.Equal(node.OuterXml, Save(loaded, editor).OuterXml);
            // A node without BroadcastType loads as Wait.
            node.Attributes.RemoveNamedItem("BroadcastType");
            Assert.Equal("Wait", Reload(broadcast, obj, node, editor).TryGetMember("BroadcastType"));

            string replier = "norvavia.System.Controls.Design.Replier" + System;
            obj = Set(Design(replier), "Id", Guid.NewGuid(), "Name", "Replier", "CopyObjectId", Guid.NewGuid(), "Reply", reply);
            loaded = Reload(replier, obj, Save(obj, editor), editor, "Id", "Name", "CopyObjectId");
            Finds(loaded, loaded, Member(loaded, "Reply"));
        }

        [Fact]
        public void ModulDesignListsThePublicPartsOfItsSchema()
        {
            GeneralObject editor = Editor();
            Guid schemaId = Guid.NewGuid(), level = Guid.NewGuid(), method = Guid.NewGuid();
            // The Hidden attribute turns Private, so only Level and Negate are public parts of
            // this schema.
            XmlDocument schema = Schema.Doc(Schema.Xml(schemaId,
                Schema.Attribute(level, "Level", "System.Int32") + Schema.Attribute(Guid.NewGuid(), "Hidden", "System.Int32").Replace("Public", "Private") +
                "<ObjectElement Id='" + method + "' Name='Negate' Access='Public' Property='Method'><ControlInit>" +
                "<InputParameter Id='" + Guid.NewGuid() + "' Name='value' Type='System.Int32' TypeName='Int32' />" +
                "<OutputParameter Id='" + Guid.NewGuid() + "' Name='result' Type='System.Int32' TypeName='Int32' /></ControlInit></ObjectElement>"));
            // This answers the designer's project requests. message[0] is the variable that takes
            // the answer, and message[1] holds the request name at [1] and its argument at [2].
            ChannelMessageHandler project = (sender, e) =>
            {
                object[] message = (object[])e.Value, request = (object[])message[1];
                if ((string)request[1] == "GetSchemaById" && (Guid)request[2] == schemaId)
                    ((IVariable)message[0]).Value = schema;
            };
            // The channel is looked up by name, so it is shared. The handler is removed in finally
            // so it does not outlive this test.
            BroadcastService.GetChannel("Designer.ProjectMessage").ChannelMessage += project;
            try
            {
                string handler = "norvavia.System.Controls.Design.Modul" + System;
                GeneralObject visible = Set(new GeneralObject(), "Id", Guid.NewGuid(), "Name", "Level", "Visibility", true);
                GeneralObject obj = Set(Design(handler), "Id", Guid.NewGuid(), "Name", "Pump1", "ControlType", "Module", "Access", "Private", "Property", "Control",
                    "Type", "Module", "TypeName", "Pump.xml", "Triger", Set(new GeneralObject(), "Id", Guid.NewGuid()), "TriggerData", Guid.NewGuid(),
                    "SchemaId", schemaId, "SchemaName", "Pump.xml", "ProperityList", new ObservableCollection<IGeneralObject> { visible });

                GeneralObject loaded = Reload(handler, obj, Save(obj, editor), editor, "Id", "Name", "ControlType", "Access", "TypeName", "TriggerData", "SchemaId", "SchemaName");
                // Only the property saved with the module comes back, with its Id and Visibility.
                IGeneralObject property = List(loaded, "ProperityList").Single();
                Assert.Equal(visible.TryGetMember("Id"), property.TryGetMember("Id"));
                Assert.Equal(true, property.TryGetMember("Visibility"));
                // The method list is rebuilt from the schema's public Method elements, so Negate
                // is its single entry.
                IGeneralObject negate = List(loaded, "MethodList").Single();
                Assert.Equal("value", List(negate, "InputParameters").Single().TryGetMember("Name"));
                // MethodNode's MethodId refers to the method element's Id in the sub-schema.
                Assert.Equal(method.ToString(), ((XmlElement)negate.TryGetMember("MethodNode")).GetAttribute("MethodId"));
                Finds(loaded, loaded, Member(loaded, "Triger"), property, negate);
                // TriggerData is a bare Guid, and FindField returns that Guid for it.
                Assert.Equal(obj.TryGetMember("TriggerData"), loaded.ExecuteMethod("FindField", obj.TryGetMember("TriggerData")));
            }
            finally
            {
                BroadcastService.GetChannel("Designer.ProjectMessage").ChannelMessage -= project;
            }
        }

        [Fact]
        public void ModuleIdDesignNamesTheSchemaOfTheDroppedFile()
        {
            GeneralObject editor = Editor();
            Guid schemaId = Guid.NewGuid();
            ChannelMessageHandler project = (sender, e) =>
            {
                object[] message = (object[])e.Value, request = (object[])message[1];
                if ((string)request[1] == "GetSchemaByPath" && (string)request[2] == "Modules\\Pump.xml")
                    ((IVariable)message[0]).Value = Schema.Doc(Schema.Xml(schemaId, ""));
            };
            BroadcastService.GetChannel("Designer.ProjectMessage").ChannelMessage += project;
            try
            {
                string handler = "norvavia.System.Controls.Design.ModuleId" + System;
                // The drop data is a File node. Its LocalPath is sent as a GetSchemaByPath
                // request, and ModuleId takes the answered schema's Id.
                GeneralObject obj = Init(handler, editor, "norvavia.System.Controls.Controls.ModuleId" + System, Schema.Doc("<File LocalPath='Modules\\Pump.xml' />").DocumentElement, "Property", "Control");
                Assert.Equal(schemaId, obj.TryGetMember("ModuleId"));
                XmlNode node = Save(obj, editor);
                Run(node);
                GeneralObject loaded = Reload(handler, obj, node, editor, "Id", "Name", "ControlType", "ModuleId");
                Finds(loaded, loaded, Member(loaded, "Triger"));
            }
            finally
            {
                BroadcastService.GetChannel("Designer.ProjectMessage").ChannelMessage -= project;
            }
        }

        [Fact]
        public void ModuleMethodControlDesignWritesItsParameters()
        {
            GeneralObject editor = Editor();
            // The input is a trigger with an empty default. The output sits at index 0.
            GeneralObject input = Set(new GeneralObject(), "Id", Guid.NewGuid(), "ParameterId", Guid.NewGuid(), "Name", "value", "Type", "System.Int32", "TypeName", "Int32", "Trigger", true, "DefaultValue", "");
            GeneralObject output = Set(new GeneralObject(), "Id", Guid.NewGuid(), "ParameterId", Guid.NewGuid(), "Name", "result", "Type", "System.Int32", "TypeName", "Int32", "Index", 0);
            GeneralObject obj = Set(Design("norvavia.System.Controls.Design.ModuleMethodControl" + System), "Id", Guid.NewGuid(), "Name", "Negate",
                "ControlType", "norvavia.System.Controls.Controls.ModuleMethodControl" + System, "Property", "Control", "CopyObjectId", Guid.NewGuid(), "MethodId", Guid.NewGuid(), "MethodName", "Negate",
                "InputParameters", new ObservableCollection<IGeneralObject> { input }, "OutputParameters", new ObservableCollection<IGeneralObject> { output });

            XmlNode node = Save(obj, editor);
            // A boolean Trigger is written as "True".
            Assert.Equal("True", node.SelectSingleNode("ControlInit/InputParameter/@Trigger").Value);
            Assert.Equal(output.TryGetMember("ParameterId").ToString(), node.SelectSingleNode("ControlInit/OutputParameter/@ParameterId").Value);
            // The runtime element exposes a field under the output object's Id.
            Assert.NotNull(Run(node).TryGetElement((Guid)obj.TryGetMember("Id")).GetField((Guid)output.TryGetMember("Id")));
            Finds(obj, obj, input, output);

            // A method without parameters leaves both lists unset.
            obj.TrySetMember("InputParameters", null);
            obj.TrySetMember("OutputParameters", null);
            // With both lists null, FindField still finds the object itself and returns null for
            // anything else.
            Finds(obj, obj);
        }

        [Fact]
        public void PropertyCopyDesignFindsItselfBeforeItsSource()
        {
            GeneralObject source = Set(Design("norvavia.System.Controls.Design.Broadcast" + System), "Id", Guid.NewGuid(), "Reply", Set(new GeneralObject(), "Id", Guid.NewGuid()));
            GeneralObject copy = Set(Design("norvavia.System.Controls.Design.PropertyCopy" + System), "Id", Guid.NewGuid());
            // Without a CopyObject only the copy itself is found.
            Finds(copy, copy);
            copy.TrySetMember("CopyObject", source);
            // Once CopyObject is set, the source and the source's Reply are found through the
            // copy.
            Finds(copy, copy, source, Member(source, "Reply"));
        }

        [Fact]
        public void ViewDesignsKeepTheirViewAndConnectors()
        {
            foreach (string handler in new[] { "norvavia.System.WPF.Controls.Design.WPF_View, norvavia.System.WPF.Controls", "norvavia.System.WPF.Controls.Design.WPF_Edit_View, norvavia.System.WPF.Controls" })
            {
                GeneralObject editor = Editor();
                GeneralObject obj = Set(Design(handler), "Id", Guid.NewGuid(), "Name", "View1", "ControlType", "View", "Property", "Attribute", "ViewPath", "Views\\Chart.xaml",
                    "TypeName", "Chart.xaml", "DataContextString", "Main", "Triger", Set(new GeneralObject(), "Id", Guid.NewGuid()), "DataContextConnector", Set(new GeneralObject(), "Id", Guid.NewGuid()));
                XmlNode node = Save(obj, editor);
                // Access is written as Public although it was never set.
                Assert.Equal("Public", node.Attributes["Access"].Value);
                GeneralObject loaded = Reload(handler, obj, node, editor, "Id", "Name", "ControlType", "ViewPath", "TypeName", "DataContextString");
                Finds(loaded, loaded, Member(loaded, "Triger"), Member(loaded, "DataContextConnector"));
            }
        }

        private static XmlNode Member(string type, string typeName, string memberXml)
        {
            // The member node keeps its Class parent, whose Name and Type describe the declaring
            // type.
            return Schema.Doc("<Class Name='" + typeName + "' Type='" + type + "' Generic='False'>" + memberXml + "</Class>").DocumentElement.FirstChild;
        }

        [Fact]
        public void ConstructorMethodAndProjectorDesignsDescribeTheirRuntimeCall()
        {
            GeneralObject editor = Editor();
            string int32 = "System.Int32" + Schema.Mscorlib;
            string handler = "norvavia.CSharp.Controls.Design.Constructor" + CSharp;
            // The dropped member is Version's (int, int) constructor.
            GeneralObject obj = Init(handler, editor, Schema.Constructor, Member("System.Version" + Schema.Mscorlib, "Version",
                "<Constructor Name='.ctor' Generic='False'><Parameter Name='major' TypeName='Int32' Type='" + int32 + "' Out='False' /><Parameter Name='minor' TypeName='Int32' Type='" + int32 + "' Out='False' /></Constructor>"),
                "Property", "Control");
            XmlNode node = Save(obj, editor);
            GeneralObject runtime = Run(node);
            IGeneralObject[] parameters = List(obj, "Parameters").ToArray();
            runtime.TryGetElement((Guid)obj.TryGetMember("Id")).GetField((Guid)parameters[0].TryGetMember("Id")).Value = 1;
            runtime.TryGetElement((Guid)obj.TryGetMember("Id")).GetField((Guid)parameters[1].TryGetMember("Id")).Value = 2;
            // Setting TrigerData to true runs the constructor, and the new Version appears on the
            // field under the element's own Id.
            runtime.TryGetElement((Guid)obj.TryGetMember("Id")).GetField((Guid)Member(obj, "TrigerData").TryGetMember("Id")).Value = true;
            Assert.Equal(new Version(1, 2), runtime.TryGetElement((Guid)obj.TryGetMember("Id")).GetField((Guid)obj.TryGetMember("Id")).Value);
            GeneralObject loaded = Reload(handler, obj, node, editor, "Id", "Name", "ControlType", "Function", "Type", "TypeName");
            Finds(loaded, loaded, Member(loaded, "TrigerData"), List(loaded, "Parameters").Last());

            handler = "norvavia.CSharp.Controls.Design.Method" + CSharp;
            string returnString = "<Return TypeName='String' Type='System.String" + Schema.Mscorlib + "' />";
            obj = Init(handler, editor, Schema.Method, Member("System.String" + Schema.Mscorlib, "String",
                "<Method Name='Substring' Function='Substring' Generic='False'>" + returnString + "<Parameter Name='startIndex' TypeName='Int32' Type='" + int32 + "' Out='False' /></Method>"),
                "Property", "Control");
            // The name comes from the function name plus FakeEditor's "1".
            Assert.Equal("Substring1", obj.TryGetMember("Name"));
            // An instance method gets two parameters: the target first, then startIndex.
            parameters = List(obj, "Parameters").ToArray();
            parameters[0].TrySetMember("Trigger", true);
            // With startIndex defaulting to "2", triggering on "hello" gives "hello".Substring(2)
            // = "llo".
            parameters[1].TrySetMember("DefaultValue", "2");
            node = Save(obj, editor);
            runtime = Run(node);
            runtime.TryGetElement((Guid)obj.TryGetMember("Id")).GetField((Guid)parameters[0].TryGetMember("Id")).Value = "hello";
            Assert.Equal("llo", runtime.TryGetElement((Guid)obj.TryGetMember("Id")).GetField((Guid)Member(obj, "Return").TryGetMember("Id")).Value);
            loaded = Reload(handler, obj, node, editor, "Id", "ControlType", "Function", "Type", "TypeName");
            Finds(loaded, loaded, Member(loaded, "Return"), List(loaded, "Parameters").First());

            handler = "norvavia.CSharp.Controls.Design.Projector" + CSharp;
            obj = Init(handler, editor, Schema.Projector, Member("System.Math" + Schema.Mscorlib, "Math",
                "<Method Name='Abs' Generic='False'><Return TypeName='Int32' Type='" + int32 + "' /><Parameter Name='value' TypeName='Int32' Type='" + int32 + "' Out='False' /></Method>"),
                "Property", "Control");
            // The static Math.Abs gets no target, only its single value parameter.
            IGeneralObject value = List(obj, "Parameters").Single();
            value.TrySetMember("Trigger", true);
            node = Save(obj, editor);
            runtime = Run(node);
            object abs = null;
            // The result is caught on the Return field's update, so the check does not rely on a
            // stored value.
            runtime.TryGetElement((Guid)obj.TryGetMember("Id")).GetField((Guid)Member(obj, "Return").TryGetMember("Id")).VariableUpdate += (sender, e) => abs = e.Value;
            runtime.TryGetElement((Guid)obj.TryGetMember("Id")).GetField((Guid)value.TryGetMember("Id")).Value = -3;
            Assert.Equal(3, abs);
            loaded = Reload(handler, obj, node, editor, "Id", "Name", "TypeName", "ControlType", "Function", "Type");
            Finds(loaded, loaded, Member(loaded, "Return"), List(loaded, "Parameters").Single());
        }

        [Fact]
        public void GenericMethodDesignResolvesItsTypesFromTheChosenArguments()
        {
            GeneralObject editor = Editor();
            string handler = "norvavia.CSharp.Controls.Design.Method" + CSharp;
            // List<T>.AddRange: T is a class type argument, and collection is IEnumerable<T>.
            XmlNode addRange = Schema.Doc("<Class Name='List&lt;T&gt;' Type='System.Collections.Generic.List`1" + Schema.Mscorlib + "' Generic='True'><ClassGeneric TypeName='T' />" +
                "<Method Name='AddRange' Function='AddRange' Generic='False'><Return TypeName='Void' Type='System.Void" + Schema.Mscorlib + "' />" +
                "<Parameter Name='collection' TypeName='IEnumerable&lt;T&gt;' Type='System.Collections.Generic.IEnumerable`1" + Schema.Mscorlib + "' GenericType='True' Out='False'>" +
                "<ClassGeneric TypeName='T' GenericParameter='True' /></Parameter></Method></Class>").DocumentElement.LastChild;
            GeneralObject obj = Design(handler);
            ObservableCollection<IGeneralObject> generics = new ObservableCollection<IGeneralObject>();
            // The ClassGeneric collection is handed over before Init. Init fills it with the
            // single T argument.
            Set(obj, "CSharpTypeId", Guid.NewGuid(), "ClassGeneric", generics);
            obj.ExecuteMethod("Init", Schema.Doc("<Control ControlType='" + Schema.Method + "' />").DocumentElement, addRange, editor);
            Set(obj, "Property", "Control");
            // T becomes Int32 only after Init. The assertions below show the parameter type names
            // are resolved by Save.
            Set(generics.Single(), "Type", "System.Int32" + Schema.Mscorlib, "TypeName", "Int32");
            IGeneralObject[] parameters = List(obj, "Parameters").ToArray();
            parameters[0].TrySetMember("Trigger", true);
            parameters[1].TrySetMember("Trigger", true);

            // The target is List<Int32> and the collection is IEnumerable<Int32>.
            XmlNode node = Save(obj, editor);
            Assert.Equal("List<Int32>", parameters[0].TryGetMember("TypeName"));
            Assert.Equal("IEnumerable<Int32>", parameters[1].TryGetMember("TypeName"));
            GeneralObject runtime = Run(node);
            List<int> list = new List<int> { 1 };
            runtime.TryGetElement((Guid)obj.TryGetMember("Id")).GetField((Guid)parameters[0].TryGetMember("Id")).Value = list;
            runtime.TryGetElement((Guid)obj.TryGetMember("Id")).GetField((Guid)parameters[1].TryGetMember("Id")).Value = new[] { 2, 3 };
            // {1} with {2, 3} added gives {1, 2, 3}, so the call reaches the given list rather
            // than a copy.
            Assert.Equal(new[] { 1, 2, 3 }, list);

            GeneralObject loaded = Reload(handler, obj, node, editor, "Type", "OrgType");
            Assert.Equal("Int32", List(loaded, "ClassGeneric").Single().TryGetMember("TypeName"));
            // OrgType survives the round trip.
            Assert.Equal(parameters[1].TryGetMember("OrgType"), List(loaded, "Parameters").Last().TryGetMember("OrgType"));

            // A by-ref parameter of a constructed generic type takes '&' after its argument list.
            obj = Set(Design("norvavia.CSharp.Controls.Design.Projector" + CSharp), "CSharpTypeId", Guid.NewGuid(), "ProjectorGeneric", generics = new ObservableCollection<IGeneralObject>());
            obj.ExecuteMethod("Init", Schema.Doc("<Control ControlType='" + Schema.Projector + "' />").DocumentElement, Schema.Doc("<Class Name='Baskets' Type='" + typeof(Baskets).AssemblyQualifiedName + "' Generic='False'>" +
                "<Method Name='Refill' Generic='True'><ClassGeneric TypeName='T' /><Return TypeName='Void' Type='System.Void" + Schema.Mscorlib + "' />" +
                "<Parameter Name='items' TypeName='List&lt;T&gt;' Type='System.Collections.Generic.List`1" + Schema.Mscorlib + "' GenericType='True' ByRef='True' Out='False'>" +
                "<ClassGeneric TypeName='T' GenericParameter='True' /></Parameter></Method></Class>").DocumentElement.FirstChild, editor);
            Set(generics.Single(), "Type", "System.Int32" + Schema.Mscorlib, "TypeName", "Int32");
            Set(obj, "Property", "Control");
            Save(obj, editor);
            // The saved Type string must parse back to List<int>&.
            Assert.Equal(typeof(List<int>).MakeByRefType(), Type.GetType((string)List(obj, "Parameters").Single().TryGetMember("Type")));
        }

        [Fact]
        public void TypeDesignsDescribeTheirRuntimeValue()
        {
            GeneralObject editor = Editor();
            string handler = "norvavia.CSharp.Controls.Design.TypePrimitive" + CSharp;
            // The string InitValue "5" becomes the Int32 value 5 under the name Int321.
            GeneralObject obj = Init(handler, editor, Schema.TypePrimitive, Schema.Doc("<Type Name='Int32' Type='System.Int32" + Schema.Mscorlib + "' />").DocumentElement,
                "Property", "Attribute", "Access", "Public", "InitType", "Value", "InitValue", "5");
            XmlNode node = Save(obj, editor);
            Assert.Equal(5, Run(node).TryGetMember("Int321"));
            GeneralObject loaded = Reload(handler, obj, node, editor, "Id", "Name", "ControlType", "Access", "TypeName", "Type", "InitType", "InitValue");
            Finds(loaded, loaded, Member(loaded, "Triger"), Member(loaded, "TrigerData"), Member(loaded, "TrigerArraySize"));

            handler = "norvavia.CSharp.Controls.Design.TypeEnum" + CSharp;
            // SelectedIndex 1 picks Monday, whose Value is 1.
            obj = Init(handler, editor, "norvavia.CSharp.Controls.Controls.TypeEnum" + CSharp,
                Schema.Doc("<Enum Name='DayOfWeek' Type='System.DayOfWeek" + Schema.Mscorlib + "'><Name Name='Sunday' Value='0' /><Name Name='Monday' Value='1' /></Enum>").DocumentElement,
                "Property", "Attribute", "Access", "Public", "SelectedIndex", 1);
            node = Save(obj, editor);
            Assert.Equal(DayOfWeek.Monday, Run(node).TryGetMember("DayOfWeek1"));
            loaded = Reload(handler, obj, node, editor, "Id", "Name", "ControlType", "Access", "TypeName", "Type", "SelectedIndex");
            // The name and value pairs are compared as lists, in order.
            Assert.Equal(EnumNameValue(obj), EnumNameValue(loaded));
            Assert.Equal(node.OuterXml, Save(loaded, editor).OuterXml);
            // This handler's connectors are Trigger and TriggerData, unlike Triger and TrigerData
            // on the primitive.
            Finds(loaded, loaded, Member(loaded, "Trigger"), Member(loaded, "TriggerData"));

            foreach (string[] type in new[] { new[] { "TypeClass", typeof(Gauge).AssemblyQualifiedName }, new[] { "TypeInterface", typeof(IGauge).AssemblyQualifiedName } })
            {
                handler = "norvavia.CSharp.Controls.Design." + type[0] + CSharp;
                obj = Init(handler, editor, "norvavia.CSharp.Controls.Controls." + type[0] + CSharp, Schema.Doc("<Class Name='Gauge' Type='" + type[1] + "' Generic='False' />").DocumentElement,
                    "Property", "Attribute", "Access", "Public", "InitType", "NULL", "Dispose", false);
                // Only the class goes through SetupObject with its type and Id. The interface's
                // lists are read straight after Init.
                if (type[0] == "TypeClass")
                    obj.ExecuteMethod("SetupObject", type[1], obj.TryGetMember("Id"));
                IGeneralObject level = List(obj, "ProperityList").Single(), changed = List(obj, "EventList").Single();
                // Both the property and the event are made visible, so both are saved and rebuilt.
                level.TrySetMember("Visibility", true);
                changed.TrySetMember("Visibility", true);
                node = Save(obj, editor);
                GeneralObject runtime = Run(node);
                Gauge gauge = new Gauge();
                // InitType NULL leaves the runtime member empty until a Gauge is set.
                runtime.TrySetMember("Gauge1", gauge);
                // Writing the property's field sets Level on that same Gauge.
                runtime.TryGetElement((Guid)obj.TryGetMember("Id")).GetField((Guid)level.TryGetMember("Id")).Value = 4;
                Assert.Equal(4, gauge.Level);
                loaded = Reload(handler, obj, node, editor, "Id", "Name", "ControlType", "Access", "TypeName", "Type", "InitType");
                Assert.Equal(level.TryGetMember("Id"), List(loaded, "ProperityList").Single().TryGetMember("Id"));
                Finds(loaded, loaded, Member(loaded, "Triger"), Member(loaded, "TrigerData"), List(loaded, "ProperityList").Single(), Member(List(loaded, "ProperityList").Single(), "Trigger"), List(loaded, "EventList").Single());
            }
        }

        private static List<KeyValuePair<string, long>> EnumNameValue(IGeneralObject obj)
        {
            // Copied to a list so two objects' pairs compare by value.
            return ((IEnumerable<KeyValuePair<string, long>>)obj.TryGetMember("EnumNameValue")).ToList();
        }
    }
}
