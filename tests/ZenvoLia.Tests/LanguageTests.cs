/*
 * Tests the language through ScriptEvaluator.EvaluateNow: operators and their precedence, host
 * variables, control flow, goto, typed functions and overloads, exceptions, return and end,
 * objects and static members, global functions, and the messages and positions of errors. Run and
 * Fails are shared with the other test classes through a static using. Variables written by a
 * script land in the collection passed in, which the tests then read back.
 */
using System;
using Xunit;
using ZenvoLia;

namespace ZenvoLia.Tests
{
    public class LanguageTests
    {
        /// <summary>
        /// Passes no global function resolver, so a call to a function that is neither declared nor
        /// built in fails.
        /// </summary>
        internal static IScriptObject Run(string script, ScriptVariableCollection variables = null)
        {
            return ScriptEvaluator.EvaluateNow(script, variables ?? new ScriptVariableCollection(), null);
        }

        internal static string Fails(string script, ScriptVariableCollection variables = null)
        {
            // Returns only the message; the position is in the exception's Where.
            return Assert.Throws<ScriptEvaluatorException>(() => Run(script, variables)).Message;
        }

        [Fact]
        public void ExpressionsAndOperators()
        {
            Assert.Equal(18, ScriptEvaluator.EvaluateNow("2 * ( 7 + 2 ); ").ToPrimitiveDouble());
            Assert.Equal(-3, Run("-(3);").ToPrimitiveDouble());
            Assert.Equal(1, Run("7 % 3;").ToPrimitiveDouble());
            Assert.True(Run("1 << 2 == 4;").ToPrimitiveBoolean());
            // 12 >> 1 is 6; with & above ^ above | as in C, 6 & 7 is 6, 2 ^ 2 is 0 and 6 | 0 is 6,
            // whereas left to right would give 4.
            Assert.Equal(6, Run("(12 >> 1) & 7 | 2 ^ 2;").ToPrimitiveDouble());
            Assert.False(Run("!((-12) == -12);").ToPrimitiveBoolean());
            Assert.True(Run("3 <= 3 && 2 > 1 || false;").ToPrimitiveBoolean());
            // a[0] on the empty array is never read because && stops at false; likewise y below is
            // never looked up.
            Assert.False(Run("a = new Array(); a.Length > 0 && a[0] > 1;").ToPrimitiveBoolean());
            Assert.True(Run("false && y || true;").ToPrimitiveBoolean());
            Assert.True(Run("a = new Array(); a.Length == 0 || a[0] > 1;").ToPrimitiveBoolean());
            // | binds tighter than &&, so it meets true and 1.
            Assert.Contains("Operator '|' cannot be applied to operands of type 'Boolean' and 'Number'", Fails("true && true | 1;"));
            Assert.True(Run("\"abc\" < \"abd\";").ToPrimitiveBoolean());
            Assert.True(Run("s=null; return (s==null);").ToPrimitiveBoolean());
            Assert.False(Run("a1=null; a2=5; return (a1==a2);").ToPrimitiveBoolean());
            // A script of only a comment yields null.
            Assert.Null(ScriptEvaluator.EvaluateNow("  // this is a comment\r\n  "));
            Assert.Equal(1, Run("// a comment ends here.\r\nif (true) x = 1; x;").ToPrimitiveDouble());
        }

        [Fact]
        public void VariablesAndHostVariables()
        {
            ScriptVariableCollection variables = new ScriptVariableCollection();
            variables["x"] = new ScriptNumber(1);
            // x++ yields the old value 1 and writes 2 into the host's collection.
            Assert.Equal(1, Run("x++;", variables).ToPrimitiveDouble());
            Assert.Equal(2, variables["x"].ToPrimitiveDouble());
            Run("y = x + 40;", variables);
            Assert.Equal(42, variables["y"].ToPrimitiveDouble());
        }

        [Fact]
        public void IfWhileForWithBreakAndContinue()
        {
            ScriptVariableCollection v = new ScriptVariableCollection();
            Run("if (false) x=1; else if (true) { x=2; } else x=3; z=0;", v);
            Assert.Equal(2, v["x"].ToPrimitiveDouble());
            Run("x=0; while (x<5){ x++; if (x == 3) break; else continue; } z=0;", v);
            Assert.Equal(3, v["x"].ToPrimitiveDouble());
            // The loop adds 0 through 5 for 15 and breaks when i is 6, which i keeps.
            Run("s=0; for (i=0; i<10; i++) { if (i>5) break; s = s + i; } z=0;", v);
            Assert.Equal(15, v["s"].ToPrimitiveDouble());
            Assert.Equal(6, v["i"].ToPrimitiveDouble());
        }

        [Fact]
        public void KeywordsAndKeysUnderACultureWithOtherCasingRules()
        {
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under tr-TR the current culture's upper case of "i" is not "I"; the script's
            // keywords and the dictionary key lookup must still match, giving inc twice, x = 2,
            // and "3|1".
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("tr-TR");
            try
            {
                Assert.Equal("3|1", Run("function Number inc(Number n) { return n + 1; } x = 0; while (x < 2) { if (true) x = inc(x); } d = new Dictionary(); d.Add(\"Item\", 1); String(x + 1) + \"|\" + d.Get(\"item\");").ToPrimitiveString());
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Goto()
        {
            ScriptVariableCollection v = new ScriptVariableCollection();
            // x becomes 1, jumps back, becomes 2, and then the jump is no longer taken.
            Run("x=0; myLabel: x++; if (x<2) goto myLabel;", v);
            Assert.Equal(2, v["x"].ToPrimitiveDouble());
            // The jump skips a:, so x = 0 + 10.
            Run("x = 0; goto b; a: x = 1; b: x = x + 10;", v);
            Assert.Equal(10, v["x"].ToPrimitiveDouble());
            Assert.Equal(4, Run("count = 0; again: count++; if (count < 4) goto again; return count;").ToPrimitiveDouble());
            // The skipped x = 1 leaves the 10 from the previous run in the shared collection.
            Assert.Equal(5, Run("goto skip; x = 1; skip: y = 2; z = 3; return y + z;", v).ToPrimitiveDouble());
            Assert.Equal(10, v["x"].ToPrimitiveDouble());
            // A label inside a function: k counts to 5 and the result is 10.
            Assert.Equal(10, Run("function Number countTo(Number limit) { k = 0; top: k = k + 1; if (k < limit) goto top; return k * 2; } return countTo(5);").ToPrimitiveDouble());
            ScriptEvaluatorException ex = Assert.Throws<ScriptEvaluatorException>(() => Run("x = 1;\r\n  goto nowhere;"));
            Assert.Equal("Could not find label 'nowhere'", ex.Message);
            Assert.Equal("line 2, column 3", ex.Where);
        }

        [Fact]
        public void TypedFunctionsAndOverloads()
        {
            // A function may be declared after its call; return stops before x=1.
            Assert.Equal(5, Run("return add(2,3);  function Number add(Number a, Number b){ return a + b;} x=1;").ToPrimitiveDouble());
            ScriptVariableCollection v = new ScriptVariableCollection();
            v["a"] = new ScriptString("outer");
            // The overload is chosen by argument types, and the parameter a does not change the
            // caller's a.
            Run("function String concat(String a, String b){ return a + b;} function String concat(String a, Number b){ return a + String(b);} s1=concat(\"abc\", \"def\"); s2=concat(\"abc\", 456);", v);
            Assert.Equal("abcdef", v["s1"].ToPrimitiveString());
            Assert.Equal("abc456", v["s2"].ToPrimitiveString());
            Assert.Equal("outer", v["a"].ToPrimitiveString());
        }

        [Fact]
        public void TryCatchFinallyAndThrow()
        {
            ScriptVariableCollection v = new ScriptVariableCollection();
            // The undefined xxxxx raises the error caught here; the catch variable does not
            // overwrite the outer ex, and finally still runs.
            Run("ex = 1; try { xxxxx } catch (ex) { x=2; msg=ex.message; } finally { y = 3; } z=4;", v);
            Assert.Contains("xxxxx", v["msg"].ToPrimitiveString());
            Assert.Equal(1, v["ex"].ToPrimitiveDouble());
            Assert.Equal(3, v["y"].ToPrimitiveDouble());
            // finally runs before the rethrown error reaches the outer catch, and f = 2 is
            // skipped.
            Run("try { try { throw new Exception(\"inner\"); } catch (e) { throw e; } finally { f = 1; } f = 2; } catch (e) { msg=e.message; }", v);
            Assert.Equal("inner", v["msg"].ToPrimitiveString());
            Assert.Equal(1, v["f"].ToPrimitiveDouble());
        }

        [Fact]
        public void ReturnAndEnd()
        {
            // Empty statements are allowed, and return ends the whole script with its value.
            Assert.Equal("hi", Run("; ; return \"hi\"; x = 1;").ToPrimitiveString());
            ScriptVariableCollection v = new ScriptVariableCollection();
            // end inside a function stops the whole script with a null result.
            Assert.Null(Run("function void innerEnd(){ end; } x = 1; innerEnd(); x = 2;", v));
            Assert.Equal(1, v["x"].ToPrimitiveDouble());
        }

        [Fact]
        public void NewMembersAndStaticMembers()
        {
            Assert.Equal(3, Run("new String(\"abc\").Length;").ToPrimitiveDouble());
            // The result is the value of the last statement, y = "abc" + 2.
            Assert.Equal("abc2", Run("a=new Array();a[1]=4;x=a+2;a[2]=\"abc\";y=a[2]+2;").ToPrimitiveString());
            Assert.Equal(5, Run("Math.Abs(-5);").ToPrimitiveDouble());
            Assert.Equal(Math.PI, Run("Math.PI;").ToPrimitiveDouble());
        }

        [Fact]
        public void GlobalFunctionsAndBuiltIns()
        {
            // Built-in conversion names match in any case, as number shows.
            Assert.Equal(12, Run("number(\"11\") + 1;").ToPrimitiveDouble());
            Assert.Equal("7", Run("String(7);").ToPrimitiveString());
            Assert.True(Run("Boolean(\"true\");").ToPrimitiveBoolean());
            // The host resolves only Twice; UndefinedMember for any other name makes the evaluator
            // raise an error naming the function.
            GlobalFunctionEvaluatorDelegate host = delegate (string name, IScriptObject[] args, out IScriptObject result) {
                result = name == "Twice" ? new ScriptNumber(args[0].ToPrimitiveDouble() * 2) : null;
                return result == null ? ScriptObjectInvokeResult.UndefinedMember : ScriptObjectInvokeResult.Success;
            };
            Assert.Equal(8, ScriptEvaluator.EvaluateNow("Twice(4);", null, host).ToPrimitiveDouble());
            Assert.Contains("Nope", Assert.Throws<ScriptEvaluatorException>(() => ScriptEvaluator.EvaluateNow("Nope(4);", null, host)).Message);
        }

        [Theory]
        [InlineData("\"ab\"=1;", "lvalue")]
        [InlineData("Math.abc=1;", "abc")]
        [InlineData("break;", "break")]
        [InlineData("if 1==2;", "Missing '('")]
        [InlineData("{x=1;", "Missing matching }")]
        [InlineData("new Math()", "constructor")]
        [InlineData("number(\"11\", ;", "missing ')'")]
        [InlineData("function add(Number a, Number b){ return a + b;} x=1;", "return type")]
        [InlineData("try { x=1xx } finally { y = 2; }", "; expected")]
        [InlineData("try { x=1xx } catch (ex) { y=2xx; }", "; expected")]
        [InlineData("Math.Abs(null);", "error")]
        [InlineData("y = 1 + z;", "'z' does not exist")]
        [InlineData("s = \"open;", "Missing closing")]
        [InlineData("x = 1 # 2;", "Unexpected character")]
        [InlineData("function Number f(Number a, Number a) { return a; }", "duplicate")]
        [InlineData("if (1) x = 2;", "must result in a boolean")]
        [InlineData("1 + true;", "'+' operator")]
        [InlineData("throw 5;", "type Exception")]
        public void ErrorsNameTheProblemAndItsPlace(string script, string expected)
        {
            ScriptEvaluatorException ex = Assert.Throws<ScriptEvaluatorException>(() => Run(script));
            Assert.Contains(expected, ex.Message);
            // The position is kept out of Message and given as Where, which must be exactly one
            // line and column.
            Assert.DoesNotContain("(line", ex.Message);
            Assert.Matches(@"^line \d+, column \d+$", ex.Where);
        }
    }
}
