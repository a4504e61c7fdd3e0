using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

namespace ZenvoLia
{
	/// <summary>
	/// Represents an immutable regular expression. 
	/// </summary>
	[Serializable]
	[ScriptObjectClass("RegEx", @"Represents an immutable regular expression.")]
	public class ScriptRegEx : ScriptObject, ISerializable
	{
		/// <summary>
		/// The wrapped Regex carries both the pattern and the options. Serialization rebuilds it
		/// from those two values alone, so no other state may be added here without also being
		/// stored.
		/// </summary>
		private Regex _regEx;
		/// <summary>
		/// Initializes and compiles a new instance of the RegEx class for the specified regular expression.
		/// </summary>
		/// <param name="pattern">The regular expression pattern to match.</param>
		[ScriptObjectConstructor("RegEx", @"Initializes and compiles a new instance of the RegEx class for the specified regular expression.")]
		[ScriptObjectConstructorParameter("pattern", "The regular expression pattern to match.")]
		public ScriptRegEx(ScriptString pattern) : this(pattern, new ScriptNumber(0)) { }

		/// <summary>
		/// Initializes and compiles a new instance of the Regex class for the specified regular expression, with options that modify the pattern.
		/// </summary>
		/// <param name="pattern">The regular expression pattern to match.</param>
		/// <param name="options">A bitwise OR combination of Regex Option values. 0=None, 1=Case-insensitive, 2=Multi-line, 4=Explicit Capture, 8=Compiled, 16=Single Line, 32=Ignore Pattern Whitespace, 64=Right To Left, 256=ECMA Script, 512=Culture Invariant</param>
		[ScriptObjectConstructor("RegEx", "Initializes and compiles a new instance of the Regex class for the specified regular expression, with options that modify the pattern.")]
		[ScriptObjectConstructorParameter("pattern", "The regular expression pattern to match.")]
		[ScriptObjectConstructorParameter("options", "A bitwise OR combination of Regex Option values. 0=None, 1=Case-insensitive, 2=Multi-line, 4=Explicit Capture, 8=Compiled, 16=Single Line, 32=Ignore Pattern Whitespace, 64=Right To Left, 256=ECMA Script, 512=Culture Invariant")]
		public ScriptRegEx(ScriptString pattern, ScriptNumber options)
		{
			// The script number is truncated to int before the enum cast. Combine flags by adding
			// them: 3 means case-insensitive plus multi-line. An invalid pattern or an undefined
			// option bit makes the Regex constructor throw.
			_regEx = new Regex((string)pattern, (RegexOptions)(int)options);
		}

		/// <summary>
		/// Indicates whether the regular expression finds a match in the input string using the regular expression specified in the pattern parameter.
		/// </summary>
		/// <param name="input">The string to search for a match.</param>
		[ScriptObjectMethod("Is Match", "Indicates whether the regular expression finds a match in the input string using the regular expression specified in the pattern parameter.")]
		[ScriptObjectMethodParameter("input", "The string to search for a match.")]
		public ScriptBoolean IsMatch(ScriptString input)
		{
			return new ScriptBoolean(_regEx.IsMatch((string)input));
		}

		/// <summary>
		/// Indicates whether the regular expression specified in the Regex constructor finds a match in the input string beginning at the specified starting position in the string.
		/// </summary>
		/// <param name="input">The string to search for a match.</param>
		/// <param name="startAt">The character position at which to start the search.</param>
		[ScriptObjectMethod("Is Match", "Indicates whether the regular expression specified in the Regex constructor finds a match in the input string beginning at the specified starting position in the string.")]
		[ScriptObjectMethodParameter("input", "The string to search for a match.")]
		[ScriptObjectMethodParameter("startAt", "The character position at which to start the search.")]
		public ScriptBoolean IsMatch(ScriptString input, ScriptNumber startAt)
		{
			// startAt must lie between 0 and the input length, or Regex throws
			// ArgumentOutOfRangeException.
			return new ScriptBoolean(_regEx.IsMatch((string)input, (int)startAt));
		}

		/// <summary>
		/// Indicates whether the regular expression finds a match in the input string using the regular expression specified in the pattern parameter.
		/// </summary>
		/// <param name="pattern">The regular expression pattern to match.</param>
		/// <param name="input">The string to search for a match.</param>
		[ScriptObjectMethod("Is Match", "Indicates whether the regular expression finds a match in the input string using the regular expression specified in the pattern parameter.")]
		[ScriptObjectMethodParameter("pattern", "The regular expression pattern to match.")]
		[ScriptObjectMethodParameter("input", "The string to search for a match.")]
		public static ScriptBoolean IsMatch(ScriptString input, ScriptString pattern)
		{
			// The arguments are input first, then pattern. This overload and the instance overload
			// that takes startAt differ only in the type of the second argument.
			return new ScriptBoolean(Regex.IsMatch((string)input, (string)pattern));
		}


		/// <summary>
		/// Splits the specified input string a specified maximum number of times at the positions defined by a regular expression specified in the Regex constructor.
		/// </summary>
		/// <param name="input">The string to split.</param>
		[ScriptObjectMethod("Split", "Splits the specified input string a specified maximum number of times at the positions defined by a regular expression specified in the Regex constructor.")]
		[ScriptObjectMethodParameter("input", "The string to split.")]
		public IScriptArray Split(ScriptString input)
		{
			// A right-to-left regex scans leftward from its start position. Starting at 0 would
			// find no separators, so the search starts at the end of the input; for "a,b" that is
			// 3. A count of 0 means no limit.
			return Split(input, new ScriptNumber(0), _regEx.RightToLeft ? new ScriptNumber(input.Length) : new ScriptNumber(0));
		}

		/// <summary>
		/// Splits the specified input string a specified maximum number of times at the positions defined by a regular expression specified in the Regex constructor.
		/// </summary>
		/// <param name="input">The string to split.</param>
		/// <param name="count">The maximum number of times the split can occur.</param>
		[ScriptObjectMethod("Split", "Splits the specified input string a specified maximum number of times at the positions defined by a regular expression specified in the Regex constructor.")]
		[ScriptObjectMethodParameter("input", "The string to split.")]
		[ScriptObjectMethodParameter("count", "The maximum number of times the split can occur.")]
		public IScriptArray Split(ScriptString input, ScriptNumber count)
		{
			// The start position follows the same rule as the one-argument overload. With "," as
			// the pattern, count 2 on "a,b,c" gives "a" and "b,c". A count of 1 returns the input
			// unsplit.
			return Split(input, count, _regEx.RightToLeft ? new ScriptNumber(input.Length) : new ScriptNumber(0));
		}

		/// <summary>
		/// Splits the specified input string a specified maximum number of times at the positions defined by a regular expression specified in the RegEx constructor. The search for the regular expression pattern starts at a specified character position in the input string.
		/// </summary>
		/// <param name="input">The string to split.</param>
		/// <param name="count">The maximum number of times the split can occur.</param>
		/// <param name="startAt">The character position in the input string where the search will begin.</param>
		[ScriptObjectMethod("Split", "Splits the specified input string a specified maximum number of times at the positions defined by a regular expression specified in the RegEx constructor. The search for the regular expression pattern starts at a specified character position in the input string.")]
		[ScriptObjectMethodParameter("count", "The maximum number of times the split can occur.")]
		[ScriptObjectMethodParameter("input", "The string to split.")]
		[ScriptObjectMethodParameter("startAt", "The character position in the input string where the search will begin.")]
		public IScriptArray Split(ScriptString input, ScriptNumber count, ScriptNumber startAt)
		{
			// startAt must lie between 0 and the input length, or Regex throws. Text captured by
			// groups in the pattern is added to the result between the pieces. Adjacent
			// separators, or separators at either end, produce empty strings.
			var collectionOfStrings = _regEx.Split((string)input, (int)count, (int)startAt);
			return new ScriptArrayMarshalByValue(collectionOfStrings.Select(s => new ScriptString(s)), true, true);
		}

		/// <summary>
		/// Splits the input string at the positions defined by a regular expression pattern.
		/// </summary>
		/// <param name="pattern">The regular expression pattern to match.</param>
		/// <param name="input">The string to split.</param>
		[ScriptObjectMethod("Split", "Splits the input string at the positions defined by a regular expression pattern.")]
		[ScriptObjectMethodParameter("pattern", "The regular expression pattern to match.")]
		[ScriptObjectMethodParameter("input", "The string to split.")]
		public static IScriptArray Split(ScriptString input, ScriptString pattern)
		{
			// This static form always splits at every match, because it takes no count.
			var collectionOfStrings = Regex.Split((string)input, (string)pattern);
			return new ScriptArrayMarshalByValue(collectionOfStrings.Select(s => new ScriptString(s)), true, true);
		}

		/// <summary>
		/// Returns the options passed into the Regex constructor. 0=None, 1=Case-insensitive, 2=Multi-line, 4=Explicit Capture, 8=Compiled, 16=Single Line, 32=Ignore Pattern Whitespace, 64=Right To Left, 256=ECMA Script, 512=Culture Invariant
		/// </summary>
		[ScriptObjectProperty("Options", "Returns the options passed into the Regex constructor. 0=None, 1=Case-insensitive, 2=Multi-line, 4=Explicit Capture, 8=Compiled, 16=Single Line, 32=Ignore Pattern Whitespace, 64=Right To Left, 256=ECMA Script, 512=Culture Invariant")]
		public ScriptNumber Options { get { return new ScriptNumber((int)_regEx.Options); } }

		/// <summary>
		/// Gets a value indicating whether the regular expression searches from right to left.
		/// </summary>
		[ScriptObjectProperty("Is Right To Left", "Gets a value indicating whether the regular expression searches from right to left.")]
		public ScriptBoolean IsRightToLeft { get { return new ScriptBoolean(_regEx.RightToLeft); } }

		/// <summary>
		/// Gets a value indicating whether the regular expression ignores case.
		/// </summary>
		[ScriptObjectProperty("Is Case-Insensitive", "Gets a value indicating whether the regular expression searches from right to left.")]
		public ScriptBoolean IsCaseInsensitive { get { return new ScriptBoolean((_regEx.Options & RegexOptions.IgnoreCase) != 0); } }

		/// <summary>
		/// Searches the specified input string for all occurrence of the regular expression specified in the Regex constructor.
		/// </summary>
		/// <param name="input">The string to search for a match.</param>
		[ScriptObjectMethod("Match", "Searches the specified input string for all occurrence of the regular expression specified in the Regex constructor.")]
		[ScriptObjectMethodParameter("input", "The string to search for a match.")]
		public IScriptArray Match(ScriptString input)
		{
			var items = new List<ScriptString>();
			// NextMatch steps past an empty match. A pattern that can match empty text therefore
			// still ends, adding one empty string per position it matches.
			var m = _regEx.Match((string)input);
			while (m.Success)
			{
				// Group 0 is the whole match, so text captured by inner groups is not returned
				// separately.
				items.Add(new ScriptString(m.Groups[0].ToString()));
				m = m.NextMatch();
			}

			// When nothing matches, the result is an empty array rather than null.
			return new ScriptArrayMarshalByValue(items.ToArray(), true, true);
		}
		
		/// <summary>
		/// Searches the specified input string for an occurrence of the regular expression supplied in the pattern parameter.
		/// </summary>
		/// <param name="input">The string to search for a match.</param>
		/// <param name="pattern">The regular expression pattern to match.</param>
		[ScriptObjectMethod("Match", "Searches the specified input string for an occurrence of the regular expression supplied in the pattern parameter.")]
		[ScriptObjectMethodParameter("input", "The string to search for a match.")]
		[ScriptObjectMethodParameter("pattern", "The regular expression pattern to match.")]
		public static IScriptArray Match(ScriptString input, ScriptString pattern)
		{
			var items = new List<ScriptString>();
			var m = Regex.Match((string)input, (string)pattern);
			// This collects matches the same way as the instance Match, but the pattern is parsed
			// from the argument on each call.
			for (; m.Success; m = m.NextMatch())
			{
				items.Add(new ScriptString(m.Groups[0].ToString()));
			}

			return new ScriptArrayMarshalByValue(items.ToArray(), true, true);
		}

		/// <summary>
		/// The Regex is rebuilt from the stored pattern and options, so a deserialized instance
		/// matches exactly as the original did. The keys "r" and "o" must stay in step with
		/// GetObjectData.
		/// </summary>
		protected ScriptRegEx(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
			if (info == null) throw new System.ArgumentNullException("info");
			this._regEx = new Regex(info.GetString("r"), (RegexOptions)info.GetInt32("o"));
		}

		/// <summary>
		/// Regex.ToString returns the pattern text. The options are stored as an int so the
		/// constructor can cast them back to RegexOptions. Renaming either key makes previously
		/// stored data unreadable.
		/// </summary>
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
			// Mono's Regex is not serializable: keep its pattern and options
			info.AddValue("r", _regEx.ToString());
			info.AddValue("o", (int)_regEx.Options);
		}
	}
}
