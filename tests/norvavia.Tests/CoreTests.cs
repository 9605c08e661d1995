using System;
using System.Collections.Generic;
using System.Xml;
using norvavia.LIB;
using norvavia.LIB.Class;
using norvavia.LIB.Interface;
using norvavia.LIB.Utils;
using Xunit;

namespace norvavia.Tests
{
    public class CoreTests
    {
        [Fact]
        public void ConnectedElementsComputeAValueFromAMember()
        {
            Guid x = Guid.NewGuid(), abs = Guid.NewGuid(), value = Guid.NewGuid(), ret = Guid.NewGuid(), result = Guid.NewGuid();
            // X feeds Math.Abs's value input, and Abs's return feeds Result.
            GeneralObject obj = Schema.Build(
                Schema.Attribute(x, "X", "System.Int32") +
                Schema.Call(abs, "System.Math" + Schema.Mscorlib, "Abs", ret, value, "System.Int32" + Schema.Mscorlib) +
                Schema.Attribute(result, "Result", "System.Int32"),
                Schema.Connection(x, value) + Schema.Connection(ret, result));
            List<string> changed = new List<string>();
            obj.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // The string "-7" is converted to X's Int32 type before it flows on, so Result reads
            // 7.
            obj.TrySetMember("X", "-7");

            Assert.Equal(7, obj.TryGetMember("Result"));
            // Only the member set directly raises PropertyChanged. Result, reached through a
            // connection, does not.
            Assert.Equal(new[] { "X" }, changed);
            // Attribute names come back in schema order.
            Assert.Equal(new[] { "X", "Result" }, obj.GetAttributeNames());
            Assert.Equal(PropertyAccess.Public, obj.TryGetAttributeElement("X").Access);
            Assert.Same(obj.TryGetAttributeElement("X"), obj.TryGetElement(x));

            // InitMember adds a member without raising PropertyChanged.
            obj.InitMember("Extra", 1);
            Assert.Equal(new[] { "X" }, changed);

            bool disposed = false;
            // OnDispose passes the disposed object itself.
            obj.OnDispose += o => disposed = o == obj;
            obj.Dispose();
            // Once disposed, setting X no longer reaches Result, which then reads null.
            obj.TrySetMember("X", -2);
            Assert.True(disposed);
            Assert.Null(obj.TryGetMember("Result"));
        }

        [Fact]
        public void AnElementThatCannotBeCreatedIsLoggedAndSkipped()
        {
            Guid a = Guid.NewGuid(), missing = Guid.NewGuid();
            GeneralObject obj = null;
            // The type cannot be resolved, so the error is logged with the element's name and Id.
            // The element and its connection are left out, and the rest of the schema still
            // builds.
            string log = Schema.ErrorLog(() => obj = Schema.Build(
                Schema.Element(missing, "Gone", "No.Such.Element, NoSuchAssembly", ">") + Schema.Attribute(a, "A", "System.Int32"),
                Schema.Connection(missing, a)));

            Assert.Contains("Gone", log);
            Assert.Contains(missing.ToString(), log);
            Assert.Null(obj.TryGetElement(missing));
            obj.TrySetMember("A", 4);
            Assert.Equal(4, obj.TryGetMember("A"));
        }

        [Fact]
        public void ProgramModuleGivesTheMainObjectOfAPackage()
        {
            Guid mainId = Guid.NewGuid(), a = Guid.NewGuid();
            // The application file names Schemas\Main.xml with a backslash while the zip entry
            // uses '/'. Loading must resolve one to the other.
            string package = Schema.Package(
                "Application.moddc", Schema.Application("Schemas\\Main.xml"),
                "Schemas/Main.xml", Schema.Xml(mainId, Schema.Attribute(a, "A", "System.String")),
                "Schemas/View.xaml", "<Grid />");

            ProgramModule program = new ProgramModule(package);

            IGeneralObject main = program.TryGetMember("Main") as IGeneralObject;
            main.TrySetMember("A", "text");
            Assert.Equal("text", main.TryGetMember("A"));
            Assert.Equal("Test", program.TryGetMember("Name"));
            // Loading the package registers each schema under its Id. An unknown Id gives null.
            XmlDocument schema = Applicatoncs.GetSchemaById(mainId);
            // The schema's ObjectElements node is enough to read a sibling file of the same
            // package.
            Assert.Equal("<Grid />", LocalFile_Service.ZipReadSchemaTextFile(schema.SelectSingleNode("Schema/ObjectElements"), "Schemas\\View.xaml"));
            Assert.Null(Applicatoncs.GetSchemaById(Guid.NewGuid()));
        }

        [Fact]
        public void ModuleLoadsItsSubModuleByIdAndMirrorsItsProperties()
        {
            Guid subId = Guid.NewGuid(), level = Guid.NewGuid(), module = Guid.NewGuid(), triger = Guid.NewGuid(), trigerData = Guid.NewGuid(), levelConnector = Guid.NewGuid();
            // The Properity child maps the sub-schema's Level attribute onto levelConnector of the
            // module element.
            string moduleElement = Schema.Element(module, "Sub", "norvavia.System.Controls.Controls.Module, norvavia.System.Controls",
                "TrigerId='" + triger + "' TriggerData='" + trigerData + "' SchemaId='" + subId + "'><Properity Name='Level' Id='" + levelConnector + "' />",
                "Access='Private' Property='Control'");
            string package = Schema.Package(
                "Application.moddc", Schema.Application("Main.xml"),
                "Main.xml", Schema.Xml(Guid.NewGuid(), moduleElement),
                "Sub.xml", Schema.Xml(subId, Schema.Attribute(level, "Level", "System.Int32")));
            IGeneralObject main = new ProgramModule(package).TryGetMember("Main") as IGeneralObject;
            IObjectElement moduleProxy = main.TryGetElement(module);
            IGeneralObject sub = main.TryGetMember("Sub") as IGeneralObject;

            // The mirror works both ways: sub to connector, then connector to sub.
            sub.TrySetMember("Level", 3);
            Assert.Equal(3, moduleProxy.GetField(levelConnector).Value);

            moduleProxy.GetField(levelConnector).Value = 8;
            Assert.Equal(8, sub.TryGetMember("Level"));

            // Setting the trigger publishes the sub-object itself on TriggerData.
            moduleProxy.GetField(triger).Value = true;
            Assert.Same(sub, moduleProxy.GetField(trigerData).Value);

            // An unknown SchemaId is logged with a message mentioning "Schema". Sub still resolves
            // to an object, but one with no attributes.
            string log = Schema.ErrorLog(() => main = new GeneralObject(Schema.Doc(Schema.Xml(Guid.NewGuid(), moduleElement.Replace(subId.ToString(), Guid.NewGuid().ToString()).Replace("<Properity Name='Level' Id='" + levelConnector + "' />", ""))), ""));
            Assert.Contains("Schema", log);
            Assert.Empty((main.TryGetMember("Sub") as IGeneralObject).GetAttributeNames());
        }

        [Fact]
        public void SerializeAndDesignControlWriteMembersAndReadThemBack()
        {
            XmlDocument doc = Schema.Doc("<Item />");
            GeneralObject obj = new GeneralObject();
            obj.InitMember("Width", 10.5);
            obj.InitMember("Title", "t");
            obj.InitMember("Empty", null);
            obj.InitMember("Items", new List<int>());
            GeneralObject read = new GeneralObject();
            // Width and Title are written and read back with their types. Empty holds null and
            // leaves no attribute. The List member is logged and skipped.
            string log = Schema.ErrorLog(() => Serialize.LoadXml(read, Serialize.GetXmlNode(obj, doc), null));
            Assert.Equal(new[] { "Width", "Title" }, read.GetAttributeNames());
            Assert.Equal(10.5, read.TryGetMember("Width"));
            Assert.Equal("t", read.TryGetMember("Title"));
            Assert.Contains("List", log);

            GeneralObject display = new GeneralObject();
            Guid designer = Guid.NewGuid();
            // Every display member must come back with its value and type, including the Guid and
            // the doubles.
            string[] names = { "Designer", "Width", "X", "Y", "Type", "Category", "PropertyText", "Icon", "Comments" };
            object[] values = { designer, 120.0, 4.0, 8.0, "Element", "Copy", "p", "i", "c" };
            for (int i = 0; i < names.Length; i++)
                display.InitMember(names[i], values[i]);
            doc.DocumentElement.AppendChild(DesignControl.GetDisplayNode(display, doc.DocumentElement));
            GeneralObject loaded = new GeneralObject();
            DesignControl.LoadDisplayNode(loaded, doc.DocumentElement);
            for (int i = 0; i < names.Length; i++)
                Assert.Equal(values[i], loaded.TryGetMember(names[i]));
        }
    }
}
