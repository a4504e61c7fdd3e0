using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace ZenvoLia {
	/// <summary>
	/// A script String object.
	/// </summary>
	[ScriptObjectClass("String", "Represents text; that is, a series of characters.")]
	[DebuggerDisplay("ScriptString = {_string}")]
    [Serializable]
	public class ScriptString : ScriptObject, ISerializable {

		/// <summary>
		/// Only the string constructor and deserialization can place null here. The parameterless
		/// constructor starts from empty text.
		/// </summary>
		private string _string;
		
		/// <summary>
		/// Initializes a new instance of the ScriptString class.
		/// </summary>
		[ScriptObjectConstructor("String", "Initializes a new instance of the String class.")]
		public ScriptString() {
			_string = "";
		}

		/// <summary>
		/// Initializes a new instance of the ScriptString class using the specified string.
		/// </summary>
		/// <param name="value"></param>
		public ScriptString(string value) {
			_string = value;
		}

		/// <summary>
		/// Initializes a new instance of the ScriptString class using the specified character.
		/// </summary>
		/// <param name="value"></param>
		public ScriptString(char value) {
			_string = value.ToString();
		}

		/// <summary>
		/// Initializes a new instance of the ScriptString class by converting the specified value.
		/// </summary>
		/// <param name="value">The value to convert to a string.</param>
		[ScriptObjectConstructorParameter("Value", "The value to convert to a string.")]
		[ScriptObjectConstructor("String", "Initializes a new instance of the String class to the string representation of the specified value.")]
		public ScriptString(IScriptObject value) {
			// A null value, or a value whose primitive object is null, throws
			// NullReferenceException here.
			_string = value.ToPrimitiveObject().ToString();
		}
		
		public override string ToString() {
			// This wraps the text in double quotes, so abc becomes "abc" with the quotes. Callers
			// that need the raw text use ToPrimitiveString or the implicit string conversion.
			return "\"" + _string + "\"";
		}

		/// <summary>
		/// Get's the length of the string.
		/// </summary>
		[ScriptObjectProperty("Length", "Gets the number of characters in the string.")]
		public ScriptNumber Length {
			get {
				return new ScriptNumber(_string.Length);
			}
		}

		/// <summary>
		/// Determines whether this instance of the string contains the specified string.
		/// </summary>
		/// <param name="sought"></param>
		/// <returns></returns>
		[ScriptObjectMethod("Contains", "Determines whether the this instance contains the specified String.")]
		[ScriptObjectMethodParameter("sought", "The string to seek.")]
		public ScriptBoolean Contains(ScriptString sought) {
			// String.Contains compares ordinally. A null sought, or a sought that wraps null,
			// throws.
			return new ScriptBoolean(_string.Contains(sought._string));
		}

		/// <summary>
		/// Determines if this instance of the string ends with the specified string.
		/// </summary>
		/// <param name="sought"></param>
		/// <returns></returns>
		[ScriptObjectMethod("Ends With", "Determines whether the end of this instance matches the specified String.")]
		[ScriptObjectMethodParameter("sought", "The string to seek.")]
		public ScriptBoolean EndsWith(ScriptString sought) {
			// String.EndsWith(string) compares using the current culture, unlike Contains.
			return new ScriptBoolean(_string.EndsWith(sought._string));
		}

		/// <summary>
		/// Reports the index of the first occurrence of the specified string in the current String object.
		/// </summary>
		/// <param name="sought">The string to seek.</param>
		/// <returns></returns>
		[ScriptObjectMethod("Index Of", "Reports the index of the first occurrence of the specified String in this instance.")]
		[ScriptObjectMethodParameter("sought", "The string to seek.")]
		public ScriptNumber IndexOf(ScriptString sought) {
			// The comparison is culture-sensitive. The result is -1 when not found and 0 for an
			// empty sought.
			return new ScriptNumber(_string.IndexOf(sought._string));
		}

		/// <summary>
		/// Reports the index of the first occurrence of the specified string in the current String object. The search starts at a specified character position.
		/// </summary>
		/// <param name="sought">The string to seek.</param>
		/// <param name="startIndex">The search starting position.</param>
		/// <returns></returns>
		[ScriptObjectMethod("Index Of", "Reports the index of the first occurrence of the specified String in this instance. The search starts at a specified character position.")]
		[ScriptObjectMethodParameter("sought", "The string to seek.")]
		[ScriptObjectMethodParameter("startIndex", "The search starting position.")]
		public ScriptNumber IndexOf(ScriptString sought, ScriptNumber startIndex) {
			// startIndex must lie between 0 and the length, or ArgumentOutOfRangeException is
			// thrown.
			return new ScriptNumber(_string.IndexOf(sought._string, (int)startIndex));
		}

		/// <summary>
		/// Reports the index of the first occurrence of the specified string in the current String object. The specified number of character positions are searched starting at a specified string position.
		/// </summary>
		/// <param name="sought">The string to seek.</param>
		/// <param name="startIndex">The search starting position.</param>
		/// <param name="count">The number of character positions to examine.</param>
		/// <returns></returns>
		[ScriptObjectMethod("Index Of", "Reports the index of the first occurrence of the specified String in this instance. The search starts at a specified character position and examines a specified number of character positions.")]
		[ScriptObjectMethodParameter("sought", "The string to seek.")]
		[ScriptObjectMethodParameter("startIndex", "The search starting position.")]
		[ScriptObjectMethodParameter("count", "The number of character positions to examine.")]
		public ScriptNumber IndexOf(ScriptString sought, ScriptNumber startIndex, ScriptNumber count) {
			// startIndex plus count must not exceed the length.
			return new ScriptNumber(_string.IndexOf(sought._string, (int)startIndex, (int)count));
		}

		/// <summary>
		/// Inserts a specified instance of String at a specified index position in this instance.
		/// </summary>
		/// <param name="startIndex"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		[ScriptObjectMethod("Insert", "Inserts a specified instance of String at a specified index position in this instance.")]
		[ScriptObjectMethodParameter("startIndex", "The index position of the insertion.")]
		[ScriptObjectMethodParameter("value", "The String to insert.")]
		public ScriptString Insert(ScriptNumber startIndex, ScriptString value) {
			return new ScriptString(_string.Insert((int)startIndex, value._string));
		}

		/// <summary>
		/// Returns a copy of this string converted to lowercase.
		/// </summary>
		/// <returns></returns>
		[ScriptObjectMethod("To Lowercase", "Returns a copy of this instance in lowercase.")]		
		public ScriptString ToLower() {
			// Lower-casing uses the current culture, so results can differ between cultures.
			return new ScriptString(_string.ToLower());
		}

		/// <summary>
		/// Returns a copy of this string converted to uppercase.
		/// </summary>
		/// <returns></returns>
		[ScriptObjectMethod("To Uppercase", "Returns a copy of this instance in uppercase.")]
		public ScriptString ToUpper() {
			return new ScriptString(_string.ToUpper());
		}

		/// <summary>
		/// Removes all the character from this string beginning at a specified position and continuing through the last position.
		/// </summary>
		/// <param name="startIndex"></param>
		/// <returns></returns>
		[ScriptObjectMethod("Remove", "Deletes all the characters from this string beginning at a specified position and continuing through the last position.")]
		[ScriptObjectMethodParameter("startIndex", "The zero-based position to begin deleting characters.")]
		public ScriptString Remove(ScriptNumber startIndex) {
			return new ScriptString(_string.Remove((int)startIndex));
		}

		/// <summary>
		/// Removes a specified number of characters from this instance beginning at a specified position.
		/// </summary>
		/// <param name="startIndex"></param>
		/// <param name="count"></param>
		/// <returns></returns>
		[ScriptObjectMethod("Remove", "Deletes a specified number of characters from this instance beginning at a specified position.")]
		[ScriptObjectMethodParameter("startIndex", "The position in this instance to begin deleting characters.")]
		[ScriptObjectMethodParameter("count", "The number of characters to delete.")]
		public ScriptString Remove(ScriptNumber startIndex, ScriptNumber count) {
			return new ScriptString(_string.Remove((int)startIndex, (int)count));
		}

		/// <summary>
		/// Returns a new string in which all occurences of a specified string in this instance are replaced with another specified string.
		/// </summary>
		/// <param name="oldValue"></param>
		/// <param name="newValue"></param>
		/// <returns></returns>
		[ScriptObjectMethod("Replace", "Replaces all occurrences of a specified String in this instance with another specified String.")]
		[ScriptObjectMethodParameter("oldValue", "A String to be replaced.")]
		[ScriptObjectMethodParameter("newValue", "A String to replace all occurrences of oldValue.")]
		public ScriptString Replace(ScriptString oldValue, ScriptString newValue) {
			// An empty oldValue makes String.Replace throw ArgumentException.
			return new ScriptString(_string.Replace(oldValue._string, newValue._string));
		}

		/// <summary>
		/// Determines if this instance of the string starts with the specified string.
		/// </summary>
		/// <param name="sought"></param>
		/// <returns></returns>
		[ScriptObjectMethod("Starts With", "Determines whether the beginning of this instance matches the specified String.")]
		[ScriptObjectMethodParameter("sought", "The String to seek.")]
		public ScriptBoolean StartsWith(ScriptString sought) {
			// Like EndsWith, this uses a culture-sensitive comparison.
			return new ScriptBoolean(_string.StartsWith(sought._string));
		}

		/// <summary>
		/// Retrieves the substring the begins at the specified index.
		/// </summary>
		/// <param name="startIndex"></param>
		/// <returns></returns>
		[ScriptObjectMethod("Substring", "Retrieves a substring from this instance. The substring starts at a specified character position.")]
		[ScriptObjectMethodParameter("startIndex", "The starting character position of a substring in this instance.")]
		public ScriptString Substring(ScriptNumber startIndex) {
			// A startIndex equal to the length gives empty text; a larger one throws.
			return new ScriptString(_string.Substring((int)startIndex));
		}

		/// <summary>
		/// Retrieves the substring the begins at the specified index for the specified length.
		/// </summary>
		/// <param name="startIndex"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		[ScriptObjectMethod("Substring", "Retrieves a substring from this instance. The substring starts at a specified character position and has a specified length.")]
		[ScriptObjectMethodParameter("startIndex", "The starting character position of a substring in this instance.")]
		[ScriptObjectMethodParameter("length", "The number of characters in the substring.")]
		public ScriptString Substring(ScriptNumber startIndex, ScriptNumber length) {
			return new ScriptString(_string.Substring((int)startIndex, (int)length));
		}

		/// <summary>
		/// Removes all occurrences of white-space characters from the beginning and end of this instance.
		/// </summary>
		/// <returns></returns>
		[ScriptObjectMethod("Trim", "Removes all occurrences of white space characters from the beginning and end of this instance.")]
		public ScriptString Trim() {
			return new ScriptString(_string.Trim());
		}

		[ScriptObjectMethod("Split", "Returns an array of string that contain the substrings in this string that are delimited by a specified string.")]
		[ScriptObjectMethodParameter("Separator", "A string that delimits the substrings in this string.")]
		public IScriptArray Split(ScriptString separator) {
			// int.MaxValue acts as "no limit" on the number of substrings.
			return Split(separator, new ScriptNumber(int.MaxValue));
		}

		[ScriptObjectMethod("Split", "Returns an array of string that contain the substrings in this string that are delimited by a specified string.")]
		[ScriptObjectMethodParameter("Separator", "A string that delimits the substrings in this string.")]
		[ScriptObjectMethodParameter("Count", "The maximum number of substrings to return.")]
		public IScriptArray Split(ScriptString separator, ScriptNumber count) {
			// StringSplitOptions.None keeps empty entries. count caps the number of substrings,
			// and the last one holds the rest of the text: "a,b,c" split on "," with count 2 gives
			// "a" and "b,c". A count of 0 gives an empty array.
			string[] resultSplit = _string.Split(new string[] { (string)separator }, (int)count, StringSplitOptions.None);

			ScriptArrayMarshalByValue result = new ScriptArrayMarshalByValue(true, true);

			for (int i = 0; i < resultSplit.Length; i++) {
				// Items are stored from index 0 in source order, so the script array is
				// zero-based.
				result.SetItemInternal(i, new ScriptString(resultSplit[i]));
			}

			return result;
		}

		/// <summary>
		/// Splits using a rolling sum of character codes. The sum only filters candidate windows,
		/// and an exact Substring comparison confirms each one. count limits how many delimiters
		/// are consumed.
		/// </summary>
		private string[] compactFrameworkSplit(string s, string delimeter, int count) {
			if (s == null) {
				throw new ArgumentNullException("stringToBeSplit is null.");
			}
			if (delimeter == null) {
				throw new ArgumentNullException("delimeter is null.");
			}

			int numberOfFoundDelimeters = 0;
			int delimeterHash = 0, stringHash = 0;
			int delimeterLength = delimeter.Length;
			int stringLength = s.Length;

			// An empty delimiter, empty text, or text shorter than the delimiter returns the text
			// as the single element.
			if ((delimeterLength == 0) || (stringLength == 0) || (stringLength < delimeterLength)) {
				return new string[] { s };
			}

			char[] delimChars = delimeter.ToCharArray();
			char[] stringChars = s.ToCharArray();
			List<string> results = new List<string>();

			// calculate hashes
			for (int i = 0; i < delimeterLength; i++) {
				// Both sums cover the first window. For the delimiter ", " the sum is 44 + 32 =
				// 76, and any window of the same length whose codes add up to 76 is then compared
				// exactly.
				delimeterHash += delimChars[i];
				stringHash += stringChars[i];
			}

			int previousMarker = 0;
			for (int i = previousMarker; i < stringLength - delimeterLength; i++) {

				// The i >= previousMarker test stops a match from starting inside a delimiter that
				// was just consumed.
				if (i >= previousMarker && delimeterHash == stringHash && s.Substring(i, delimeterLength) == delimeter) {
					results.Add(s.Substring(previousMarker, i - previousMarker));
					previousMarker = i + delimeterLength;
					numberOfFoundDelimeters++;
				}
				// update string hash
				stringHash += stringChars[i + delimeterLength] - stringChars[i];

				// limit is reached
				if (numberOfFoundDelimeters == count) {
					break;
				}
			}

			// add what is left
			if (numberOfFoundDelimeters != count) {
				// This runs only when the loop ended without reaching count, so the sum now covers
				// the last window. A delimiter there yields the preceding text plus a trailing
				// empty string.
				if (delimeterHash == stringHash && s.Substring(stringLength - delimeterLength, delimeterLength) == delimeter) {
					results.Add(s.Substring(previousMarker, stringLength - delimeterLength - previousMarker));
					results.Add(string.Empty);
				}
				else {
					// With no delimiter in the final window, the whole remainder after the last
					// delimiter becomes the final element.
					results.Add(s.Substring(previousMarker, stringLength - previousMarker));
				}
			}

			return results.ToArray();
		}

		[ScriptObjectMethod("Join", "Concatenates a specified string between each element of the specified array, yeilding a single concatenated string.")]
		[ScriptObjectMethodParameter("Separator", "A string.")]
		[ScriptObjectMethodParameter("Value", "An array of objects that will be converted to strings.")]
		[ScriptObjectMethodParameter("startIndex", "The first array element in value to use.")]
		[ScriptObjectMethodParameter("Count", "The number of elements of value use.")]
		public static ScriptString Join(ScriptString separator, ScriptArrayMarshalByReference value) {
			return Join(separator, value, new ScriptNumber(0), value.Length);
		}

		[ScriptObjectMethod("Join", "Concatenates a specified string between each element of the specified array, yeilding a single concatenated string.")]
		[ScriptObjectMethodParameter("Separator", "A string.")]
		[ScriptObjectMethodParameter("Value", "An array of objects that will be converted to strings.")]
		[ScriptObjectMethodParameter("startIndex", "The first array element in value to use.")]
		[ScriptObjectMethodParameter("Count", "The number of elements of value use.")]
		public static ScriptString Join(ScriptString separator, ScriptArrayMarshalByReference value, ScriptNumber startIndex, ScriptNumber count) {
			// The copy is zero-based. Index 0 holds the item at PrimitiveLowestIndex, and null
			// items stay null, which string.Join writes as empty text.
			string[] dotNetValue = new string[value.PrimitiveBoundsLength];
			
			for (int i = 0; i < value.PrimitiveBoundsLength; i++) {
				IScriptObject item = value[i + value.PrimitiveLowestIndex];
				if (item != null) {
					dotNetValue[i] = item.ToPrimitiveString();
				}
			}
			
			// startIndex and count refer to the zero-based copy, not to script indices, and their
			// sum must not exceed the copy's length. With lowest index 1 and three items,
			// startIndex 1 and count 2 join the items at script indices 2 and 3.
			string result = string.Join((string)separator, dotNetValue, (int)startIndex, (int)count);

			return new ScriptString(result);
		}

		[ScriptObjectMethod("Remove End", "Removes the specified number of characters from the end of this instance.")]
		[ScriptObjectMethodParameter("count", "The number of characters to delete.")]
		[ScriptObjectMethodParameter("startIndex", "The position in this instance to begin deleting characters.")]
		public ScriptString RemoveEnd(ScriptNumber count) {
			// A count at or beyond the length gives empty text. "abcde" with count 2 gives "abc".
			return new ScriptString(cutEnd(_string, (int)count));
		}

		[ScriptObjectMethod("Remove Start", "Removes the specified number of characters from the start of this instance.")]
		[ScriptObjectMethodParameter("count", "The number of characters to remove from the start of this instance.")]
		public ScriptString RemoveStart(ScriptNumber count) {
			int intCount = (int)count;

			// A count at or beyond the length returns empty text instead of throwing. A negative
			// count reaches Substring and throws.
			if (_string.Length <= intCount) {
				return new ScriptString(string.Empty);
			}

			return new ScriptString(_string.Substring(intCount));
		}

		[ScriptObjectMethod("Start", "Retrieve the specified number of characters from the start of this instance.")]
		[ScriptObjectMethodParameter("count", "The number of characters to retrieve from the start of this instance.")]
		public ScriptString Start(ScriptNumber count) {
			int intCount = (int)count;

			// The whole text is returned when count reaches the length. "abcde" with count 2 gives
			// "ab".
			if (_string.Length <= intCount) {
				return new ScriptString(_string);
			}

			return new ScriptString(_string.Substring(0, intCount));
		}

		[ScriptObjectMethod("End", "Retrieve the specified number of characters from the end of this instance.")]
		[ScriptObjectMethodParameter("count", "The number of characters to retrieve from the end of this instance.")]
		public ScriptString End(ScriptNumber count) {
			int intCount = (int)count;

			if (_string.Length <= intCount) {
				return new ScriptString(_string);
			}

			// "abcde" with count 2 gives "de".
			return new ScriptString(_string.Substring(_string.Length - intCount));
		}	

		/// <summary>
		/// Returns a copy of "this" where the first letter of each word is upper cased.
		/// </summary>
		/// <returns></returns>
		[ScriptObjectMethod("To Title Case", "Returns a copy of this String in titlecase. Generally, title casing converts the first character of a word to uppercase and the rest of the characters to lowercase. However, a word that is entirely uppercase, such as an acronym, is not converted.")]
		public ScriptString ToTitleCase() {
			// The current thread's culture decides the casing rules.
			return new ScriptString(System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(_string));
		}

		/// <summary>
		/// Returns a copy of "this" with a space inserted before each upper cased letter that starts a new word.
		/// </summary>
		/// <returns></returns>
		[ScriptObjectMethod("To Friendly Name", "Returns the friendly name of this String. The friendly name of a string adds a space before each upper cased letter in the string where a space did not previously exist.")]
		public ScriptString ToFriendlyName() {
			// false keeps a trailing " ID", so "CustomerID" becomes "Customer ID".
			return new ScriptString(toFriendlyName(_string, false));
		}

		/// <summary>
		/// Return the .net value.
		/// </summary>
		/// <returns></returns>
		public override string ToPrimitiveString() {
			return _string;
		}

		/// <summary>
		/// Return the .net value.
		/// </summary>
		/// <returns></returns>
		public override double ToPrimitiveDouble() {
			return Convert.ToDouble(_string);
		}

		/// <summary>
		/// Return the .net value.
		/// </summary>
		/// <returns></returns>
		public override int ToPrimitiveInt32() {
			return Convert.ToInt32(_string);
		}

		/// <summary>
		/// Return the .net value.
		/// </summary>
		/// <returns></returns>
		public override bool ToPrimitiveBoolean() {
			// Only "True" or "False" are accepted, in any case and ignoring surrounding white
			// space. Null gives false, and anything else throws FormatException.
			return Convert.ToBoolean(_string);
		}

		/// <summary>
		/// Return the .net value.
		/// </summary>
		/// <returns></returns>
		public override object ToPrimitiveObject() {
			return _string;
		}

		/// <summary>
		/// Convert to byte.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator byte(ScriptString value) {
			// Each numeric conversion throws FormatException for non-numeric text and
			// OverflowException when the value is outside the target type's range; "300" to byte
			// overflows.
			return Convert.ToByte(value._string);
		}

		/// <summary>
		/// Convert to sbyte.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator sbyte(ScriptString value) {
			return Convert.ToSByte(value._string);
		}

		/// <summary>
		/// Convert to short.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator short(ScriptString value) {
			return Convert.ToInt16(value._string);
		}

		/// <summary>
		/// Convert to ushort.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator ushort(ScriptString value) {
			return Convert.ToUInt16(value._string);
		}

		/// <summary>
		/// Convert to int.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator int(ScriptString value) {
			return Convert.ToInt32(value._string);
		}

		/// <summary>
		/// Convert to uint.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator uint(ScriptString value) {
			return Convert.ToUInt32(value._string);
		}

		/// <summary>
		/// Convert to long.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator long(ScriptString value) {
			return Convert.ToInt64(value._string);
		}

		/// <summary>
		/// Convert to ulong.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator ulong(ScriptString value) {
			return Convert.ToUInt64(value._string);
		}

		/// <summary>
		/// Convert to decimal.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator decimal(ScriptString value) {
			return Convert.ToDecimal(value._string);
		}

		/// <summary>
		/// Convert to double.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator double(ScriptString value) {
			return Convert.ToDouble(value._string);
		}

		/// <summary>
		/// Convert to float.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator float(ScriptString value) {
			return Convert.ToSingle(value._string);
		}

        /// <summary>
        /// Convert to string.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
		public static implicit operator string(ScriptString value) {
            // == here is this class's operator returning ScriptBoolean, hence the bool cast. A
            // null reference converts to a null string.
            if ((bool)(value == (ScriptString)null)) {
                return null;
            }
            return value._string;
		}

		/// <summary>
		/// Convert to bool.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator bool(ScriptString value) {
			return Convert.ToBoolean(value._string);
		}

		/// <summary>
		/// Perform an equality comparison on ScriptString operands.
		/// </summary>
		/// <param name="s1"></param>
		/// <param name="s2"></param>
		/// <returns></returns>
		public static ScriptBoolean operator ==(ScriptString s1, ScriptString s2) {
			string cs1 = null, cs2 = null;

			// The object casts avoid recursing into this operator. Two null references, or a null
			// and a ScriptString wrapping null, compare equal. The final string comparison is
			// ordinal.
			if ((object)s1 != null) {
				cs1 = s1._string;
			}

			if ((object)s2 != null) {
				cs2 = s2._string;
			}

			return new ScriptBoolean(cs1 == cs2);
		}
		
		/// <summary>
		/// Perform an inequality comparison on ScriptString operands.
		/// </summary>
		/// <param name="s1"></param>
		/// <param name="s2"></param>
		/// <returns></returns>
		public static ScriptBoolean operator !=(ScriptString s1, ScriptString s2) {
			string cs1 = null, cs2 = null;

			// Null handling mirrors ==, so != is always its exact negation.
			if ((object)s1 != null) {
				cs1 = s1._string;
			}

			if ((object)s2 != null) {
				cs2 = s2._string;
			}

			return new ScriptBoolean(cs1 != cs2);
		}

		/// <summary>
		/// Perform a relational '<' comparison on ScriptString operands.
		/// </summary>
		/// <param name="s1"></param>
		/// <param name="s2"></param>
		/// <returns></returns>
		public static ScriptBoolean operator <(ScriptString s1, ScriptString s2) {
			// Through the overloaded ==, a ScriptString whose text is null also counts as null and
			// throws here.
			if ((bool)(s1 == null)) {
				throw new ArgumentNullException("s1", "Operator '<' cannot be applied to operands of type '<null>' and 'String'.");
			}
			if ((bool)(s2 == null)) {
				throw new ArgumentNullException("s2", "Operator '<' cannot be applied to operands of type 'String' and '<null>'.");
			}

			// The implicit string conversion supplies the arguments. string.Compare is
			// culture-sensitive, unlike ==.
			return new ScriptBoolean(string.Compare(s1, s2) < 0);
		}

		/// <summary>
		/// Perform a relational '>' comparison on ScriptString operands.
		/// </summary>
		/// <param name="s1"></param>
		/// <param name="s2"></param>
		/// <returns></returns>
		public static ScriptBoolean operator >(ScriptString s1, ScriptString s2) {
			if ((bool)(s1 == null)) {
				throw new ArgumentNullException("s1", "Operator '>' cannot be applied to operands of type '<null>' and 'String'.");
			}
			if ((bool)(s2 == null)) {
				throw new ArgumentNullException("s2", "Operator '>' cannot be applied to operands of type 'String' and '<null>'.");
			}

			return new ScriptBoolean(string.Compare(s1, s2) > 0);
		}

		/// <summary>
		/// Perform a relational '<=' comparison on ScriptString operands.
		/// </summary>
		/// <param name="s1"></param>
		/// <param name="s2"></param>
		/// <returns></returns>
		public static ScriptBoolean operator <=(ScriptString s1, ScriptString s2) {
			if ((bool)(s1 == null)) {
				throw new ArgumentNullException("s1", "Operator '<=' cannot be applied to operands of type '<null>' and 'String'.");
			}
			if ((bool)(s2 == null)) {
				throw new ArgumentNullException("s2", "Operator '<=' cannot be applied to operands of type 'String' and '<null>'.");
			}

			return new ScriptBoolean(string.Compare(s1, s2) <= 0);
		}

		/// <summary>
		/// Perform a relational '>=' comparison on ScriptString operands.
		/// </summary>
		/// <param name="s1"></param>
		/// <param name="s2"></param>
		/// <returns></returns>
		public static ScriptBoolean operator >=(ScriptString s1, ScriptString s2) {
			if ((bool)(s1 == null)) {
				throw new ArgumentNullException("s1", "Operator '>=' cannot be applied to operands of type '<null>' and 'String'.");
			}
			if ((bool)(s2 == null)) {
				throw new ArgumentNullException("s2", "Operator '>=' cannot be applied to operands of type 'String' and '<null>'.");
			}

			return new ScriptBoolean(string.Compare(s1, s2) >= 0);
		}

		/// <summary>
		/// Perform a concatenation on ScriptString operands.
		/// </summary>
		/// <param name="s1"></param>
		/// <param name="s2"></param>
		/// <returns></returns>
		public static ScriptString operator +(ScriptString s1, ScriptString s2) {
			// A null operand throws NullReferenceException. Null text inside an operand joins as
			// empty text.
			return new ScriptString(s1._string + s2._string);
		}

		/// <summary>
		/// The input is trimmed first. Text with no lowercase letters is returned unchanged.
		/// </summary>
		private string toFriendlyName(string s, bool trimIDText) {
			if (String.IsNullOrEmpty(s)) {
				return s; //null or empty
			}

			// cut starting / ending whitespace
			s = s.Trim();

			// if the original word is all uppercase don't touch it.
			if (s.ToUpper() == s) {
				return s; //no changes
			}

			var sb = new System.Text.StringBuilder(s.Length);

			char? lastc = null;
			for (int i = 0; i < s.Length; i++) {
				char c = s[i];
				char? n = (i < s.Length - 1) ? s[i + 1] : (char?)null; //look foward

				// A space goes before an uppercase letter when the previous character is not white
				// space and either it or the next character is lowercase. "XMLParser" becomes "XML
				// Parser" and "getName" becomes "get Name".
				if (lastc != null && char.IsUpper(c) && !char.IsWhiteSpace(lastc.Value) && (char.IsLower(lastc.Value) || (lastc != null && n != null && char.IsLower(n.Value)))) { //if the current character is upper case and follows or precedes a lower case character
					sb.Append(" ").Append(c);
				}
				else {
					sb.Append(c);
				}

				lastc = c;
			}

			// remove "ID" at the end
			if (trimIDText) {
				var temp = sb.ToString();
				// The check ignores case. "CustomerID" becomes "Customer ID" and then "Customer".
				if (temp.ToLower().EndsWith(" id")) {
					return cutEnd(temp, 3);
				}
			}

			//done
			return sb.ToString();
		}

		private string cutEnd(string s, int length) {
			// A length at or beyond the text's length gives empty text. A negative length makes
			// Substring throw.
			if (s.Length <= length) {
				return string.Empty;
			}

			return s.Substring(0, s.Length - length);
		}

		#region serialization

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns></returns>
		public override object Clone() {
			// The copy shares the underlying string, which is immutable.
			return new ScriptString(_string);
		}
		
		/// <summary>
		/// Serialization constructor to enable FCL serialization.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected ScriptString(SerializationInfo info, StreamingContext context) {
			if (info == null) {
				throw new ArgumentNullException("info");
			}

			// The key "s" must match the one written by GetObjectData.
			_string = info.GetString("s");
		}

		/// <summary>
		/// Populates the given serialization info object with the data needed to serialize the current instance.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("s", _string);
		}

		#endregion
	}
}
