/*
 * Wraps a System.TimeSpan as a script-visible interval, exposing constructors, factory methods,
 * component and total properties, arithmetic and comparisons through the ScriptObject attributes.
 * The wrapped value is set only in constructors, so Add, Subtract, Duration and Negate each return
 * a new instance. Text comes from two paths: ToPrimitiveString and the parameterless ToString
 * share a private compact formatter, while the "c" format and the explicit string conversion use
 * TimeSpan's own formatting. ScriptDateTime produces and consumes instances of this class in its
 * Subtract methods. Serialization stores the raw tick count under the key "ts".
 */
using System;
using System.Runtime.Serialization;

namespace ZenvoLia {
	[Serializable]
	[System.Diagnostics.DebuggerDisplay("ScriptTimeSpan = {_timeSpan}")]
	[ScriptObjectClass("TimeSpan", "Represents a time interval.")]
	public class ScriptTimeSpan : ScriptObject, ISerializable {
		/// <summary>
		/// The only state. It may be negative, and then every component property is negative as
		/// well.
		/// </summary>
		private TimeSpan _timeSpan;

		[ScriptObjectConstructor("DateTime", "Initializes a new DateTime instance to the current date and time.")]
		public ScriptTimeSpan() {
			// A zero-length interval.
			_timeSpan = new TimeSpan();
		}

		/// <summary>
		/// Every other constructor and every method that yields a new interval ends here.
		/// </summary>
		public ScriptTimeSpan(TimeSpan value) {
			_timeSpan = value;
		}

		/// <summary>
		/// TimeSpan's constructor normalises components rather than rejecting them, so 0 hours, 90
		/// minutes and 0 seconds becomes 1:30:00. Only a total beyond TimeSpan's range throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		[ScriptObjectConstructor("TimeSpan", "Initializes a new TimeSpan to a specified number of hours, minutes, and seconds.")]
		[ScriptObjectConstructorParameter("hours", "Number of hours")]
		[ScriptObjectConstructorParameter("minutes", "Number of minutes.")]
		[ScriptObjectConstructorParameter("seconds", "Number of seconds.")]
		public ScriptTimeSpan(ScriptNumber hours, ScriptNumber minutes, ScriptNumber seconds)
			: this(new TimeSpan((int) hours, (int) minutes, (int) seconds)) {
		}

		[ScriptObjectConstructor("TimeSpan", "Initializes a new TimeSpan to a specified number of days, hours, minutes, and seconds.")]
		[ScriptObjectConstructorParameter("days", "Number of days.")]
		[ScriptObjectConstructorParameter("hours", "Number of hours")]
		[ScriptObjectConstructorParameter("minutes", "Number of minutes.")]
		[ScriptObjectConstructorParameter("seconds", "Number of seconds.")]
		public ScriptTimeSpan(ScriptNumber days, ScriptNumber hours, ScriptNumber minutes, ScriptNumber seconds)
			: this(new TimeSpan((int) days, (int) hours, (int) minutes, (int) seconds)) {
		}

		/// <summary>
		/// Normalises in the same way, and components of mixed sign are summed, e.g. 0 days, 1 hour
		/// and -30 minutes gives 30 minutes.
		/// </summary>
		[ScriptObjectConstructor("TimeSpan", "Initializes a new TimeSpan to a specified number of days, hours, minutes, seconds, milliseconds.")]
		[ScriptObjectConstructorParameter("days", "Number of days.")]
		[ScriptObjectConstructorParameter("hours", "Number of hours")]
		[ScriptObjectConstructorParameter("minutes", "Number of minutes.")]
		[ScriptObjectConstructorParameter("seconds", "Number of seconds.")]
		[ScriptObjectConstructorParameter("milliseconds", "Number of milliseconds.")]
		public ScriptTimeSpan(ScriptNumber days, ScriptNumber hours, ScriptNumber minutes, ScriptNumber seconds, ScriptNumber milliseconds)
			: this(new TimeSpan((int) days, (int) hours, (int) minutes, (int) seconds, (int) milliseconds)) {
		}

		/// <summary>
		/// Returns ScriptString and so hides Object.ToString instead of overriding it; the text
		/// comes from the private formatter below.
		/// </summary>
		[ScriptObjectMethod("To String", "Converts the value of this instance to its equivalent string representation using the computers current format.")]
		public ScriptString ToString() {
			string result = toString();
			return new ScriptString(result);
		}
		/// <summary>
		/// Builds [-][d.]h:mm:ss[.fff], dropping the days, and then the hours, while they are zero
		/// and nothing has been written before them. Components are taken as absolute values
		/// because a negative span has every component negative, and the sign is added once at the
		/// end. Examples: 45 seconds gives "0:45", 90 minutes gives "1:30:00", 1 day 2 h 3 min 4.5
		/// s gives "1.02:03:04.500", and -90 minutes gives "-1:30:00". Ticks below a millisecond
		/// are not shown.
		/// </summary>
		private string toString() {
			string result = "";
			if (_timeSpan.Days != 0) {
				result += Math.Abs(_timeSpan.Days) + ".";
			}
			// Once days are written, hours must appear even when zero, e.g. exactly one day gives
			// "1.00:00:00".
			if (_timeSpan.Hours != 0 || result.Length > 0) {
				if (result.Length > 0) {
					result += Math.Abs(_timeSpan.Hours).ToString("00") + ":";
				} else {
					result += Math.Abs(_timeSpan.Hours).ToString("0") + ":";
				}
			}
			// Minutes are always written, padded to two digits only when something comes before
			// them.
			if (result.Length > 0) {
				result += Math.Abs(_timeSpan.Minutes).ToString("00") + ":";
			} else {
				result += Math.Abs(_timeSpan.Minutes).ToString("0") + ":";
			}
			result += Math.Abs(_timeSpan.Seconds).ToString("00");
			// The fraction appears only when non-zero, and then always as three digits.
			if (_timeSpan.Milliseconds != 0) {
				result += "." + Math.Abs(_timeSpan.Milliseconds).ToString("000");
			}
			// The sign test uses the whole span, not a component, so -0.5 seconds still gets its
			// sign: "-0:00.500".
			if (_timeSpan < TimeSpan.Zero) {
				result = "-" + result;
			}
			return result; 
		}

		[ScriptObjectMethod("To String using specified format", "Converts the value of this instance to its equivalent string representation using the specified format.")]
		[ScriptObjectMethodParameter("format", "A format string.")]
		public ScriptString ToString(ScriptString format) {
			// "c" is handled first and returns TimeSpan's own constant format, e.g. 90 minutes
			// gives "01:30:00".
			string result = (string) format;
			if (result == "c") {
				return new ScriptString(_timeSpan.ToString());
			}
			// Any run of d characters, whatever its length, becomes the day count. All components
			// are inserted without padding, so "d.hh:mm:ss" on 1 day 2 h 3 min 4 s yields
			// "1.2:3:4".
			result = System.Text.RegularExpressions.Regex.Replace(result, "d+", _timeSpan.Days.ToString());
			// Only the exact pairs hh, mm and ss are replaced: a single h stays literal, and hhh
			// leaves one h behind.
			result = result.Replace("hh", _timeSpan.Hours.ToString());
			result = result.Replace("mm", _timeSpan.Minutes.ToString());
			result = result.Replace("ss", _timeSpan.Seconds.ToString());
			// Exactly seven f characters are replaced by the sub-second ticks, zero-padded to
			// seven digits; shorter runs of f stay literal.
			result = result.Replace("fffffff", (_timeSpan.Ticks % TimeSpan.TicksPerSecond).ToString("0000000"));
			string sign = _timeSpan < TimeSpan.Zero ? "-" : "";
			// Every hyphen in the format, not only a leading one, serves as a sign slot: it is
			// removed for a zero or positive span and kept for a negative one.
			result = result.Replace("-", sign);
			return new ScriptString(result);
		}

		/// <summary>
		/// A plain double overload for host code; unlike the ScriptNumber overload below, it
		/// carries no script attribute.
		/// </summary>
		public static ScriptTimeSpan FromSeconds(double seconds) {
			return new ScriptTimeSpan(TimeSpan.FromSeconds(seconds));
		}

		[ScriptObjectMethod("From Hours", "Returns a TimeSpan that represents a specified number of hours where the specification is accurate to the nearest millisecond.")]
		[ScriptObjectMethodParameter("Seconds", "A number of hours, accurate to the nearest millisecond.")]
		public static ScriptTimeSpan FromHours(ScriptNumber hours) {
			// Accepts fractions, e.g. 1.5 gives 1:30:00; values outside TimeSpan's range throw.
			return new ScriptTimeSpan(TimeSpan.FromHours((double) hours));
		}

		[ScriptObjectMethod("From Minutes", "Returns a TimeSpan that represents a specified number of minutes where the specification is accurate to the nearest millisecond.")]
		[ScriptObjectMethodParameter("Minutes", "A number of minutes, accurate to the nearest millisecond.")]
		public static ScriptTimeSpan FromMinutes(ScriptNumber minutes) {
			return new ScriptTimeSpan(TimeSpan.FromMinutes((double) minutes));
		}

		[ScriptObjectMethod("From Seconds", "Returns a TimeSpan that represents a specified number of seconds where the specification is accurate to the nearest millisecond.")]
		[ScriptObjectMethodParameter("Seconds", "A number of seconds, accurate to the nearest millisecond.")]
		public static ScriptTimeSpan FromSeconds(ScriptNumber seconds) {
			return new ScriptTimeSpan(TimeSpan.FromSeconds((double) seconds));
		}

		[ScriptObjectMethod("From Milliseconds", "Returns a TimeSpan that represents a specified number of milliseconds.")]
		[ScriptObjectMethodParameter("Milliseconds", "A number of milliseconds.")]
		public static ScriptTimeSpan FromMilliseconds(ScriptNumber milliseconds) {
			return new ScriptTimeSpan(TimeSpan.FromMilliseconds((double) milliseconds));
		}

		/// <summary>
		/// The component properties split the span into parts, while the Total properties measure
		/// all of it: 26 hours gives Days 1 and Hours 2, but TotalHours 26.
		/// </summary>
		[ScriptObjectProperty("Days", "Gets the number of whole days represented by the current TimeSpan.")]
		public ScriptNumber Days {
			get {
				return new ScriptNumber(_timeSpan.Days);
			}
		}

		[ScriptObjectProperty("Hours", "Gets the number of whole hours represented by the current TimeSpan.")]
		public ScriptNumber Hours {
			get {
				return new ScriptNumber(_timeSpan.Hours);
			}
		}

		[ScriptObjectProperty("Minutes", "Gets the number of whole minutes represented by the current TimeSpan.")]
		public ScriptNumber Minutes {
			get {
				return new ScriptNumber(_timeSpan.Minutes);
			}
		}

		[ScriptObjectProperty("Seconds", "Gets the number of whole seconds represented by the current TimeSpan.")]
		public ScriptNumber Seconds {
			get {
				return new ScriptNumber(_timeSpan.Seconds);
			}
		}

		[ScriptObjectProperty("Milliseconds", "Gets the number of whole milliseconds represented by the current TimeSpan.")]
		public ScriptNumber Milliseconds {
			get {
				return new ScriptNumber(_timeSpan.Milliseconds);
			}
		}

		/// <summary>
		/// Includes the fraction, e.g. 36 hours gives TotalDays 1.5.
		/// </summary>
		[ScriptObjectProperty("Total Days", "Gets the value of the TimeSpan expressed in whole and fractional days.")]
		public ScriptNumber TotalDays {
			get {
				return new ScriptNumber(_timeSpan.TotalDays);
			}
		}

		[ScriptObjectProperty("Total Hours", "Gets the value of the TimeSpan expressed in whole and fractional hours.")]
		public ScriptNumber TotalHours {
			get {
				return new ScriptNumber(_timeSpan.TotalHours);
			}
		}

		[ScriptObjectProperty("Total Minutes", "Gets the value of the TimeSpan expressed in whole and fractional minutes.")]
		public ScriptNumber TotalMinutes {
			get {
				return new ScriptNumber(_timeSpan.TotalMinutes);
			}
		}

		[ScriptObjectProperty("Total Seconds", "Gets the value of the TimeSpan expressed in whole and fractional seconds.")]
		public ScriptNumber TotalSeconds {
			get {
				return new ScriptNumber(_timeSpan.TotalSeconds);
			}
		}

		[ScriptObjectProperty("Total Milliseconds", "Gets the value of the TimeSpan expressed in whole and fractional milliseconds.")]
		public ScriptNumber TotalMilliseconds {
			get {
				return new ScriptNumber(_timeSpan.TotalMilliseconds);
			}
		}

		[ScriptObjectMethod("Add", "Adds the specified TimeSpan to this instance.")]
		[ScriptObjectMethodParameter("TimeSpan", "A TimeSpan.")]
		public ScriptTimeSpan Add(ScriptTimeSpan timeSpan) {
			// The argument converts to TimeSpan through the implicit operator below; a sum beyond
			// the range throws OverflowException from TimeSpan.Add.
			return new ScriptTimeSpan(_timeSpan.Add(timeSpan));
		}

		[ScriptObjectMethod("Duration", "Returns a new TimeSpan whose value is the absolute value of this instance.")]
		public ScriptTimeSpan Duration() {
			// Absolute value, e.g. -90 minutes becomes 90 minutes.
			return new ScriptTimeSpan(_timeSpan.Duration());
		}

		[ScriptObjectMethod("Negate", "Returns a new TimeSpan whose value is the negated value of this instance.")]
		public ScriptTimeSpan Negate() {
			// Negating TimeSpan.MinValue throws OverflowException, because that value has no
			// positive counterpart.
			return new ScriptTimeSpan(_timeSpan.Negate());
		}

		[ScriptObjectMethod("Subtract", "Subtracts the specified TimeSpan from this instance.")]
		[ScriptObjectMethodParameter("TimeSpan", "A TimeSpan.")]
		public ScriptTimeSpan Subtract(ScriptTimeSpan timeSpan) {
			// Converts the argument the same way Add does; a difference beyond the range throws
			// OverflowException.
			return new ScriptTimeSpan(_timeSpan.Subtract(timeSpan));
		}

		public override string ToPrimitiveString() {
			// Uses the compact private formatter, so the result differs from the explicit string
			// conversion below: 45 seconds gives "0:45" here.
			return toString();
		}
		public override object ToPrimitiveObject() {
			return _timeSpan;
		}

		/// <summary>
		/// Returns a boolean to equality of the two ScriptTimeSpan objects.
		/// </summary>
		/// <param name="ts1">Left operand.</param>
		/// <param name="ts2">Right operand.</param>
		/// <returns>True if equal.</returns>
		public static ScriptBoolean operator ==(ScriptTimeSpan ts1, ScriptTimeSpan ts2) {
			// Catches the same object on both sides, including both null, first; the casts to
			// object below keep the null tests from calling this operator again.
			if (ReferenceEquals(ts1, ts2)) {
				return ScriptBoolean.True;
			}
			if ((object)ts1 == null || (object)ts2 == null) {
				return ScriptBoolean.False;
			}
			// TimeSpan equality compares tick counts.
			return new ScriptBoolean((TimeSpan) ts1.ToPrimitiveObject() == (TimeSpan) ts2.ToPrimitiveObject());
		}

		/// <summary>
		/// Returns a boolean to non-equality of the two ScriptTimeSpan objects.
		/// </summary>
		/// <param name="ts1">Left operand.</param>
		/// <param name="ts2">Right operand.</param>
		/// <returns>True if not-equal; otherwise false.</returns>
		public static ScriptBoolean operator !=(ScriptTimeSpan ts1, ScriptTimeSpan ts2) {
			// Mirrors operator == with every result inverted, including the null cases.
			if (ReferenceEquals(ts1, ts2)) {
				return ScriptBoolean.False;
			}
			if ((object)ts1 == null || (object)ts2 == null) {
				return ScriptBoolean.True;
			}
			return new ScriptBoolean((TimeSpan) ts1.ToPrimitiveObject() != (TimeSpan) ts2.ToPrimitiveObject());
		}

		/// <summary>
		/// Returns a boolean to indicate if the left operand is less than the right operand.
		/// </summary>
		/// <param name="d1">Left operand.</param>
		/// <param name="d2">Right operand.</param>
		/// <returns>Boolean indicating condition.</returns>
		public static ScriptBoolean operator <(ScriptTimeSpan d1, ScriptTimeSpan d2) {
			// There are no null checks here or in the other ordering operators, so a null operand
			// throws NullReferenceException.
			return new ScriptBoolean((TimeSpan) d1.ToPrimitiveObject() < (TimeSpan) d2.ToPrimitiveObject());
		}

		/// <summary>
		/// Returns a boolean to indicate if the left operand is greater than the right operand.
		/// </summary>
		/// <param name="d1">Left operand.</param>
		/// <param name="d2">Right operand.</param>
		/// <returns>Boolean indicating condition.</returns>
		public static ScriptBoolean operator >(ScriptTimeSpan d1, ScriptTimeSpan d2) {
			return new ScriptBoolean((TimeSpan) d1.ToPrimitiveObject() > (TimeSpan) d2.ToPrimitiveObject());
		}

		/// <summary>
		/// Returns a boolean to indicate if the left operand is less than the right operand.
		/// </summary>
		/// <param name="d1">Left operand.</param>
		/// <param name="d2">Right operand.</param>
		/// <returns>Boolean indicating condition.</returns>
		public static ScriptBoolean operator <=(ScriptTimeSpan d1, ScriptTimeSpan d2) {
			return new ScriptBoolean((TimeSpan) d1.ToPrimitiveObject() <= (TimeSpan) d2.ToPrimitiveObject());
		}

		/// <summary>
		/// Returns a boolean to indicate if the left operand is greater than the right operand.
		/// </summary>
		/// <param name="d1">Left operand.</param>
		/// <param name="d2">Right operand.</param>
		/// <returns>Boolean indicating condition.</returns>
		public static ScriptBoolean operator >=(ScriptTimeSpan d1, ScriptTimeSpan d2) {
			return new ScriptBoolean((TimeSpan) d1.ToPrimitiveObject() >= (TimeSpan) d2.ToPrimitiveObject());
		}

		/// <summary>
		/// Converts the ScriptTimeSpan into a string.
		/// </summary>
		public static explicit operator string(ScriptTimeSpan value) {
			// Goes through TimeSpan's own formatting rather than the private formatter, so 45
			// seconds gives "00:00:45" rather than "0:45".
			return Convert.ToString(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Converts the ScriptTimeSpan into a TimeSpan.
		/// </summary>
		public static implicit operator TimeSpan(ScriptTimeSpan value) {
			// Add, Subtract and ScriptDateTime.Subtract use this to unwrap their arguments; a null
			// value throws.
			return (TimeSpan) value.ToPrimitiveObject();
		}

		public override object Clone() {
			// Copying the struct is enough to make an independent clone.
			return new ScriptTimeSpan(_timeSpan);
		}

		#region ISerializable Members
		/// <summary>
		/// Rebuilds the span from the stored tick count, so the round trip is exact; the key must
		/// match the one GetObjectData writes.
		/// </summary>
		protected ScriptTimeSpan(SerializationInfo info, StreamingContext context) {
			if (info == null) {
				throw new ArgumentNullException("info");
			}

			_timeSpan = new TimeSpan(info.GetInt64("ts"));
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			// Writes the tick count rather than the struct, so the stored form is a plain Int64.
			info.AddValue("ts", _timeSpan.Ticks);
		}
		#endregion
	}
}
