using System.Linq;
using norvavia.CSharp.Script.Controls.CSharpEditor;
using Xunit;

namespace norvavia.Tests
{
    public class PromptTests
    {
        [Fact]
        public void Smoke()
        {
            string code = "using System;\nnamespace P.S\n{\nstatic public class C\n{\npublic static void Run() { int count = 1; System.Console.";
            var names = CSharpScriptEditor.Prompt(code + " }\n}\n}", code.Length, new[] { typeof(object).Assembly.Location });
            Assert.Contains("WriteLine", names);
        }
    }
}
