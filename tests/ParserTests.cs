/*
 * Checks MemLibParser.Exec, which compiles C# source, runs the method that DynamicMethod picks
 * with the arguments given, and reports compile errors through an out string.
 */
using MemLib.Classes.Enums;
using MemLib.Utility;
using Xunit;

namespace Tests
{
    public class ParserTests
    {
        [Fact]
        public void ExecRunsTheNamedMethodOfTheFirstPublicType()
        {
            string error;
            object result = MemLibParser.Exec(
                "public class Rule { public string Execute(int a, int b) { return MemLib.Classes.Enums.ErrorType.Warning + \":\" + a * b; } }",
                DynamicMethod.Execute, new object[] { 6, 7 }, out error);

            // 6 * 7 gives 42, joined after the enum name Warning, and an empty error string means
            // the run succeeded.
            Assert.Equal("Warning:42", result);
            Assert.Equal("", error);
        }

        [Fact]
        public void ExecReturnsNullWithTheCompileErrors()
        {
            string error;
            object result = MemLibParser.Exec("public class Rule\n{\n    public bool Validate() { return missing; }\n}", DynamicMethod.Validate, new object[0], out error);

            Assert.Null(result);
            Assert.Matches(@"^3:\d+ .*missing", error);
        }
    }
}
