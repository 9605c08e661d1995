using System;
using norvavia.LIB;
using norvavia.LIB.Class;
using norvavia.LIB.Interface;
using Xunit;

namespace norvavia.Tests
{
    public class ModuleMethodTests
    {
        /// <summary>
        /// Main holds a Module of a sub-module whose public method Negate feeds its input through
        /// a projector to its output, and a ModuleMethodControl calling methodId on it.
        /// </summary>
        /// <param name="extra">When set, an output the method does not return, placed before output
        /// in Index order.</param>
        private static IObjectElement Caller(Guid methodId, Guid input, Guid output, Guid extra = default(Guid))
        {
            Guid subId = Guid.NewGuid(), method = Guid.NewGuid(), methodIn = Guid.NewGuid(), methodOut = Guid.NewGuid();
            Guid negate = Guid.NewGuid(), negateIn = Guid.NewGuid(), negateOut = Guid.NewGuid(), module = Guid.NewGuid(), caller = Guid.NewGuid();
            string int32 = "System.Int32" + Schema.Mscorlib;
            // The method's Int32 parameters are connected to a Decimal.Negate call, so values
            // cross between int and decimal at the connections. 12 comes back as -12 in the Int32
            // result.
            string sub = Schema.Xml(subId,
                "<ObjectElement Id='" + method + "' Name='Negate' ControlType='norvavia.System.Controls.Controls.ObjectMethod, norvavia.System.Controls' Access='Public' Property='Method'><ControlInit>" +
                "<InputParameter Id='" + methodIn + "' Name='value' Type='" + int32 + "' TypeName='Int32' />" +
                "<OutputParameter Id='" + methodOut + "' Name='result' Type='" + int32 + "' TypeName='Int32' /></ControlInit></ObjectElement>" +
                Schema.Call(negate, "System.Decimal" + Schema.Mscorlib, "Negate", negateOut, negateIn, "System.Decimal" + Schema.Mscorlib),
                Schema.Connection(methodIn, negateIn) + Schema.Connection(negateOut, methodOut));
            // The trigger ids of the Module are fresh and never written. The Module finds the
            // sub-module through SchemaId.
            string main = Schema.Xml(Guid.NewGuid(),
                Schema.Element(module, "Calculator", "norvavia.System.Controls.Controls.Module, norvavia.System.Controls",
                    "TrigerId='" + Guid.NewGuid() + "' TriggerData='" + Guid.NewGuid() + "' SchemaId='" + subId + "'>", "Property='Control'") +
                Schema.Element(caller, "Negate", "norvavia.System.Controls.Controls.ModuleMethodControl, norvavia.System.Controls",
                    "CopyObjectId='" + module + "' MethodId='" + (methodId == Guid.Empty ? method : methodId) + "'>" +
                    "<InputParameter Id='" + input + "' Name='value' Type='" + int32 + "' Trigger='True' />" +
                    "<OutputParameter Id='" + output + "' Name='result' Type='" + int32 + "' Index='" + (extra == Guid.Empty ? 0 : 1) + "' />" +
                    (extra == Guid.Empty ? "" : "<OutputParameter Id='" + extra + "' Name='remainder' Type='" + int32 + "' Index='0' />"), "Property='Control'"));
            // Main.xml is the application's schema. Sub.xml is only reached through the Module's
            // SchemaId.
            string package = Schema.Package("Application.moddc", Schema.Application("Main.xml"), "Main.xml", main, "Sub.xml", sub);
            // Returns the calling element from Main, not the Module.
            return (new ProgramModule(package).TryGetMember("Main") as IGeneralObject).TryGetElement(caller);
        }

        [Fact]
        public void ModuleMethodControlRunsTheModulesMethod()
        {
            Guid input = Guid.NewGuid(), output = Guid.NewGuid();
            IObjectElement caller = Caller(Guid.Empty, input, output);

            // The input has Trigger='True', so writing it runs the call.
            caller.GetField(input).Value = 12;

            Assert.Equal(-12, caller.GetField(output).Value);

            // result now has Index 1 behind the extra output at Index 0.
            Guid extra = Guid.NewGuid();
            caller = Caller(Guid.Empty, input, output, extra);
            caller.GetField(input).Value = 5;
            // result is still filled, and the output the method does not return stays null.
            Assert.Equal(-5, caller.GetField(output).Value);
            Assert.Null(caller.GetField(extra).Value);
        }

        [Fact]
        public void ACallOfAMethodTheModuleLacksLeavesTheOutputsUnset()
        {
            Guid input = Guid.NewGuid(), output = Guid.NewGuid();
            // A fresh id names no method of the module. The call then leaves the output null
            // instead of throwing.
            IObjectElement caller = Caller(Guid.NewGuid(), input, output);

            caller.GetField(input).Value = 12;

            Assert.Null(caller.GetField(output).Value);
        }
    }
}
