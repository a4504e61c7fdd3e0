using System;
using System.Runtime.Serialization;

namespace ZenvoLia {
	/// <summary>
	/// Represents a Boolean value of true or false.
	/// </summary>
	[Serializable]
	[ScriptObjectClass("Boolean", "Represents a Boolean value of true or false.")]
	[System.Diagnostics.DebuggerDisplay("ScriptBoolean = {_boolean}")]
	public class ScriptBoolean : ScriptObject, ISerializable {
		bool _boolean;		// The boolean value

		/// <summary>
		/// Initializes a new instance of the Boolean class with a value of false.
		/// </summary>
		[ScriptObjectConstructor("Boolean", "Initializes a new instance of the Boolean class with a value of false.")]
		public ScriptBoolean() : this(false) {
		}

		public ScriptBoolean(bool value) {
			_boolean = value;
		}

		/// <summary>
		/// Initializes a new instance of the Boolean class to the boolean representation of the specified string.
		/// </summary>
		/// <param name="value">A string to convert to a boolean.</param>
		[ScriptObjectConstructor("Boolean", "Initializes a new instance of the Boolean class to the boolean representation of the specified string.")]
		[ScriptObjectConstructorParameter("value", "A string to convert to a boolean.")]
		public ScriptBoolean(ScriptString value) {
			// Convert.ToBoolean accepts only "True" or "False", ignoring case and surrounding
			// white space. Any other text throws FormatException, and a null string gives false.
			_boolean = Convert.ToBoolean((string) value);
		}

		/// <summary>
		/// Initializes a new instance of the Boolean class to the boolean representation of the specified number..
		/// </summary>
		/// <param name="value">A number to convert to a boolean.</param>
		[ScriptObjectConstructor("Boolean", "Initializes a new instance of the Boolean class to the boolean representation of the specified number.")]
		[ScriptObjectConstructorParameter("value", "A number to convert to a boolean.")]
		public ScriptBoolean(ScriptNumber value) {
			// Zero gives false, and every other value, negative ones included, gives true.
			_boolean = Convert.ToBoolean((double) value);
		}

		/// <summary>
		/// Initializes a new instance of the Boolean class to the specified value.
		/// </summary>
		/// <param name="value">The value to assign to the boolean.</param>
		[ScriptObjectConstructor("Boolean", "Initializes a new instance of the Boolean class to the specified value.")]
		[ScriptObjectConstructorParameter("value", "The value to assign to the boolean.")]
		public ScriptBoolean(ScriptBoolean value) {
			_boolean = value._boolean;
		}

		/// <summary>
		/// Initializes a new instance of the Boolean class to the specified ScriptObject.
		/// </summary>
		/// <param name="value">The value to assign to the boolean.  Assigned to true for all values.</param>
		public ScriptBoolean(IScriptObject value) {
			// The argument is never read, so any script object passed here becomes true.
			_boolean = true;
		}

		/// <summary>
		/// Gets a read-only instance of a True ScriptBoolean.
		/// </summary>
		public static ScriptBoolean True {
			get {
				// Each read builds a new instance. Two reads of True are equal in value but are
				// not the same reference.
				return new ScriptBoolean(true);
			}
		}

		/// <summary>
		/// Gets a read-only instance of a False ScriptBoolean.
		/// </summary>
		public static ScriptBoolean False {
			get {
				return new ScriptBoolean(false);
			}
		}

		public override string ToString() {
			return _boolean.ToString();
		}
		public override string ToPrimitiveString() {
			// bool.ToString yields "True" or "False", and lowering it gives the script-facing
			// "true" or "false".
			return _boolean.ToString().ToLower();
		}
		public override double ToPrimitiveDouble() {
			// true becomes 1.0 and false becomes 0.0.
			return Convert.ToDouble(_boolean);
		}
		public override int ToPrimitiveInt32() {
			return Convert.ToInt32(_boolean);
		}
		public override bool ToPrimitiveBoolean() {
			return _boolean;
		}
		public override object ToPrimitiveObject() {
			return _boolean;
		}

		/// <summary>
		/// Converts the ScriptBoolean into a byte.
		/// </summary>
		public static explicit operator byte(ScriptBoolean value){
			// The boxed bool converts to 1 for true and 0 for false, and the other numeric
			// operators below do the same. A null value throws before any conversion happens.
			return Convert.ToByte(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Converts the ScriptBoolean into a sbyte.
		/// </summary>
		public static explicit operator sbyte(ScriptBoolean value){
			return Convert.ToSByte(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Converts the ScriptBoolean into a short.
		/// </summary>
		public static explicit operator short(ScriptBoolean value){
			return Convert.ToInt16(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Converts the ScriptBoolean into a ushort.
		/// </summary>
		public static explicit operator ushort(ScriptBoolean value){
			return Convert.ToUInt16(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Converts the ScriptBoolean into a int.
		/// </summary>
		public static explicit operator int(ScriptBoolean value){
			return Convert.ToInt32(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Converts the ScriptBoolean into a uint.
		/// </summary>
		public static explicit operator uint(ScriptBoolean value){
			return Convert.ToUInt32(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Converts the ScriptBoolean into a long.
		/// </summary>
		public static explicit operator long(ScriptBoolean value){
			return Convert.ToInt64(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Converts the ScriptBoolean into a ulong.
		/// </summary>
		public static explicit operator ulong(ScriptBoolean value){
			return Convert.ToUInt64(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Converts the ScriptBoolean into a decimal.
		/// </summary>
		public static explicit operator decimal(ScriptBoolean value){
			return Convert.ToDecimal(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Converts the ScriptBoolean into a double.
		/// </summary>
		public static explicit operator double(ScriptBoolean value){
			return Convert.ToSingle(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Converts the ScriptBoolean into a float.
		/// </summary>
		public static explicit operator float(ScriptBoolean value){
			return Convert.ToSingle(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Converts the ScriptBoolean into a string.
		/// </summary>
		public static explicit operator string(ScriptBoolean value){
			return Convert.ToString(value.ToPrimitiveObject());
		}

		/// <summary>
		/// Converts the ScriptBoolean into a bool.
		/// </summary>
		public static implicit operator bool (ScriptBoolean value){
			// Unboxing is exact because ToPrimitiveObject always returns the bool field boxed.
			return (bool) value.ToPrimitiveObject();
		}

		public override object Clone () {
			return new ScriptBoolean (_boolean);
		}

		#region ISerializable Members
		protected ScriptBoolean(SerializationInfo info, StreamingContext context) {

			if (info == null) {
				throw new ArgumentNullException("info");
			}

			// The key "b" must match the one written in GetObjectData. Renaming either one breaks
			// data serialized earlier.
			_boolean = info.GetBoolean("b");
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("b", _boolean);
		}
		#endregion
	}
}
