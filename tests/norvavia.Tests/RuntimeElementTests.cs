using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using norvavia.LIB;
using norvavia.LIB.Class;
using Xunit;

namespace norvavia.Tests
{
    /// <summary>
    /// Lets TypeInterface bind through an interface type.
    /// </summary>
    public interface IGauge
    {
        int Level { get; set; }
        event EventHandler<int> LevelChanged;
    }

    public class Gauge : IGauge
    {
        public int Level { get; set; }
        public event EventHandler<int> LevelChanged;
        /// <summary>
        /// Passes Level as the event argument. The element reports the sender and that value.
        /// </summary>
        public void Raise() { if (LevelChanged != null) LevelChanged(this, Level); }
    }

    public class RuntimeElementTests
    {
        private const string Broadcast = "norvavia.System.Controls.Controls.Broadcast, norvavia.System.Controls";

        /// <summary>
        /// Collects each value published on the connector's VariableUpdate, in the order raised.
        /// </summary>
        private static List<object> Updates(IVariable connector)
        {
            List<object> updates = new List<object>();
            connector.VariableUpdate += (sender, e) => updates.Add(e.Value);
            return updates;
        }

        /// <summary>
        /// Passing the element's own id gives its main connector.
        /// </summary>
        private static IVariable Field(GeneralObject obj, Guid element, Guid connector)
        {
            return obj.TryGetElement(element).GetField(connector);
        }

        [Fact]
        public void BroadcastCopiesTheRepliesGivenDuringTheSendToReply()
        {
            string channel = Guid.NewGuid().ToString();
            Guid id = Guid.NewGuid(), reply = Guid.NewGuid();
            IVariable lateReply = null;
            // The first listener keeps the reply variable so it can write to it after the send has
            // ended.
            BroadcastService.GetChannel(channel).ChannelMessage += (sender, e) => { object[] m = (object[])e.Value; lateReply = (IVariable)m[0]; lateReply.Value = "a:" + m[1]; };
            BroadcastService.GetChannel(channel).ChannelMessage += (sender, e) => { object[] m = (object[])e.Value; ((IVariable)m[0]).Value = "b:" + m[1]; };
            GeneralObject obj = Schema.Build(Schema.Element(id, "Broadcast", Broadcast, "ChannelName='" + channel + "' ReplyId='" + reply + "'>"));
            List<object> replies = Updates(Field(obj, id, reply));

            // Both listeners reply during this send, and each reply is copied to the reply
            // connector.
            Field(obj, id, id).Value = "x";
            // A reply written after the send is not copied.
            lateReply.Value = "late";

            Assert.Equal(new object[] { "a:x", "b:x" }, replies);
            // After the send, both the reply and the input connectors are back to null.
            Assert.Null(Field(obj, id, reply).Value);
            Assert.Null(Field(obj, id, id).Value);
        }

        [Fact]
        public void QueuedBroadcastPublishesTheRepliesInOrder()
        {
            string channel = Guid.NewGuid().ToString();
            Guid id = Guid.NewGuid(), reply = Guid.NewGuid();
            // Each send gets three replies from this listener.
            BroadcastService.GetChannel(channel).ChannelMessage += (sender, e) => { object[] m = (object[])e.Value; for (int i = 0; i < 3; i++) ((IVariable)m[0]).Value = m[1] + "" + i; };
            // With NoWait the replies arrive on another thread, so they are locked and counted
            // down.
            GeneralObject obj = Schema.Build(Schema.Element(id, "Broadcast", Broadcast, "ChannelName='" + channel + "' ReplyId='" + reply + "'>", "BroadcastType='NoWait'"));
            List<object> replies = new List<object>();
            // Six is two sends times three replies.
            CountdownEvent received = new CountdownEvent(6);
            Field(obj, id, reply).VariableUpdate += (sender, e) => { lock (replies) replies.Add(e.Value); received.Signal(); };

            Field(obj, id, id).Value = "x";
            Field(obj, id, id).Value = "y";

            Assert.True(received.Wait(5000));
            // Replies keep their order within a send and across sends.
            Assert.Equal(new object[] { "x0", "x1", "x2", "y0", "y1", "y2" }, replies);
        }

        [Fact]
        public void ModuleIdResendsItsModuleOnEachTrigger()
        {
            Guid id = Guid.NewGuid(), triger = Guid.NewGuid(), module = Guid.NewGuid();
            GeneralObject obj = Schema.Build(Schema.Element(id, "ModuleId", "norvavia.System.Controls.Controls.ModuleId, norvavia.System.Controls", "TrigerId='" + triger + "' ModuleId='" + module + "'>"));
            List<object> sent = Updates(Field(obj, id, id));

            // Any value written to the trigger resends the module id. The value itself is ignored.
            Field(obj, id, triger).Value = 1;
            Field(obj, id, triger).Value = "any";

            Assert.Equal(new object[] { module, module }, sent);
        }

        [Fact]
        public void TypePrimitiveHoldsItsValueAndAnswersTriggers()
        {
            Guid id = Guid.NewGuid(), triger = Guid.NewGuid(), data = Guid.NewGuid(), size = Guid.NewGuid(), numbers = Guid.NewGuid(), text = Guid.NewGuid(), lengthTrigger = Guid.NewGuid(), length = Guid.NewGuid();
            GeneralObject obj = Schema.Build(
                Schema.Element(id, "Count", Schema.TypePrimitive, "Type='System.Int32" + Schema.Mscorlib + "' InitType='Value' InitValue='5' TrigerId='" + triger + "' TrigerDataId='" + data + "'>", "Property='Attribute'") +
                Schema.Element(numbers, "Numbers", Schema.TypePrimitive, "Type='System.Int32[]" + Schema.Mscorlib + "' InitType='Value' ArraySize='3' TrigerId='" + Guid.NewGuid() + "' TrigerDataId='" + Guid.NewGuid() + "' TrigerArraySizeId='" + size + "'>", "Property='Attribute'") +
                Schema.Element(text, "Text", Schema.TypePrimitive, "Type='System.String" + Schema.Mscorlib + "' InitType='Value' InitValue='four' TrigerId='" + Guid.NewGuid() + "' TrigerDataId='" + Guid.NewGuid() + "'><Properity Name='Length' TriggerId='" + lengthTrigger + "' Id='" + length + "' />", "Property='Attribute'"));
            List<object> sent = Updates(Field(obj, id, id));

            // The trigger publishes the current value, 5, on the main connector and writes it to
            // the TrigerDataId field.
            Field(obj, id, triger).Value = true;
            Assert.Equal(5, Field(obj, id, data).Value);
            Assert.Equal(new object[] { 5 }, sent);

            // ArraySize 3 gives an int[3]. Writing the TrigerArraySizeId field resizes the array
            // to 4.
            Assert.Equal(3, ((int[])obj.TryGetMember("Numbers")).Length);
            Field(obj, numbers, size).Value = 4;
            Assert.Equal(4, ((int[])obj.TryGetMember("Numbers")).Length);

            // Triggering the Length property of "four" publishes 4.
            Field(obj, text, lengthTrigger).Value = true;
            Assert.Equal(4, Field(obj, text, length).Value);
        }

        private static string TypeElement(string controlType, Guid id, string type, Guid trigger, Guid levelTrigger, Guid level, Guid changed, string initType)
        {
            return Schema.Element(id, "Gauge", controlType,
                "Type='" + type + "' InitType='" + initType + "' Dispose='False' TrigerId='" + trigger + "' TrigerDataId='" + Guid.NewGuid() + "'>" +
                "<Properity Name='Level' TriggerId='" + levelTrigger + "' Id='" + level + "' /><Event Name='LevelChanged' Id='" + changed + "' />", "Property='Attribute'");
        }

        [Fact]
        public void TypeElementsJoinPropertiesAndEventsOfTheirObject()
        {
            // The same schema is checked for three control types. TypeClass starts with InitType
            // Empty, while TypeInterface and TypePrimitive start with NULL.
            foreach (string[] element in new[] {
                new[] { "norvavia.CSharp.Controls.Controls.TypeClass, norvavia.CSharp.Controls", typeof(Gauge).AssemblyQualifiedName, "Empty" },
                new[] { "norvavia.CSharp.Controls.Controls.TypeInterface, norvavia.CSharp.Controls", typeof(IGauge).AssemblyQualifiedName, "NULL" },
                new[] { Schema.TypePrimitive, typeof(Gauge).AssemblyQualifiedName, "NULL" } })
            {
                Guid id = Guid.NewGuid(), trigger = Guid.NewGuid(), levelTrigger = Guid.NewGuid(), level = Guid.NewGuid(), changed = Guid.NewGuid();
                GeneralObject obj = Schema.Build(TypeElement(element[0], id, element[1], trigger, levelTrigger, level, changed, element[2]));
                List<object> events = Updates(Field(obj, id, changed));
                Gauge first = new Gauge { Level = 3 }, second = new Gauge { Level = 9 };

                // Setting the member binds the element to that object, so the level connector
                // writes first.Level.
                obj.TrySetMember("Gauge", first);
                Field(obj, id, level).Value = 7;
                Assert.Equal(7, first.Level);
                first.Level = 8;
                // Changing first.Level alone does not update the field. Only the level trigger
                // reads it back.
                Field(obj, id, levelTrigger).Value = true;
                Assert.Equal(8, Field(obj, id, level).Value);

                // Triggering twice must not subscribe twice: one Raise yields exactly one event.
                Field(obj, id, trigger).Value = true;
                Field(obj, id, trigger).Value = true;
                first.Raise();
                // The event value is an array of the sender and the event argument.
                Assert.Equal(new object[] { first, 8 }, (object[])Assert.Single(events));
                // Replacing the object moves the subscription, so first.Raise adds nothing and
                // second's event is recorded.
                obj.TrySetMember("Gauge", second);
                first.Raise();
                second.Raise();
                Assert.Equal(2, events.Count);
                Assert.Same(second, ((object[])events[1])[0]);
                // Setting the member to null clears the main connector.
                obj.TrySetMember("Gauge", null);
                Assert.Null(Field(obj, id, id).Value);
            }
        }

        [Fact]
        public void AnElementWhoseTypeIsMissingLeavesTheOthersJoined()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            GeneralObject obj = null;
            // A type that cannot be found is logged with its name. Build still returns, and the
            // other elements stay connected.
            string log = Schema.ErrorLog(() => obj = Schema.Build(
                TypeElement("norvavia.CSharp.Controls.Controls.TypeInterface, norvavia.CSharp.Controls", Guid.NewGuid(), "No.Such.Type, Nowhere", Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), "NULL") +
                Schema.Attribute(a, "A", "System.String") + Schema.Attribute(b, "B", "System.String"), Schema.Connection(a, b)));

            Assert.Contains("No.Such.Type", log);
            obj.TrySetMember("A", "x");
            Assert.Equal("x", obj.TryGetMember("B"));
            obj.Dispose();
        }

        [Fact]
        public void TypeEnumHoldsTheEnumValueAndResendsItOnTrigger()
        {
            Guid id = Guid.NewGuid(), trigger = Guid.NewGuid();
            // SelectedIndex 3 and EnumValue 3 give DayOfWeek.Wednesday, since Sunday is 0.
            GeneralObject obj = Schema.Build(Schema.Element(id, "Day", "norvavia.CSharp.Controls.Controls.TypeEnum, norvavia.CSharp.Controls",
                "Type='System.DayOfWeek" + Schema.Mscorlib + "' SelectedIndex='3' EnumValue='3' TriggerId='" + trigger + "'>", "Property='Attribute'"));
            List<object> sent = Updates(Field(obj, id, id));

            Field(obj, id, trigger).Value = true;

            Assert.Equal(DayOfWeek.Wednesday, obj.TryGetMember("Day"));
            Assert.Equal(new object[] { DayOfWeek.Wednesday }, sent);
        }

        [Fact]
        public void ConstructorBuildsOnceEveryTriggerInputHasAValue()
        {
            Guid id = Guid.NewGuid(), trigger = Guid.NewGuid(), major = Guid.NewGuid(), minor = Guid.NewGuid();
            string int32 = "System.Int32" + Schema.Mscorlib;
            // minor's DefaultValue of 0 does not count as a value. Building waits until both
            // trigger inputs are written.
            GeneralObject obj = Schema.Build(Schema.Element(id, "Version", Schema.Constructor,
                "Type='System.Version" + Schema.Mscorlib + "' TriggerId='" + trigger + "'>" +
                "<Parameter Id='" + major + "' Type='" + int32 + "' DefaultValue='' Trigger='True' /><Parameter Id='" + minor + "' Type='" + int32 + "' DefaultValue='0' Trigger='True' />"));
            List<object> built = Updates(Field(obj, id, id));

            Field(obj, id, major).Value = 1;
            Assert.Empty(built);
            Field(obj, id, minor).Value = 2;
            Assert.Equal(new object[] { new Version(1, 2) }, built);

            // Writing minor again and then the TriggerId gives exactly one more build, 1.3.
            Field(obj, id, minor).Value = 3;
            Field(obj, id, trigger).Value = true;
            Assert.Equal(new object[] { new Version(1, 2), new Version(1, 3) }, built);
        }

        [Fact]
        public void MethodCallsTheInstanceMethodOfItsTarget()
        {
            Guid id = Guid.NewGuid(), result = Guid.NewGuid(), target = Guid.NewGuid(), start = Guid.NewGuid();
            // Substring is called on target with start as its argument. start defaults to 2 and is
            // not a trigger.
            GeneralObject obj = Schema.Build(Schema.Element(id, "Substring", Schema.Method,
                "Type='System.String" + Schema.Mscorlib + "' Function='Substring'><Return Id='" + result + "' />" +
                "<Parameter Id='" + target + "' Type='System.String" + Schema.Mscorlib + "' DefaultValue='' Trigger='True' />" +
                "<Parameter Id='" + start + "' Type='System.Int32" + Schema.Mscorlib + "' DefaultValue='2' Trigger='False' />"));

            // Writing the trigger parameter target runs the call with the default start:
            // "hello".Substring(2) is "llo".
            Field(obj, id, target).Value = "hello";
            Assert.Equal("llo", Field(obj, id, result).Value);

            // Writing start alone runs nothing. Writing the element's own connector reruns the
            // call, and Substring(4) is "o".
            Field(obj, id, start).Value = 4;
            Field(obj, id, id).Value = true;
            Assert.Equal("o", Field(obj, id, result).Value);
        }

        [Fact]
        public void ProjectorUtilitiesRunAsProjectors()
        {
            string utils = "norvavia.CSharp.Controls.Projector.Utils, norvavia.CSharp.Controls";
            string variable = typeof(IVariable).AssemblyQualifiedName;
            Guid forEach = Guid.NewGuid(), collection = Guid.NewGuid(), item = Guid.NewGuid(), end = Guid.NewGuid();
            Guid typeOf = Guid.NewGuid(), typeName = Guid.NewGuid(), type = Guid.NewGuid();
            Guid attribute = Guid.NewGuid(), node = Guid.NewGuid(), name = Guid.NewGuid(), value = Guid.NewGuid();
            GeneralObject obj = Schema.Build(
                Schema.Element(forEach, "ForEach", Schema.Projector, "Type='" + utils + "' Function='ForEach'>" +
                    "<Parameter Id='" + collection + "' Type='System.Object" + Schema.Mscorlib + "' DefaultValue='' Trigger='True' />" +
                    "<Parameter Id='" + item + "' Type='" + variable + "' DefaultValue='' Trigger='False' />" +
                    "<Parameter Id='" + end + "' Type='" + variable + "' DefaultValue='' Trigger='False' />") +
                Schema.Call(typeOf, utils, "GetPrimitiveType", type, typeName, "System.String" + Schema.Mscorlib) +
                Schema.Call(attribute, utils, "GetAttribute", value, node, typeof(XmlNode).AssemblyQualifiedName, name, "System.String" + Schema.Mscorlib));
            List<object> items = Updates(Field(obj, forEach, item));
            List<object> types = Updates(Field(obj, typeOf, type));
            List<object> values = Updates(Field(obj, attribute, value));

            // ForEach writes each item to the item connector in order, then true to end.
            Field(obj, forEach, collection).Value = new[] { "a", "b" };
            Assert.Equal(new object[] { "a", "b" }, items);
            Assert.Equal(true, Field(obj, forEach, end).Value);

            Field(obj, typeOf, typeName).Value = "Int32";
            // "Int32" resolves to Int32, but the keyword "int" falls back to Object.
            Field(obj, typeOf, typeName).Value = "int";
            Assert.Equal(new object[] { typeof(int), typeof(object) }, types);

            XmlNode element = Schema.Doc("<Item Name='n' />").DocumentElement;
            Field(obj, attribute, node).Value = element;
            Field(obj, attribute, name).Value = "Name";
            Field(obj, attribute, name).Value = "Missing";
            Field(obj, attribute, node).Value = element;
            // Of the four writes only two publish: "n" for Name, and null for an attribute the
            // node lacks.
            Assert.Equal(new object[] { "n", null }, values);
        }
    }
}
