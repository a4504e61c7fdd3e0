/*
 * Wraps a System.DateTime as a script-visible value, exposing constructors, properties and methods
 * through the ScriptObject attributes so scripts can build, read and shift dates. The wrapped
 * value is set only in constructors, so every Add or Subtract call returns a fresh instance and
 * leaves the original untouched. Interval arithmetic goes through ScriptTimeSpan: its implicit
 * TimeSpan conversion supplies the argument and its TimeSpan constructor wraps the result.
 * Comparison operators unwrap both sides through ToPrimitiveObject and return ScriptBoolean rather
 * than bool. Serialization writes and reads the value under the single key "d".
 */
using System;
using System.Runtime.Serialization;

namespace ZenvoLia {
	[Serializable]
	[ScriptObjectClass("DateTime", "Represents an instant in time, typically expressed as a date and time of day.")]
	[System.Diagnostics.DebuggerDisplay("ScriptDateTime = {_dateTime}")]
	public class ScriptDateTime : ScriptObject, ISerializable {
		/// <summary>
		/// The only state. DateTime is a value type, so copies and clones of this field share
		/// nothing.
		/// </summary>
		private DateTime _dateTime;

		/// <summary>
		/// Reads the local clock once at construction, so two instances built one after the other
		/// can hold different values.
		/// </summary>
		[ScriptObjectConstructor("DateTime", "Initializes a new DateTime instance to the current date and time.")]
		public ScriptDateTime() : this(DateTime.Now) {
		}

		/// <summary>
		/// Every other constructor and every method that produces a new date ends here; the value
		/// is stored as given, including its Kind.
		/// </summary>
		public ScriptDateTime(DateTime value) {
			_dateTime = value;
		}

		/// <summary>
		/// Components pass through ScriptNumber's int conversion before DateTime validates them. An
		/// impossible date such as month 13 or 30 February throws ArgumentOutOfRangeException
		/// rather than rolling over, and the time of day is midnight.
		/// </summary>
		[ScriptObjectConstructor("DateTime", "Initializes a new DateTime instance to the specified year, month, and day.")]
		[ScriptObjectConstructorParameter("year", "The year.")]
		[ScriptObjectConstructorParameter("month", "The month.")]
		[ScriptObjectConstructorParameter("day", "The numeric day of the month.")]
		public ScriptDateTime(ScriptNumber year, ScriptNumber month, ScriptNumber day)
			: this(new DateTime((int) year, (int) month, (int) day)) {
		}

		/// <summary>
		/// Same validation as the three-part form, extended to hour 0 to 23 and minute and second 0
		/// to 59; milliseconds are zero.
		/// </summary>
		[ScriptObjectConstructor("DateTime", "Initializes a new DateTime instance to the specified year, month, day, hour, minute, and second.")]
		[ScriptObjectConstructorParameter("year", "The year.")]
		[ScriptObjectConstructorParameter("month", "The month.")]
		[ScriptObjectConstructorParameter("day", "The numeric day of the month.")]
		[ScriptObjectConstructorParameter("hour", "The hour.")]
		[ScriptObjectConstructorParameter("minute", "The minute.")]
		[ScriptObjectConstructorParameter("second", "The second.")]
		public ScriptDateTime(ScriptNumber year, ScriptNumber month, ScriptNumber day,
			ScriptNumber hour, ScriptNumber minute, ScriptNumber second)
			: this(new DateTime((int) year, (int) month, (int) day, (int) hour, (int) minute, (int) second)) {
		}

		/// <summary>
		/// Returns ScriptString and so hides Object.ToString instead of overriding it; code holding
		/// the instance as object reaches the inherited method instead. The text uses the current
		/// culture, matching ToPrimitiveString.
		/// </summary>
		[ScriptObjectMethod("To String", "Converts the value of this instance to its equivalent string representation using the computers current format.")]
		public ScriptString ToString() {
			return new ScriptString(_dateTime.ToString());
		}

		/// <summary>
		/// The format string goes straight to DateTime.ToString, so standard and custom .NET date
		/// formats apply, and an invalid one throws FormatException.
		/// </summary>
		[ScriptObjectMethod("To String using specified format", "Converts the value of this instance to its equivalent string representation using the specified format.")]
		[ScriptObjectMethodParameter("format", "A format string.")]
		public ScriptString ToString(ScriptString format) {
			return new ScriptString(_dateTime.ToString((string) format));
		}

		[ScriptObjectProperty("Day Of Week", "Gets the day of the week. 0=Sunday, 1=Monday, etc.")]
		public ScriptNumber DayOfWeek {
			get {
				// The cast turns the System.DayOfWeek enum into its number, Sunday 0 through
				// Saturday 6.
				return new ScriptNumber((int) _dateTime.DayOfWeek);
			}
		}

		[ScriptObjectProperty("Day Of Year", "Gets the day of the year.")]
		public ScriptNumber DayOfYear {
			get {
				// One-based, so 1 January gives 1 and 31 December gives 365 or 366.
				return new ScriptNumber(_dateTime.DayOfYear);
			}
		}

		[ScriptObjectProperty("Day", "Gets the day component of the date.")]
		public ScriptNumber Day {
			get {
				return new ScriptNumber(_dateTime.Day);
			}
		}

		[ScriptObjectProperty("Month", "Gets the month component of the date.")]
		public ScriptNumber Month {
			get {
				return new ScriptNumber(_dateTime.Month);
			}
		}

		[ScriptObjectProperty("Year", "Gets the year component of the date.")]
		public ScriptNumber Year {
			get {
				return new ScriptNumber(_dateTime.Year);
			}
		}

		[ScriptObjectProperty("Hour", "Gets the hour component of the date.")]
		public ScriptNumber Hour {
			get {
				return new ScriptNumber(_dateTime.Hour);
			}
		}

		[ScriptObjectProperty("Minute", "Gets the minute component of the date.")]
		public ScriptNumber Minute {
			get {
				return new ScriptNumber(_dateTime.Minute);
			}
		}

		[ScriptObjectProperty("Second", "Gets the second component of the date.")]
		public ScriptNumber Second {
			get {
				return new ScriptNumber(_dateTime.Second);
			}
		}

		[ScriptObjectProperty("Millisecond", "Gets the millisecond component of the date.")]
		public ScriptNumber Millisecond {
			get {
				return new ScriptNumber(_dateTime.Millisecond);
			}
		}

		[ScriptObjectProperty("TimeOfDay", "Gets the time of day for this instance.")]
		public ScriptTimeSpan TimeOfDay {
			get {
				// Time elapsed since midnight of the same day, e.g. 14:30:05 yields a span of 14
				// hours, 30 minutes and 5 seconds.
				return new ScriptTimeSpan(_dateTime.TimeOfDay);
			}
		}

		[ScriptObjectProperty("IsWeekday", "Gets a boolean indicating if the date is a weekday (Monday through Friday).")]
		public ScriptBoolean IsWeekday {
			get {
				// Relies on Monday through Friday being the contiguous enum values 1 to 5, so a
				// single range test covers all five days.
				return new ScriptBoolean((_dateTime.DayOfWeek >= System.DayOfWeek.Monday) && (_dateTime.DayOfWeek <= System.DayOfWeek.Friday));
			}
		}

		[ScriptObjectProperty("IsWeekend", "Gets a boolean indicating if the date is a weekend (Saturday or Sunday).")]
		public ScriptBoolean IsWeekend {
			get {
				// The exact complement of IsWeekday, since Saturday and Sunday are the only two
				// values outside 1 to 5.
				return new ScriptBoolean((_dateTime.DayOfWeek == System.DayOfWeek.Saturday) || (_dateTime.DayOfWeek == System.DayOfWeek.Sunday));
			}
		}

		[ScriptObjectMethod("Add Days", "Adds the specified number of days to the value of this instance.")]
		[ScriptObjectMethodParameter("days", "A number of whole and fractional days. The value parameter can be negative or positive.")]
		public ScriptDateTime AddDays(ScriptNumber days) {
			// Fractional days carry into the time, e.g. 0.5 adds twelve hours. A result outside
			// DateTime's range throws ArgumentOutOfRangeException.
			return new ScriptDateTime(_dateTime.AddDays((double) days));
		}

		[ScriptObjectMethod("Add Hours", "Adds the specified number of hours to the value of this instance.")]
		[ScriptObjectMethodParameter("hours", "A number of whole and fractional hours. The value parameter can be negative or positive.")]
		public ScriptDateTime AddHours(ScriptNumber hours) {
			return new ScriptDateTime(_dateTime.AddHours((double) hours));
		}

		[ScriptObjectMethod("Add Milliseconds", "Adds the specified number of milliseconds to the value of this instance.")]
		[ScriptObjectMethodParameter("milliseconds", "A number of whole and fractional milliseconds. The value parameter can be negative or positive. Note that this value is rounded to the nearest integer.")]
		public ScriptDateTime AddMilliseconds(ScriptNumber milliseconds) {
			return new ScriptDateTime(_dateTime.AddMilliseconds((double) milliseconds));
		}

		[ScriptObjectMethod("Add Minutes", "Adds the specified number of minutes to the value of this instance.")]
		[ScriptObjectMethodParameter("minutes", "A number of whole and fractional minutes. The value parameter can be negative or positive.")]
		public ScriptDateTime AddMinutes(ScriptNumber minutes) {
			return new ScriptDateTime(_dateTime.AddMinutes((double) minutes));
		}

		[ScriptObjectMethod("Add Months", "Adds the specified number of months to the value of this instance.")]
		[ScriptObjectMethodParameter("months", "A number of months. The months parameter can be negative or positive.")]
		public ScriptDateTime AddMonths(ScriptNumber months) {
			// Takes whole months through the int conversion. DateTime.AddMonths clamps the day to
			// the end of the target month, so 31 January plus 1 gives 28 or 29 February.
			return new ScriptDateTime(_dateTime.AddMonths((int) months));
		}

		[ScriptObjectMethod("Add Seconds", "Adds the specified number of seconds to the value of this instance.")]
		[ScriptObjectMethodParameter("seconds", "A number of whole and fractional seconds. The value parameter can be negative or positive.")]
		public ScriptDateTime AddSeconds(ScriptNumber seconds) {
			return new ScriptDateTime(_dateTime.AddSeconds((double) seconds));
		}

		[ScriptObjectMethod("Add Years", "Adds the specified number of years to the value of this instance.")]
		[ScriptObjectMethodParameter("years", "A number of years. The value parameter can be negative or positive.")]
		public ScriptDateTime AddYears(ScriptNumber years) {
			// Clamps in the same way: 29 February moves to 28 February when the target year is not
			// a leap year.
			return new ScriptDateTime(_dateTime.AddYears((int) years));
		}

		[ScriptObjectMethod("Subtract", "Subtracts the specified date and time from this instance.")]
		[ScriptObjectMethodParameter("value", "An instance of DateTime.")]
		public ScriptTimeSpan Subtract(ScriptDateTime value) {
			// Unwraps the argument through the implicit DateTime operator below. The resulting
			// span is negative when the argument is later than this instance.
			return new ScriptTimeSpan(_dateTime.Subtract((DateTime) value));
		}

		[ScriptObjectMethod("Subtract", "Subtracts the specified duration from this instance.")]
		[ScriptObjectMethodParameter("value", "An instance of TimeSpan.")]
		public ScriptDateTime Subtract(ScriptTimeSpan value) {
			// The argument's implicit TimeSpan conversion feeds DateTime.Subtract, so subtracting
			// a negative span moves the date forward.
			return new ScriptDateTime(_dateTime.Subtract((TimeSpan) value));
		}

		[ScriptObjectProperty("Now", "Gets a DateTime object that is set to the current date and time, expressed in local time.")]
		public static ScriptDateTime Now {
			get {
				// Each read builds a new instance from the clock; nothing is cached.
				return new ScriptDateTime(DateTime.Now);
			}
		}

		[ScriptObjectProperty("Today", "Gets a DateTime object that is set to the current date at midnight.")]
		public static ScriptDateTime Today {
			get {
				// The time part is zero, e.g. a read at 15:20 gives today at 00:00:00.
				return new ScriptDateTime(DateTime.Today);
			}
		}

		/// <summary>
		/// Uses the current culture's general format, the same text the script-facing ToString
		/// produces.
		/// </summary>
		public override string ToPrimitiveString() {
			return _dateTime.ToString();
		}
		public string ToPrimitiveString(string format) {
			return _dateTime.ToString(format);
		}
		/// <summary>
		/// Lets host code choose a culture explicitly instead of the current one.
		/// </summary>
		public string ToPrimitiveString(string format, IFormatProvider provider) {
			return _dateTime.ToString(format, provider);
		}

		/// <summary>
		/// Returns the value boxed; the operators and conversions below unbox it with a cast.
		/// </summary>
		public override object ToPrimitiveObject() {
			return _dateTime;
		}

		/// <summary>
		/// Returns a boolean to equality of the two ScriptDateTime objects.
		/// </summary>
		/// <param name="d1">Left operand.</param>
		/// <param name="d2">Right operand.</param>
		/// <returns>True if equal.</returns>
		public static ScriptBoolean operator ==(ScriptDateTime d1, ScriptDateTime d2) {
			// Catches the same object on both sides, including both null, before any member is
			// touched.
			if (ReferenceEquals(d1, d2)) {
				return ScriptBoolean.True;
			}
			// Casting to object makes these null tests use reference equality instead of calling
			// this operator again.
			if ((object)d1 == null || (object)d2 == null) {
				return ScriptBoolean.False;
			}
			// DateTime equality compares ticks only, so a local value and a UTC value with equal
			// ticks count as equal.
			return new ScriptBoolean((DateTime) d1.ToPrimitiveObject() == (DateTime) d2.ToPrimitiveObject());
		}

		/// <summary>
		/// Returns a boolean to equality of the two ScriptDateTimes objects.
		/// </summary>
		/// <param name="d1">Left operand.</param>
		/// <param name="d2">Right operand.</param>
		/// <returns>True if equal.</returns>
		public static ScriptBoolean operator !=(ScriptDateTime d1, ScriptDateTime d2) {
			// Mirrors operator == with every result inverted, including the null cases.
			if (ReferenceEquals(d1, d2)) {
				return ScriptBoolean.False;
			}
			if ((object)d1 == null || (object)d2 == null) {
				return ScriptBoolean.True;
			}
			return new ScriptBoolean((DateTime) d1.ToPrimitiveObject() != (DateTime) d2.ToPrimitiveObject());
		}

		/// <summary>
		/// Returns a boolean to indicate if the left operand is less than the right operand.
		/// </summary>
		/// <param name="d1">Left operand.</param>
		/// <param name="d2">Right operand.</param>
		/// <returns>Boolean indicating condition.</returns>
		public static ScriptBoolean operator <(ScriptDateTime d1, ScriptDateTime d2) {
			// There are no null checks here or in the other ordering operators, so a null operand
			// throws NullReferenceException at ToPrimitiveObject.
			return new ScriptBoolean((DateTime) d1.ToPrimitiveObject() < (DateTime) d2.ToPrimitiveObject());
		}

		/// <summary>
		/// Returns a boolean to indicate if the left operand is greater than the right operand.
		/// </summary>
		/// <param name="d1">Left operand.</param>
		/// <param name="d2">Right operand.</param>
		/// <returns>Boolean indicating condition.</returns>
		public static ScriptBoolean operator >(ScriptDateTime d1, ScriptDateTime d2) {
			return new ScriptBoolean((DateTime) d1.ToPrimitiveObject() > (DateTime) d2.ToPrimitiveObject());
		}

		/// <summary>
		/// Returns a boolean to indicate if the left operand is less than the right operand.
		/// </summary>
		/// <param name="d1">Left operand.</param>
		/// <param name="d2">Right operand.</param>
		/// <returns>Boolean indicating condition.</returns>
		public static ScriptBoolean operator <=(ScriptDateTime d1, ScriptDateTime d2) {
			return new ScriptBoolean((DateTime) d1.ToPrimitiveObject() <= (DateTime) d2.ToPrimitiveObject());
		}

		/// <summary>
		/// Returns a boolean to indicate if the left operand is greater than the right operand.
		/// </summary>
		/// <param name="d1">Left operand.</param>
		/// <param name="d2">Right operand.</param>
		/// <returns>Boolean indicating condition.</returns>
		public static ScriptBoolean operator >=(ScriptDateTime d1, ScriptDateTime d2) {
			return new ScriptBoolean((DateTime) d1.ToPrimitiveObject() >= (DateTime) d2.ToPrimitiveObject());
		}

		/// <summary>
		/// Converts the ScriptDateTime into a string.
		/// </summary>
		public static explicit operator string(ScriptDateTime value) {
			// Formats the boxed DateTime with the current culture, giving the same text as
			// ToPrimitiveString.
			return Convert.ToString(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Converts the ScriptDateTime into a DateTime.
		/// </summary>
		public static implicit operator DateTime(ScriptDateTime value) {
			// Lets a ScriptDateTime be used wherever a DateTime is expected, as Subtract does; a
			// null value throws.
			return (DateTime) value.ToPrimitiveObject();
		}

		public override object Clone() {
			// Copying the struct is enough to make an independent clone.
			return new ScriptDateTime(_dateTime);
		}

		#region ISerializable Members
		/// <summary>
		/// Must read the same key that GetObjectData writes; renaming only one of them breaks the
		/// round trip of stored data.
		/// </summary>
		protected ScriptDateTime(SerializationInfo info, StreamingContext context) {
			if (info == null) {
				throw new ArgumentNullException("info");
			}

			_dateTime = info.GetDateTime("d");
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			// Stores the whole DateTime under "d" for the constructor above to read back.
			info.AddValue("d", _dateTime);
		}
		#endregion
	}
}
