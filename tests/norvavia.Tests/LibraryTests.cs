using System;
using System.Collections.Generic;
using norvavia.LIB;
using norvavia.LIB.Class;
using Xunit;

namespace norvavia.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void GetFirstReplyStopsAtTheFirstListenerThatAnswers()
        {
            // A fresh channel name keeps listeners added to the shared BroadcastService by other
            // tests off this channel.
            string name = Guid.NewGuid().ToString();
            List<string> called = new List<string>();
            Channel channel = BroadcastService.GetChannel(name);
            channel.ChannelMessage += (sender, e) => called.Add("silent");
            // Each message is an object array: index 0 is the variable to write a reply into,
            // index 1 is the value sent.
            channel.ChannelMessage += (sender, e) => { object[] m = (object[])e.Value; called.Add("answer"); ((IVariable)m[0]).Value = "reply to " + m[1]; };
            channel.ChannelMessage += (sender, e) => called.Add("late");

            // GetFirstReply stops after the first listener that writes a reply, so "late" is never
            // called.
            Assert.Equal("reply to x", BroadcastService.GetFirstReply(name, "x"));
            Assert.Equal(new[] { "silent", "answer" }, called);

            object[] message = null;
            channel.ChannelMessage += (sender, e) => message = (object[])e.Value;
            called.Clear();
            // A plain broadcast reaches every listener whether or not one replies.
            BroadcastService.BroadcastToAllListerner(name, 5);
            Assert.Equal(new[] { "silent", "answer", "late" }, called);
            Assert.Equal(5, message[1]);
        }

        [Fact]
        public void CleanUpDropsOnlyChannelsWithoutListeners()
        {
            Channel used = BroadcastService.GetChannel("used " + Guid.NewGuid());
            used.ChannelMessage += (sender, e) => { };
            string unusedName = "unused " + Guid.NewGuid();
            Channel unused = BroadcastService.GetChannel(unusedName);

            BroadcastService.CleanUp();

            // CleanUp dropped the channel that had no listeners, so GetChannel makes a new one.
            // The channel with a listener keeps it.
            Assert.NotSame(unused, BroadcastService.GetChannel(unusedName));
            Assert.Equal(1, used.NumberListerner());
        }

        [Fact]
        public void ConnectionVariableConvertsToItsTypeAndReportsEachUpdate()
        {
            IVariable variable = new ConnectionVariable(typeof(int));
            List<string> events = new List<string>();
            variable.VariableBeforeUpdate += (sender, e) => events.Add("before " + e.Value);
            variable.VariableUpdate += (sender, e) => events.Add("update " + e.Value + " from " + e.ValueOrigin);

            // The string "12" is converted to the variable's Int32 type.
            variable.SetValue("12", "origin");
            Assert.Equal(12, variable.Value);
            Assert.True(variable.DataReady);

            // A failed conversion keeps 12 and logs an error naming Int32. It still raises
            // VariableBeforeUpdate with the raw text, but not VariableUpdate.
            string log = Schema.ErrorLog(() => variable.SetValue("twelve", "origin"));
            Assert.Equal(12, variable.Value);
            Assert.Contains("twelve", events[2]);
            Assert.Contains("Int32", log);

            // InitValue followed by SendUpdate adds one before event carrying 12 and one update
            // carrying 7 with an empty origin.
            variable.InitValue(7);
            variable.SendUpdate();
            Assert.Equal(new[] { "before 12", "update 12 from origin", "before twelve", "before 12", "update 7 from " }, events);

            IVariable array = new ConnectionVariable(typeof(int[]));
            // An int[] variable keeps a single int as it is.
            array.Value = 5;
            Assert.Equal(5, array.Value);
        }

        [Fact]
        public void ManualConnectionVariableReportsChangesApartFromItsManualUpdate()
        {
            ManualConnectionVariable variable = new ManualConnectionVariable(typeof(double));
            List<string> events = new List<string>();
            variable.VariableBeforeUpdate += (sender, e) => events.Add("before " + e.Value);
            variable.ValueChaged += (sender, e) => events.Add("changed " + e.Value);
            variable.VariableUpdate += (sender, e) => events.Add("update " + e.Value);

            // SetValue raises the before and changed events, but never VariableUpdate.
            variable.SetValue("1.5", null);
            Schema.ErrorLog(() => variable.SetValue("x", null));
            variable.InitValue(2);
            variable.ManualSendUpdate();
            variable.SendUpdate();

            // Only the InitValue, ManualSendUpdate and SendUpdate steps add "before 1.5", "update
            // 2" and "changed 2". The failed "x" adds only its before event.
            Assert.Equal(new[] { "before 1.5", "changed 1.5", "before x", "before 1.5", "update 2", "changed 2" }, events);
            Assert.Equal(2.0, variable.Value);

            ManualConnectionVariable array = new ManualConnectionVariable(typeof(string[]));
            // A string[] variable keeps a single string as it is.
            array.Value = "one";
            Assert.Equal("one", array.Value);
        }
    }
}
