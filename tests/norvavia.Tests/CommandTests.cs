using System;
using System.Windows.Input;
using norvavia.LIB;
using norvavia.LIB.Interface;
using Xunit;

namespace norvavia.Tests
{
    public class CommandTests
    {
        [Fact]
        public void CommandAsksItsConnectorsAndSendsItsParameter()
        {
            // Eight fresh ids, so nothing here can collide with another test's schema.
            Guid id = Guid.NewGuid(), parameter = Guid.NewGuid(), result = Guid.NewGuid(), changed = Guid.NewGuid();
            Guid isEmpty = Guid.NewGuid(), text = Guid.NewGuid(), empty = Guid.NewGuid(), saved = Guid.NewGuid();
            // The CanExecute parameter feeds IsNullOrEmpty and its result feeds CanExecuteResult,
            // so CanExecute returns whatever the schema computes from the parameter.
            GeneralObject obj = Schema.Build(
                Schema.Element(id, "Save", "norvavia.WPF.Controls.ControlObjects.Command, norvavia.WPF.Controls.ControlObject",
                    "CanExecuteParameterId='" + parameter + "' CanExecuteResultId='" + result + "' CanExecuteChangedId='" + changed + "'>", "Access='Public' Property='Attribute'") +
                Schema.Call(isEmpty, "System.String" + Schema.Mscorlib, "IsNullOrEmpty", empty, text, "System.String" + Schema.Mscorlib) +
                Schema.Attribute(saved, "Saved", "System.Object"),
                Schema.Connection(parameter, text) + Schema.Connection(empty, result) + Schema.Connection(id, saved));
            ICommand command = (ICommand)obj.TryGetMember("Save");
            IObjectElement element = obj.TryGetElement(id);
            int raised = 0;
            command.CanExecuteChanged += (sender, e) => raised++;

            // "" gives true and "text" gives false, both through the IsNullOrEmpty call.
            Assert.True(command.CanExecute(""));
            Assert.False(command.CanExecute("text"));
            // Any value written to the CanExecuteChanged connector raises CanExecuteChanged
            // exactly once.
            element.GetField(changed).Value = 1;
            Assert.Equal(1, raised);

            command.Execute("document");
            Assert.Equal("document", obj.TryGetMember("Saved"));
            // After Execute every connector of the command reads null again.
            foreach (Guid connector in new[] { parameter, result, changed, id })
                Assert.Null(element.GetField(connector).Value);
        }
    }
}
