/*
 * Runs short scripts through the `Run` and `Fails` helpers imported from `LanguageTests` and
 * checks the host objects the scripting language exposes: numbers, strings, booleans, dates, time
 * spans, arrays, byte arrays, dictionaries, regular expressions, `Math`, exceptions, files, text
 * readers and writers, and images. Most tests convert the script's result to a primitive string,
 * number or boolean and compare it with the expected value. Tests that touch disk create their own
 * temporary paths and delete them afterwards.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;
using ZenvoLia;
using static ZenvoLia.Tests.LanguageTests;

namespace ZenvoLia.Tests
{
    public class ScriptObjectTests
    {
        /// <summary>
        /// Both helpers run a whole script and convert its result to a primitive value, so each
        /// assertion compares the value of the script's last expression.
        /// </summary>
        static string text(string script) { return Run(script).ToPrimitiveString(); }
        static double number(string script) { return Run(script).ToPrimitiveDouble(); }

        [Fact]
        public void Number()
        {
            Assert.Equal(12, number("new Number(\"11\") + 1;"));
            // The script's number format string rounds 3.14159 to two decimals.
            Assert.Equal("3.14", text("n = 3.14159; n.ToString(\"0.00\");"));
            Assert.True(Run("new Number(true) >= 1;").ToPrimitiveBoolean());
        }

        [Fact]
        public void String()
        {
            // `IndexOf("o", 5)` starts at index 5, which is the space, so it finds the "o" of
            // "World" at 7; `Split(" ")` yields two parts, and part 1 is "World".
            Assert.Equal("World|5|7|Hello There|2|World", text("s=\"Hello World\"; s.Substring(6) + \"|\" + s.Substring(0, 5).Length + \"|\" + s.IndexOf(\"o\", 5) + \"|\" + s.Replace(\"World\", \"There\") + \"|\" + s.Split(\" \").Length + \"|\" + s.Split(\" \")[1];"));
            Assert.Equal("true,true,false", text("s=\"Hello World\"; a = new Array(); a.Add(s.Contains(\"lo W\")); a.Add(s.StartsWith(\"Hell\")); a.Add(s.EndsWith(\"x\")); a;"));
            Assert.Equal("HELLO WORLD|hello world|x", text("s=\"Hello World\"; s.ToUpper() + \"|\" + s.ToLower() + \"|\" + \"  x  \".Trim();"));
            Assert.Equal("Hello, World|Hello|World", text("s=\"Hello World\"; s.Insert(5, \",\") + \"|\" + s.Remove(5) + \"|\" + s.Remove(0, 6);"));
            // Only `s.ToFriendlyName()` is passed the original spaced text, and it leaves that
            // text unchanged; "HelloWorldFoo" is split at its capitals.
            Assert.Equal("Hel|rld|World|Hello|Hello World|Hello World Foo|Hello World", text("s=\"Hello World\"; s.Start(3) + \"|\" + s.End(3) + \"|\" + s.RemoveStart(6) + \"|\" + s.RemoveEnd(6) + \"|\" + \"hello world\".ToTitleCase() + \"|\" + \"HelloWorldFoo\".ToFriendlyName() + \"|\" + s.ToFriendlyName();"));
            // Concatenation goes left to right, so "a" + 1 gives "a1" and then "a12"; the numbers
            // are never added together.
            Assert.Equal("a12", text("\"a\" + 1 + 2;"));
        }

        [Fact]
        public void Boolean()
        {
            // A `DateTime` converts to true here, while the number 0 and the boolean false both
            // give false.
            Assert.Equal("true,false,false,true", text("a = new Array(); a.Add(new Boolean(\"true\")); a.Add(new Boolean(0)); a.Add(new Boolean(false)); a.Add(new Boolean(new DateTime())); a;"));
        }

        [Fact]
        public void DateTimeAndTimeSpan()
        {
            // 15 March 2024 is a Friday, so `DayOfWeek` gives 5 and `IsWeekday` is true.
            Assert.Equal("2024-03-16|3|2024|5|true", text("d = new DateTime(2024, 3, 15); d.AddDays(1).ToString(\"yyyy-MM-dd\") + \"|\" + d.Month + \"|\" + d.Year + \"|\" + d.DayOfWeek + \"|\" + d.IsWeekday;"));
            Assert.Equal(2, number("d = new DateTime(2024, 3, 15); t = new DateTime(2024, 3, 17) - d; t.TotalDays;"));
            Assert.Equal(5, number("x = new DateTime(2024, 3, 15) + TimeSpan.FromHours(5); x.Hour;"));
            Assert.Equal(90, number("x = TimeSpan.FromHours(1) + TimeSpan.FromMinutes(30); x.TotalMinutes;"));
            // This depends on the host clock being later than 15 March 2024.
            Assert.True(Run("new DateTime(2024, 3, 15) < DateTime.Now && DateTime.Today.Hour == 0;").ToPrimitiveBoolean());
            Assert.Equal("1.00:05:00", text("new TimeSpan(1, 0, 5, 0).ToString();"));
            // TimeSpan(1, 2, 3) is 3723 seconds, so adding 7 gives 3730 and subtracting 3 gives
            // 3720; `Duration` undoes `Negate`'s sign; the default `ToString` shows the hour
            // without a leading zero.
            Assert.Equal("3730|3720|-3723|3723|1:02:03", text("ts = new TimeSpan(1, 2, 3); ts.Add(TimeSpan.FromSeconds(7)).TotalSeconds + \"|\" + ts.Subtract(TimeSpan.FromSeconds(3)).TotalSeconds + \"|\" + ts.Negate().TotalSeconds + \"|\" + ts.Negate().Duration().TotalSeconds + \"|\" + ts.ToString();"));
            // The script's custom format prints "dd" and "hh" as 1 and 2, with no zero padding; 5
            // ms appears as 0050000 in the seven-digit fraction.
            Assert.Equal("1.2:3:4.0050000|0.0:0:0.0000000", text("new TimeSpan(1, 2, 3, 4, 5).ToString(\"dd.hh:mm:ss.fffffff\") + \"|\" + new TimeSpan().ToString(\"d.hh:mm:ss.fffffff\");"));
        }

        [Fact]
        public void Array()
        {
            // Assigning only index 3 makes the array sparse: `Length` is 4 (highest index plus
            // one), but `BoundsLength` is 1 and both bounds are 3.
            Assert.Equal("4,1,3,3", text("a = new Array(); a[3] = \"x\"; r = new Array(); r.Add(a.Length); r.Add(a.BoundsLength); r.Add(a.LowestIndex); r.Add(a.HighestIndex); r;"));
            Assert.Equal("1,9,2|true|2", text("a = new Array(); a.Add(1); a.Add(2); a.Insert(1, 9); a + \"|\" + a.Contains(9) + \"|\" + a.IndexOf(2);"));
            Assert.Equal("false|-1", text("a = new Array(); a.Contains(1) + \"|\" + a.IndexOf(1);"));
            // `RemoveAt(0)` on a sparse array still shifts the later elements down, so "x" moves
            // from index 3 to 2.
            Assert.Equal("2|2|x|true", text("a = new Array(); a[3] = \"x\"; a.RemoveAt(0); a.LowestIndex + \"|\" + a.HighestIndex + \"|\" + a + \"|\" + a.Contains(\"x\");"));
            // `Remove` takes a value, here a[1] = 9, while `RemoveAt` takes a position; the trace
            // is "1,2", then "2", then length 0 after `Clear`.
            Assert.Equal("1,2|2|0", text("a = new Array(); a.Add(1); a.Add(9); a.Add(2); a.Remove(a[1]); s = a + \"|\"; a.RemoveAt(0); s = s + a + \"|\"; a.Clear(); s + a.Length;"));
        }

        [Fact]
        public void ByteArray()
        {
            // `SetValue` takes the value first and the index second.
            Assert.Equal("200|4", text("c = new ByteArray(4); c.SetValue(200, 1); c.GetValue(1) + \"|\" + c.Length;"));
            ScriptVariableCollection v = new ScriptVariableCollection();
            v["b"] = new ScriptByteArray(new byte[] { 1, 2, 3 });
            // The hash text is upper-cased before comparing, so the case of the hex digits does
            // not matter.
            Assert.Equal("52-89-DF-73-7D-F5-73-26-FC-DD-22-59-7A-FB-1F-AC", Run("b.Hash;", v).ToPrimitiveString().ToUpper());
            string hashes = new ScriptByteArray(new byte[2]).PrimitiveDataHash + "|" + new ScriptByteArray(new byte[] { 0, 200, 0 }).PrimitiveDataHash + "|" + new ScriptByteArray(new byte[] { 0, 200 }).PrimitiveDataHash;
            // The expected hashes come from host byte arrays of the same contents. Growing
            // `Length` to 3 pads with zero, so after `SetValue` the bytes are {0,200,0}, and
            // shrinking to 2 leaves {0,200}; this proves `Hash` follows every change.
            Assert.Equal(hashes, text("c = new ByteArray(2); s = c.Hash + \"|\"; c.Length = 3; c.SetValue(200, 1); s = s + c.Hash + \"|\"; c.Length = 2; s + c.Hash;"));
        }

        [Fact]
        public void Dictionary()
        {
            // `Get("K")` finds key "k", so key lookup ignores case; `Add("v2")` stores a value
            // with no key; `Get(2)` reads by position after `Insert` put "first" at 0; `Contains`
            // matches a key.
            Assert.Equal("3|5|first|v2|true", text("d = new Dictionary(); d.Add(\"k\", 5); d.Add(\"v2\"); d.Insert(0, \"first\", 1); d.Count + \"|\" + d.Get(\"K\") + \"|\" + d.GetKey(0) + \"|\" + d.Get(2) + \"|\" + d.Contains(\"first\");"));
            // Trace: remove "a" leaves "b", `RemoveAt(0)` empties it, adding "c" gives a count of
            // 1, and `Clear` gives 0.
            Assert.Equal("1|0", text("d = new Dictionary(); d.Add(\"a\", 1); d.Add(\"b\", 2); d.Remove(\"a\"); d.RemoveAt(0); d.Add(\"c\", 3); s = d.Count + \"|\"; d.Clear(); s + d.Count;"));
            Assert.Null(Run("d = new Dictionary(); d.Get(\"unknown\");"));
            // Values added without keys may repeat; only duplicate keys fail, as the Theory below
            // shows.
            Assert.Equal("2|x|x", text("d = new Dictionary(); d.Add(\"x\"); d.Add(\"x\"); d.Count + \"|\" + d.Get(0) + \"|\" + d.Get(1);"));
        }

        [Fact]
        public void RegEx()
        {
            // From index 3 only "b" remains, so "a+b" does not match; `Match` returns every match
            // joined, not only the first.
            Assert.Equal("true|false|1,2,3|ab,aab|0|false", text("r = new RegEx(\"a+b\"); r.IsMatch(\"xaab\") + \"|\" + r.IsMatch(\"xaab\", 3) + \"|\" + r.Split(\"1ab2aab3\") + \"|\" + r.Match(\"ab aab b\") + \"|\" + r.Options + \"|\" + r.IsRightToLeft;"));
            // Option 1 is .NET's `RegexOptions.IgnoreCase`; the static forms take the input first
            // and the pattern second.
            Assert.Equal("true|true|a,b,c|1,22", text("new RegEx(\"x\", 1).IsCaseInsensitive + \"|\" + RegEx.IsMatch(\"abc\", \"b\") + \"|\" + RegEx.Split(\"a,b;c\", \"[,;]\") + \"|\" + RegEx.Match(\"a1b22\", \"[0-9]+\");"));
        }

        [Fact]
        public void Math()
        {
            Assert.Equal("2.57|1024|4|3|true", text("Math.Round(2.567, 2) + \"|\" + Math.Pow(2, 10) + \"|\" + Math.Max(3, 4) + \"|\" + Math.Floor(Math.PI) + \"|\" + Math.IsEvenNumber(4);"));
            Assert.Equal(System.Math.E, number("Math.E;"));
            // `Math` offers only static members, so constructing it fails.
            Assert.Contains("constructor", Fails("new Math();"));
        }

        [Fact]
        public void Exception()
        {
            Assert.Equal("boom", text("e = new Exception(\"boom\"); e.Message;"));
            Assert.Equal("boom", text("try { throw new Exception(\"boom\"); } catch (ex) { m = ex.Message; } m;"));
        }

        [Fact]
        public void FileSystem()
        {
            // A fresh GUID-named folder keeps runs apart; it is removed by the recursive delete at
            // the end.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            ScriptVariableCollection v = new ScriptVariableCollection();
            v["dir"] = new ScriptString(dir);
            // c.txt is first copied from a.txt and then overwritten from b.txt with the overwrite
            // flag, then moved into sub, and sub is renamed to moved, so moved/d.txt must hold
            // "b".
            Run("FileSystem.CreateDirectory(dir + \"/sub\"); TextFileWriter.WriteAllText(dir + \"/a.txt\", \"a\"); TextFileWriter.WriteAllText(dir + \"/b.txt\", \"b\");"
                + "FileSystem.CopyFile(dir + \"/a.txt\", dir + \"/c.txt\"); FileSystem.CopyFile(dir + \"/b.txt\", dir + \"/c.txt\", true); FileSystem.MoveFile(dir + \"/c.txt\", dir + \"/sub/d.txt\");"
                + "FileSystem.DeleteFile(dir + \"/a.txt\"); FileSystem.MoveDirectory(dir + \"/sub\", dir + \"/moved\");", v);
            Assert.Equal("b", File.ReadAllText(Path.Combine(dir, "moved/d.txt")));
            Assert.Equal("false|true|false", Run("FileSystem.FileExists(dir + \"/a.txt\") + \"|\" + FileSystem.FileExists(dir + \"/b.txt\") + \"|\" + FileSystem.DirectoryExists(dir + \"/sub\");", v).ToPrimitiveString());
            // Copying without the overwrite flag onto an existing file fails.
            Assert.Contains("exists", Fails("FileSystem.CopyFile(dir + \"/b.txt\", dir + \"/moved/d.txt\");", v));
            // Without the recursive flag, deleting a folder that still holds files fails, while
            // the empty folder on the next line is deleted.
            Assert.Contains("not empty", Fails("FileSystem.DeleteDirectory(dir + \"/moved\");", v));
            Run("FileSystem.CreateDirectory(dir + \"/empty\"); FileSystem.DeleteDirectory(dir + \"/empty\"); FileSystem.DeleteDirectory(dir, true);", v);
            Assert.False(Directory.Exists(dir));
        }

        [Fact]
        public void TextFileWriterAndReader()
        {
            ScriptVariableCollection v = new ScriptVariableCollection();
            string path = Path.GetTempFileName();
            v["path"] = new ScriptString(path);
            Run("w = TextFileWriter.CreateText(path); w.Write(\"s\"); w.Write(1.5); w.Write(true); w.WriteLine(\"x\"); w.WriteLine(2); w.WriteLine(false); w.Close(); TextFileWriter.AppendFile(path, \"end\");", v);
            // `Write` of a boolean gives .NET's "True"; line endings are normalized so the check
            // holds on any OS.
            Assert.Equal("s1.5Truex\n2\nFalse\nend", File.ReadAllText(path).Replace("\r\n", "\n"));
            // `Peek` shows the next character "2" without consuming it, since `ReadToEnd` still
            // starts with "2"; `EndOfFile` turns true only after `ReadToEnd`.
            Assert.Equal("s1.5Truex|2|false|2\nFalse\nend|true", Run("r = TextFileReader.OpenText(path); s = r.ReadLine() + \"|\" + r.Peek() + \"|\" + r.EndOfFile + \"|\" + r.ReadToEnd() + \"|\" + r.EndOfFile; r.Close(); s;", v).ToPrimitiveString().Replace("\r\n", "\n"));
            Run("TextFileWriter.WriteAllText(path, \"new\");", v);
            Assert.Equal("new", Run("TextFileReader.ReadAllText(path);", v).ToPrimitiveString());
            File.Delete(path);
        }

        [Fact]
        public void Image()
        {
            string path = Path.GetTempFileName();
            // A real 5×4 PNG is written so `Image(path)` has a file to load.
            using (Bitmap bmp = new Bitmap(5, 4))
            {
                bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            ScriptVariableCollection v = new ScriptVariableCollection();
            v["path"] = new ScriptString(path);
            v["hosted"] = new ScriptImage(File.ReadAllBytes(path));
            Assert.Equal("5x4", Run("i = new Image(path); i.Width + \"x\" + i.Height;", v).ToPrimitiveString());
            Assert.Equal("3x2", Run("i = new Image(3, 2); i.Width + \"x\" + i.Height;", v).ToPrimitiveString());
            Assert.True(Run("new Image(3, 2).Length > 0;", v).ToPrimitiveBoolean());
            // All three hashes have the same text length, whether the image came from the host, a
            // file or a blank 3×2 bitmap.
            Assert.Equal("47|47|47", Run("hosted.Hash.Length + \"|\" + new Image(path).Hash.Length + \"|\" + new Image(3, 2).Hash.Length;", v).ToPrimitiveString());
            Assert.Contains("constructor of 'Image'", Fails("new Image(\"/no/such/file.png\");", v));
            File.Delete(path);
        }

        [Theory]
        [InlineData("\"abc\".Substring(\"x\");", "'\"abc\".Substring' does not take the arguments (String)")]
        [InlineData("\"abc\".Nope();", "'\"abc\".Nope' is not defined")]
        [InlineData("\"abc\".Nope;", "'\"abc\".Nope' is not defined")]
        [InlineData("a = new Array(); a.Length = 3;", "'a.Length' is read only")]
        [InlineData("c = new ByteArray(2); c.SetValue(300, 1);", "0 to 255")]
        [InlineData("Math.Sqrt(4);", "'Math.Sqrt' is not defined")]
        [InlineData("new Nope();", "'Nope' does not exist")]
        [InlineData("x = 5; x[0];", "Cannot apply indexing")]
        [InlineData("d = new Dictionary(); d.Add(\"k\", 1); d.Add(\"K\", 2);", "already been added")]
        public void WrongArgumentsMissingMembersAndReadOnlyElements(string script, string expected)
        {
            // Each case is a failing script paired with a message fragment: a wrong argument type,
            // an undefined member used as a call or a property, a read-only `Length`, a byte above
            // 255, an unknown type, indexing a number, and a key that differs only by case.
            Assert.Contains(expected, Fails(script));
        }
    }
}
