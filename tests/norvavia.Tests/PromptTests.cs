using System.Collections.Generic;
using norvavia.CSharp.Script.Controls.CSharpEditor;
using Xunit;

namespace norvavia.Tests
{
    public class PromptTests
    {
        /// <summary>
        /// Wraps the editor text the way OnTextEntered does and asks at the caret after typed.
        /// </summary>
        private static List<string> PromptAfter(string typed, string rest)
        {
            // The method body is left open so that typed ends at the caret. rest closes the method
            // and the code after it closes the class and namespace.
            string code = "using System;\nnamespace Project.Scripts\n{\nstatic public class Script\n{\n";
            string text = "public static int Run(int total)\n{\nint counter = total;\n" + typed;
            // The caret offset is code plus text, right after typed. Only mscorlib is referenced.
            return CSharpScriptEditor.Prompt(code + text + rest + "\n}\n}", code.Length + text.Length, new[] { typeof(object).Assembly.Location });
        }

        [Fact]
        public void PromptGivesMembersAfterADotAndNamesInScopeAtAWord()
        {
            List<string> members = PromptAfter("System.Console.", "\nreturn 0;\n}");
            Assert.Contains("WriteLine", members);
            Assert.DoesNotContain("Run", members);
            // Overloads such as WriteLine appear once, so the list has no duplicates.
            Assert.Equal(members.Count, new HashSet<string>(members).Count);

            List<string> names = PromptAfter("c", "\n}");
            Assert.Contains("counter", names);
            Assert.Contains("total", names);
            Assert.Contains("Console", names);

            List<string> instance = PromptAfter("\"text\".", "\n}");
            Assert.Contains("Length", instance);
            // A string instance offers instance members like Length but not static ones like
            // Format.
            Assert.DoesNotContain("Format", instance);
            Assert.Contains("Collections", PromptAfter("System.", "\n}"));
            // An unresolved receiver gives an empty list rather than an error.
            Assert.Empty(PromptAfter("undefinedThing.", "\n}"));
        }
    }
}
