using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace ZenvoLia {
	/// <summary>
	/// Represents a signed IEEE 64-bit (8-byte) double-precision floating-point number.
	/// </summary>
	[ScriptObjectClass("Number", "Represents a signed IEEE 64-bit (8-byte) double-precision floating-point number ranging in value from -1.79769313486231570E+308 through -4.94065645841246544E-324 for negative values and from 4.94065645841246544E-324 through 1.79769313486231570E+308 for positive values.")]
	[DebuggerDisplay("ScriptNumber = {_number}")]
    [Serializable]
	public class ScriptNumber : ScriptObject, ISerializable {
		/// <summary>
		/// Assigned only in the constructors, so an instance never changes value after creation.
		/// </summary>
		private double _number;

		/// <summary>
		/// Initializes a new instance of the ScriptNumber class.
		/// </summary>
		[ScriptObjectConstructor("Number", "Initializes a new Number instance with a value of 0 (zero). This has the same affect as using a numeric literal with a value of zero.")]
		public ScriptNumber() {
			_number = 0;
		}

		/// <summary>
		/// Initializes a new instance of the ScriptNumber class using the specified double.
		/// </summary>
		/// <param name="value"></param>
		public ScriptNumber(double value) {
			_number = value;
		}

		/// <summary>
		/// Initializes a new instance of the ScriptNumber class by converting the specified ScriptNumber.
		/// </summary>
		/// <param name="value">A number.</param>      
		[ScriptObjectConstructorParameter("value", "A number.")]
		[ScriptObjectConstructor("Number", "Initializes a new Number instance to the specified number value.")]
		public ScriptNumber(ScriptNumber value) {
			_number = value._number;
		}

		/// <summary>
		/// Initializes a new instance of the ScriptNumber class by converting the specified ScriptBoolean.
		/// </summary>
		/// <param name="value">A boolean.</param>
		[ScriptObjectConstructorParameter("value", "A boolean.")]
		[ScriptObjectConstructor("Number", "Initializes a new Number instance by converting a boolean to a number. false results in 0 (zero), and true results in 1.")]
		public ScriptNumber(ScriptBoolean value) {
			_number = ((bool)value) ? 1 : 0;
		}

		/// <summary>
		/// Initializes a new instance of the ScriptNumber class by converting the specified ScriptString.
		/// </summary>
		/// <param name="value">A string.</param>
		[ScriptObjectConstructorParameter("value", "A string.")]
		[ScriptObjectConstructor("Number", "Initializes a new Number instance by converting the specified string to a number.")]
		public ScriptNumber(ScriptString value) {
			// Parses with the current culture. Under en-US "1,5" becomes 15 because the comma is a
			// group separator; under de-DE it becomes 1.5. Unparseable text throws
			// FormatException.
			_number = Convert.ToDouble((string)value);
		}

        public override string ToDisplayString(ScriptObjectPropertyAttribute attribute) {
            string result = null;

            // The attribute's numeric values and display texts are read as parallel arrays, so
            // they must have equal length and order.
            if (attribute.HasNumberList) {
                // Matching is exact double equality, so 0.1 + 0.2 does not find a listed 0.3 and
                // falls back to the plain string.
                int index = Array.IndexOf(attribute.GetNumericValues(), (double)this);
                if (index > -1) {
                    result = attribute.GetNumericValueDisplayTexts()[index];
                }
            }

            if (result == null) {
                result = (string)this;
            }

            return result;
        }

		/// <summary>
		/// Return the .net value.
		/// </summary>
		/// <returns></returns>
		public override string ToPrimitiveString() {
			// Uses the current culture, so 1.5 prints as "1,5" under de-DE.
			return _number.ToString();
		}

		/// <summary>
		/// Return the .net value.
		/// </summary>
		public string ToPrimitiveString(string format) {
			return _number.ToString(format);
		}

		/// <summary>
		/// Return the .net value.
		/// </summary>
		/// <returns></returns>
		public override double ToPrimitiveDouble() {
			return _number;
		}

		/// <summary>
		/// Return the .net value.
		/// </summary>
		/// <returns></returns>
		public override int ToPrimitiveInt32() {
			// Convert.ToInt32 rounds half to even: 2.5 gives 2, 3.5 gives 4 and -2.5 gives -2. NaN
			// or values outside the int range throw OverflowException.
			return Convert.ToInt32(_number);
		}

		/// <summary>
		/// Return the .net value.
		/// </summary>
		/// <returns></returns>
		public override bool ToPrimitiveBoolean() {
			// Any nonzero value, NaN included, is true.
			return Convert.ToBoolean(_number);
		}

		/// <summary>
		/// Return the .net value.
		/// </summary>
		/// <returns></returns>
		public override object ToPrimitiveObject() {
			// Returns a boxed double. The operators below unbox it with a (double) cast, which
			// throws InvalidCastException if an override returns any other type.
			return _number;
		}

		/// <summary>
		/// Converts the numeric value of this instance to its equivalent string representation.
		/// </summary>
		/// <returns></returns>
		[ScriptObjectMethod("To String", "Converts the numeric value of this instance to it's equivalent string representation using the computers current locale format.")]
		public new ScriptString ToString() {
			return new ScriptString(_number.ToString());
		}

		/// <summary>
		/// Converts the numeric value of this instance to its equivalent string representation.
		/// </summary>
		/// <param name="format">A format string.</param>
		/// <returns></returns>
		[ScriptObjectMethod("To String with specified format", "Converts the numeric value of this instance to it's equivalent string representation using the specified format.")]
		[ScriptObjectMethodParameter("format", "A format string.")]
		public ScriptString ToString(ScriptString format) {
			return new ScriptString(_number.ToString((string)format));
		}

		/// <summary>
		/// Convert to byte.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator byte(ScriptNumber value) {
			// Rounds half to even before the range check: 254.5 gives 254, while 255.5 rounds to
			// 256 and throws OverflowException.
			return Convert.ToByte(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Convert to sbyte.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator sbyte(ScriptNumber value) {
			return Convert.ToSByte(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Convert to short.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator short(ScriptNumber value) {
			return Convert.ToInt16(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Convert to ushort.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator ushort(ScriptNumber value) {
			return Convert.ToUInt16(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Convert to int.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator int(ScriptNumber value) {
			return Convert.ToInt32(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Convert to uint.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator uint(ScriptNumber value) {
			return Convert.ToUInt32(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Convert to long.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator long(ScriptNumber value) {
			return Convert.ToInt64(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Convert to ulong.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator ulong(ScriptNumber value) {
			// A negative value that does not round to 0 throws OverflowException.
			return Convert.ToUInt64(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Convert to decimal.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator decimal(ScriptNumber value) {
			// The double is rounded to at most 15 significant digits. NaN, infinities and values
			// beyond the decimal range throw OverflowException.
			return Convert.ToDecimal(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Convert to double.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static implicit operator double(ScriptNumber value) {
            // The only implicit conversion; it unboxes without rounding or range checks.
            return (double)value.ToPrimitiveObject();
		}

		/// <summary>
		/// Convert to float.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator float(ScriptNumber value) {
			return Convert.ToSingle(value.ToPrimitiveObject());
		}
        
        /// <summary>
		/// Convert to string.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator string(ScriptNumber value) {
			// Culture-dependent, like ToPrimitiveString.
			return Convert.ToString(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Convert to bool.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static explicit operator bool(ScriptNumber value) {
			return Convert.ToBoolean(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Perform an equality comparison on ScriptNumber operands.
		/// </summary>
		/// <param name="n1"></param>
		/// <param name="n2"></param>
		/// <returns></returns>
		public static ScriptBoolean operator ==(ScriptNumber n1, ScriptNumber n2) {
			// The reference check comes first. Two nulls are therefore equal, and the same NaN
			// instance equals itself while two separate NaN instances do not.
			if (System.Object.ReferenceEquals(n1, n2)) {
				return ScriptBoolean.True;
			}
			if ((object)n1 == null || (object)n2 == null) {
				return ScriptBoolean.False;
			}

			return new ScriptBoolean((double)n1.ToPrimitiveObject() == (double)n2.ToPrimitiveObject());
		}
		
		/// <summary>
		/// Perform an inequality comparison on ScriptNumber operands.
		/// </summary>
		/// <param name="n1"></param>
		/// <param name="n2"></param>
		/// <returns></returns>
		public static ScriptBoolean operator !=(ScriptNumber n1, ScriptNumber n2) {
			// Mirrors ==: two nulls are not unequal, one null is unequal, and two separate NaN
			// instances are unequal.
			if (System.Object.ReferenceEquals(n1, n2)) {
				return ScriptBoolean.False;
			}
			if ((object)n1 == null || (object)n2 == null) {
				return ScriptBoolean.True;
			}

			return new ScriptBoolean((double)n1.ToPrimitiveObject() != (double)n2.ToPrimitiveObject());
		}

		/// <summary>
		/// Performs a relational '<' comparison on ScriptNumber operands.
		/// </summary>
		/// <param name="n1"></param>
		/// <param name="n2"></param>
		/// <returns></returns>
		public static ScriptBoolean operator <(ScriptNumber n1, ScriptNumber n2) {
			// Neither this nor the other relational operators handle null, so a null operand
			// throws NullReferenceException. Any comparison with NaN is false.
			return new ScriptBoolean((double)n1.ToPrimitiveObject() < (double)n2.ToPrimitiveObject());
		}

		/// <summary>
		/// Perform a relational '>' comparison on ScriptNumber operands.
		/// </summary>
		/// <param name="n1"></param>
		/// <param name="n2"></param>
		/// <returns></returns>
		public static ScriptBoolean operator >(ScriptNumber n1, ScriptNumber n2) {
			return new ScriptBoolean((double)n1.ToPrimitiveObject() > (double)n2.ToPrimitiveObject());
		}

		/// <summary>
		/// Perform a relational '<=' comparison on ScriptNumber operands.
		/// </summary>
		/// <param name="n1"></param>
		/// <param name="n2"></param>
		/// <returns></returns>
		public static ScriptBoolean operator <=(ScriptNumber n1, ScriptNumber n2) {
			return new ScriptBoolean((double)n1.ToPrimitiveObject() <= (double)n2.ToPrimitiveObject());
		}

		/// <summary>
		/// Perform a relational '>=' comparison on ScriptNumber operands.
		/// </summary>
		/// <param name="n1"></param>
		/// <param name="n2"></param>
		/// <returns></returns>
		public static ScriptBoolean operator >=(ScriptNumber n1, ScriptNumber n2) {
			return new ScriptBoolean((double)n1.ToPrimitiveObject() >= (double)n2.ToPrimitiveObject());
		}

		/// <summary>
		/// PErform an addition operation on ScriptNumber operands.
		/// </summary>
		/// <param name="n1"></param>
		/// <param name="n2"></param>
		/// <returns></returns>
		public static ScriptNumber operator +(ScriptNumber n1, ScriptNumber n2) {
			// Arithmetic follows IEEE rules and never throws. Overflow yields infinity, so 1e308 +
			// 1e308 is positive infinity.
			return new ScriptNumber((double)n1.ToPrimitiveObject() + (double)n2.ToPrimitiveObject());
		}

		/// <summary>
		/// Perform an subtraction operation on ScriptNumber operands.
		/// </summary>
		/// <param name="n1"></param>
		/// <param name="n2"></param>
		/// <returns></returns>
		public static ScriptNumber operator -(ScriptNumber n1, ScriptNumber n2) {
			return new ScriptNumber((double)n1.ToPrimitiveObject() - (double)n2.ToPrimitiveObject());
		}

		/// <summary>
		/// Perform a multiplication operation on ScriptNumber operands.
		/// </summary>
		/// <param name="n1"></param>
		/// <param name="n2"></param>
		/// <returns></returns>
		public static ScriptNumber operator *(ScriptNumber n1, ScriptNumber n2) {
			return new ScriptNumber((double)n1.ToPrimitiveObject() * (double)n2.ToPrimitiveObject());
		}
		
		/// <summary>
		/// Perform a division operation on ScriptNumber operands.
		/// </summary>
		/// <param name="n1"></param>
		/// <param name="n2"></param>
		/// <returns></returns>
		public static ScriptNumber operator /(ScriptNumber n1, ScriptNumber n2) {
			// Division by zero yields a value instead of an exception: 1 / 0 is positive infinity
			// and 0 / 0 is NaN.
			return new ScriptNumber((double)n1.ToPrimitiveObject() / (double)n2.ToPrimitiveObject());
		}

		#region serialization

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns></returns>
		public override object Clone() {
			return new ScriptNumber(_number);
		}

		/// <summary>
		/// Serialization constructor to enable FCL serialization.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected ScriptNumber(SerializationInfo info, StreamingContext context) {
			if (info == null) {
				throw new ArgumentNullException("info");
			}

			// Key "n" must match GetObjectData.
			_number = info.GetDouble("n");
		}

		/// <summary>
		/// Populates the given serialization info object with the data needed to serialize the current instance.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("n", _number);
		}

		#endregion
	}
}
