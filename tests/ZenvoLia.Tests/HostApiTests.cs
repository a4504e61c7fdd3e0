/*
 * Tests what a host uses to extend scripts: its own types registered under script names, arrays
 * whose writes call back into the host, type metadata for a script editor, display and
 * script-builder texts, serialization and cloning of the built-in types, and objects from another
 * AppDomain that must stay alive for a whole evaluation. The classes declared before HostApiTests
 * are host types for these tests, and ScriptCounter's static Step is shared state that a test has
 * to reset.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Lifetime;
using System.Threading;
using Xunit;
using ZenvoLia;
using static ZenvoLia.Tests.LanguageTests;

namespace ZenvoLia.Tests
{
    /// <summary>
    /// Step is static, so it is shared by every counter in every evaluation; Next reads it at each
    /// call, so changing it affects counters made earlier.
    /// </summary>
    [ScriptObjectClass("Counter", "A host type.")]
    public class ScriptCounter : ScriptObject
    {
        int _count;
        static ScriptNumber _step = new ScriptNumber(1);

        public ScriptCounter(ScriptNumber start) { _count = (int)start; }

        [ScriptObjectMethod("Next", "Counts one step on.")]
        public ScriptNumber Next() { _count += (int)_step; return new ScriptNumber(_count); }

        [ScriptObjectMethod("Twice", "Doubles a number.")]
        public static ScriptNumber Twice(ScriptNumber n) { return new ScriptNumber(2 * (double)n); }

        [ScriptObjectProperty("Step", "The step of every counter.")]
        public static ScriptNumber Step { get { return _step; } set { _step = value; } }

        [ScriptObjectMethod("Either", "The first value that is set.")]
        public static IScriptObject Either(IScriptObject first, IScriptObject second) { return first ?? second; }
    }

    // a host type that keeps its state through the base class's serialization
    [Serializable]
    public class Tally : ScriptMarshalByRefObject
    {
        int _count;
        public Tally(int count) { _count = count; }
        /// <summary>
        /// Hands the serialized data to the base class; SerializationAndCloning expects a clone of
        /// Tally(7) to print 7.
        /// </summary>
        protected Tally(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        public override string ToPrimitiveString() { return _count.ToString(); }
    }

    // a host's array, whose indexer is the base class's
    public class DriverArray : ScriptArrayMarshalByReference { }

    // lives in a second AppDomain, whose leases expire after a second
    public class RemoteHost : ScriptMarshalByRefObject
    {
        public RemoteHost()
        {
            // These settings apply to the AppDomain the object is created in: leases last one
            // second, each call renews for one second, and expiry is checked every 100 ms.
            LifetimeServices.LeaseTime = TimeSpan.FromSeconds(1);
            LifetimeServices.RenewOnCallTime = TimeSpan.FromSeconds(1);
            LifetimeServices.LeaseManagerPollTime = TimeSpan.FromMilliseconds(100);
        }

        [ScriptObjectProperty("Domain", "The AppDomain the object lives in.")]
        public ScriptString Domain { get { return new ScriptString(AppDomain.CurrentDomain.FriendlyName); } }

        [ScriptObjectMethod("Make", "Makes another object in this AppDomain.")]
        public RemoteHost Make() { return new RemoteHost(); }
    }

    public class HostApiTests
    {
        [Fact]
        public void HostRegisteredTypes()
        {
            ScriptObjectTypeInfoCollection types = new ScriptObjectTypeInfoCollection();
            // ScriptCounter is registered three ways: by type as Counter, by assembly and full
            // type name as Counter2, and by type under the built-in name String.
            types.Add(typeof(ScriptCounter), "Counter");
            types.Add(typeof(ScriptCounter).Assembly, typeof(ScriptCounter).FullName, "Counter2");
            types.Add(typeof(ScriptCounter), "String");
            // c starts at 5 and Next gives 6; with Step 3, n is 9; Twice(3) is 6; new
            // Counter2(0).Next() is 3; new String("ab").Length is 2, so the built-in String is not
            // replaced; Either(null, 4) is 4.
            IScriptObject result = ScriptEvaluator.EvaluateNow("c = new Counter(5); c.Next(); Counter.Step = 3; n = c.Next(); n + Counter.Twice(Counter.Step) + new Counter2(0).Next() + new String(\"ab\").Length + Counter.Either(null, 4);", null, null, types);
            Assert.Equal(9 + 6 + 3 + 2 + 4, result.ToPrimitiveDouble());
            // Step is static, so it is set back to 1 for other tests.
            ScriptCounter.Step = new ScriptNumber(1);
            Assert.Contains("'Counter.Nope' is not defined", Assert.Throws<ScriptEvaluatorException>(() => ScriptEvaluator.EvaluateNow("Counter.Nope = 1;", types)).Message);
            // Run passes no type collection, so Counter is unknown there.
            Assert.Contains("'Counter' does not exist", Fails("new Counter(1);"));
        }

        [Fact]
        public void ArrayWriteCallbacksReachTheHost()
        {
            List<string> calls = new List<string>();
            ScriptVariableCollection v = new ScriptVariableCollection();
            v["numbers"] = new ScriptArrayMarshalByReference(new double[] { 1, 2, 3 }, (ScriptArraySetDoubleCallback)((i, value) => calls.Add(i + "=" + value)), 0);
            // names starts at index 5, so names[5] is "a" and names[6] is "b"; its callback
            // receives the index as a script object.
            v["names"] = new ScriptArrayMarshalByReference(new string[] { "a", "b" }, (ScriptArraySetScriptStringCallback)((i, value) => calls.Add(i.ToPrimitiveString() + "=" + value.ToPrimitiveString())), 5);
            v["flags"] = new ScriptArrayMarshalByReference(new bool[] { false }, (ScriptArraySetBooleanCallback)((i, value) => calls.Add(i + "=" + value)), 0);
            v["fixed"] = new ScriptArrayMarshalByReference(new double[] { 1, 2, 3 }, 0);
            // numbers[1] is now 7, names[5] is still "a" of length 1 and fixed[0] is 1, so the sum
            // is 9.
            Assert.Equal(9, Run("numbers[1] = 7; names[6] = \"z\"; flags[0] = true; numbers[1] + names[5].Length + fixed[0];", v).ToPrimitiveDouble());
            // Each write calls its callback once with the script's index, so names reports 6 and
            // not its element position.
            Assert.Equal(new[] { "1=7", "6=z", "0=True" }, calls);
            // An array built without a callback is read only.
            Assert.Contains("read only", Fails("fixed[0] = 5;", v));
            Assert.Contains("outside the range of 0 to 2", Fails("numbers[3] = 5;", v));
            v["fixedValues"] = new ScriptArrayMarshalByValue(new double[] { 1, 2, 3 }, 0, false);
            // "{0}" becomes the array's own name, so Remove receives one of the array's own
            // elements.
            foreach (string change in new[] { "Add(4)", "Insert(0, 4)", "Remove({0}[0])", "RemoveAt(0)", "Clear()" })
            {
                foreach (string name in new[] { "fixed", "fixedValues" })
                {
                    Assert.Contains("read only", Fails(name + "." + string.Format(change, name) + ";", v));
                    // A refused change leaves the contents as they were.
                    Assert.Equal("1,2,3", v[name].ToPrimitiveString());
                }
            }
            v["driver"] = new DriverArray();
            Assert.Equal(4, Run("driver[0] = 3; driver[0] + 1;", v).ToPrimitiveDouble());
            v["gaps"] = new ScriptArrayMarshalByReference();
            // Writes at 3 and 4 into an empty array followed by RemoveAt(0) are expected to leave
            // lowest index 2 and the values 5,6.
            Assert.Equal("2|5,6", Run("gaps[3] = 5; gaps[4] = 6; gaps.RemoveAt(0); gaps.LowestIndex + \"|\" + gaps;", v).ToPrimitiveString());
            v["list"] = new ScriptArrayMarshalByReference();
            // Add gives 1 and then 1,2; Insert(1, 9) gives 1,9,2; Insert(3, 7) appends as 1,9,2,7;
            // Remove(5) finds no 5 and changes nothing without an error.
            Assert.Equal("1,9,2,7|4", Run("list.Add(1); list.Add(2); list.Insert(1, 9); list.Insert(3, 7); list.Remove(5); list + \"|\" + list.Length;", v).ToPrimitiveString());
        }

        [Fact]
        public void TypeMetadataForAScriptEditor()
        {
            // Only the call with both flags true lists ScriptArrayMarshalByReference.
            Type[] visible = ScriptObject.GetScriptObjectTypes(false, false);
            Type[] all = ScriptObject.GetScriptObjectTypes(true, true);
            Assert.Contains(typeof(ScriptString), visible);
            Assert.DoesNotContain(typeof(ScriptArrayMarshalByReference), visible);
            Assert.Contains(typeof(ScriptArrayMarshalByReference), all);
            Assert.DoesNotContain(visible, t => t.Name == "ScriptArray");
            foreach (Type t in all)
            {
                // ValidateScriptBuilderTexts throws FormatException on malformed texts, so this
                // loop fails on any type whose attributes carry them.
                ScriptObject.GetScriptObjectConstructors(t);
                ScriptObjectPropertyAttribute.ValidateScriptBuilderTexts(t);
            }
            Assert.Equal("Represents text; that is, a series of characters.", ScriptObject.GetScriptObjectDescription(typeof(ScriptString)));
            Assert.Equal("Dictionary", new ScriptDictionary().ScriptObjectDisplayName);
            Assert.Equal("DateTime", ScriptObject.GetScriptObjectMethods(typeof(ScriptDateTime)).Find(m => m.MethodName == "AddDays").ShortReturnTypeName);
            // The lowercase key "length" finds the String property that scripts call Length.
            ScriptObjectPropertyInfo length = ScriptObject.GetScriptObjectProperties(typeof(ScriptString))["length"];
            Assert.Equal("ScriptNumber", length.TypeName);
            Assert.False(length.IsArray);
            Assert.Equal(2, ScriptObject.GetScriptObjectConstructors(typeof(ScriptString)).Count);
            // A plain .net type is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => ScriptObject.GetScriptObjectMethods(typeof(string)));
        }

        public class Editor : ScriptObject
        {
            [ScriptObjectProperty("Names", "", 0, 3, null, null, typeof(ScriptString), 0, 3, "Names")]
            public IScriptArray Names { get { return new ScriptArrayMarshalByValue(new[] { "a", "b" }, 1); } }

            [ScriptObjectProperty("Level", "", "{VALUE|1}", "{VALUE|1|2}")]
            public ScriptNumber Level { get { return new ScriptNumber(); } }
        }

        public class EscapedEditor : ScriptObject
        {
            [ScriptObjectProperty("Level", "", "{{NAME}} is {VALUE|1}", "{{")]
            public ScriptNumber Level { get { return new ScriptNumber(); } }
        }

        [Fact]
        public void DisplayTextsAndScriptBuilderTexts()
        {
            ScriptObjectPropertyAttribute names = ScriptObject.GetScriptObjectProperties(typeof(Editor))["Names"].Attribute;
            // The display array is expected to hold three entries, null before "a" and "b",
            // although Names holds only two values.
            Assert.Equal(new[] { null, "a", "b" }, names.GetDisplayTextArray(new Editor()));
            // Editor's Level texts break the VALUE macro's parameter count, so validation throws
            // FormatException.
            Assert.Contains("VALUE macro must have 2 parameters", Assert.Throws<FormatException>(() => ScriptObjectPropertyAttribute.ValidateScriptBuilderTexts(typeof(Editor))).Message);
            // The doubled braces in EscapedEditor's texts are expected to validate without an
            // exception.
            ScriptObjectPropertyAttribute.ValidateScriptBuilderTexts(typeof(EscapedEditor));
        }

        [Fact]
        public void SerializationAndCloning()
        {
            ScriptDictionary dictionary = new ScriptDictionary();
            dictionary.Add(new ScriptString("k"), new ScriptNumber(1));
            System.Data.DataTable table = new System.Data.DataTable("t");
            table.Columns.Add("c");
            table.Rows.Add("v");
            IScriptObject[] objects = {
                new ScriptString("s"), new ScriptNumber(2), new ScriptBoolean(true), new ScriptDateTime(new DateTime(2024, 1, 2)),
                new ScriptTimeSpan(TimeSpan.FromHours(1)), new ScriptByteArray(new byte[] { 1, 2 }), new ScriptArrayMarshalByValue(new double[] { 1, 2 }, 0),
                new ScriptArrayMarshalByReference(new double[] { 3, 4 }, 0), dictionary, new ScriptDataTable(table), new ScriptRegEx(new ScriptString("a+"), new ScriptNumber(1)),
                new ScriptException(new ScriptString("boom")), new ScriptImage(new ScriptNumber(2), new ScriptNumber(3)) };
            // texts[i] is the expected ToPrimitiveString of objects[i] and of each of its copies;
            // the DateTime entry uses the current culture.
            string[] texts = { "s", "2", "true", new DateTime(2024, 1, 2).ToString(), "1:00:00", "{Data Length=2 bytes}", "1,2", "3,4", "Count = 1", "Row Count = 1", "ZenvoLia.ScriptRegEx", "ZenvoLia.ScriptException", "{2 x 3, 141 bytes}" };
            for (int i = 0; i < objects.Length; i++)
            {
                IScriptObject o = objects[i];
                object ownClone = o is ScriptObject ? ((ScriptObject)o).Clone() : ((ScriptMarshalByRefObject)o).Clone();
                // Four copies per object: Clone, CloneLocally, a round trip through Serialize and
                // Deserialize, and the object's own Clone; each must be a new instance with the
                // same text.
                foreach (object copy in new[] { ScriptObject.Clone(o), ScriptObject.CloneLocally(o), ScriptObject.Deserialize(o.Serialize()), ownClone })
                {
                    Assert.NotSame(o, copy);
                    Assert.Equal(texts[i], ((IScriptObject)copy).ToPrimitiveString());
                }
            }
            ScriptDictionary dictionaryCopy = (ScriptDictionary)ScriptObject.Clone(dictionary);
            // Adding to the copy leaves the original at one entry, so the clone does not share the
            // dictionary's contents.
            dictionaryCopy.Add(new ScriptString("K2"), new ScriptNumber(2));
            Assert.Equal(1, dictionary.CountInternal);
            Assert.Equal(1, dictionaryCopy.Get("k").ToPrimitiveDouble());
            // The regex option given as 1 and the exception message survive cloning.
            Assert.True(((ScriptRegEx)ScriptObject.Clone(objects[10])).IsCaseInsensitive);
            Assert.Equal("boom", ((ScriptException)ScriptObject.Clone(objects[11])).Message.ToPrimitiveString());
            Assert.Equal("7", ((IScriptObject)ScriptObject.Clone(new Tally(7))).ToPrimitiveString());
            ScriptVariableCollection v = new ScriptVariableCollection();
            v["values"] = (IScriptObject)ScriptObject.Clone(new ScriptArrayMarshalByValue());
            v["references"] = (IScriptObject)ScriptObject.Clone(new ScriptArrayMarshalByReference());
            // A cloned empty array accepts writes: values[2] gives length 3 and references[3]
            // gives length 4, so the sum is 7.
            Assert.Equal(7, Run("values[2] = 1; references[3] = 1; values.Length + references.Length;", v).ToPrimitiveDouble());

            Assert.Equal(3, ScriptObject.FromPrimitiveType(3).ToPrimitiveDouble());
            Assert.IsType<ScriptTimeSpan>(ScriptObject.FromPrimitiveType(TimeSpan.Zero));
            Assert.True(ScriptObject.IsPrimitiveType(new byte[0]));
            Assert.True(ScriptObject.IsPrimitiveType(TimeSpan.Zero));
            Assert.False(ScriptObject.IsPrimitiveType(new object()));
            Assert.Throws<ArgumentException>(() => ScriptObject.FromPrimitiveType(new object()));
            // A text file writer cannot be cloned.
            Assert.Throws<NotSupportedException>(() => ScriptObject.Clone(ScriptTextFileWriter.CreateText(new ScriptString(System.IO.Path.GetTempFileName()))));
        }

        [Fact]
        public void RemoteObjectsStayUsableForTheWholeEvaluation()
        {
            // ApplicationBase is the test assembly's folder, so the new domain can load
            // RemoteHost.
            AppDomain domain = AppDomain.CreateDomain("remote", null, new AppDomainSetup { ApplicationBase = System.IO.Path.GetDirectoryName(typeof(RemoteHost).Assembly.Location) });
            try
            {
                RemoteHost remote = (RemoteHost)domain.CreateInstanceAndUnwrap(typeof(RemoteHost).Assembly.FullName, typeof(RemoteHost).FullName);
                // Made outside any evaluation, so no evaluation sponsors its lease.
                RemoteHost unsponsored = remote.Make();
                ScriptVariableCollection v = new ScriptVariableCollection();
                v["remote"] = remote;
                GlobalFunctionEvaluatorDelegate wait = delegate (string name, IScriptObject[] args, out IScriptObject result) {
                    result = null;
                    // 2.5 seconds outlasts the one-second leases, so only sponsored proxies are
                    // still alive after this call.
                    Thread.Sleep(2500);
                    return ScriptObjectInvokeResult.Success;
                };
                // made was received during the evaluation, so it still answers after the wait,
                // with the remote domain's name.
                Assert.Equal("remote", ScriptEvaluator.EvaluateNow("made = remote.Make(); Wait(); made.Domain;", v, wait).ToPrimitiveString());

                // the same wait ends an object that the evaluation did not sponsor
                Assert.Throws<System.Runtime.Remoting.RemotingException>(() => unsponsored.Domain);
            }
            finally
            {
                // Unloading ends the remote objects even if an assertion failed.
                AppDomain.Unload(domain);
            }
        }
    }
}
