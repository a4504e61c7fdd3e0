using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.Serialization;

namespace ZenvoLia
{
	/// <summary>
	/// A readable and writeable array which can use callbacks to notify the owner when an array element value is set.
	/// Use this for an array whose element changes need to be passed on, for example to a driver.
	/// </summary>
	/// <seealso cref="IScriptArray"/>
	/// <seealso cref="ScriptArraySetDoubleCallback"/>
	[Serializable]
	[ScriptObjectClass( "ArrayArrayMarshalByReference", "The Array object is used to store a set of values in a single variable name. Arrays are zero indexed meaning the first element is at index zero. Elements in arrays can be different types. The array elements are accessed through computed indexes. Square brackets [...] are used in the script to enclose the index number. Use the ScriptArrayMarshalByReference class for arrays which use write callbacks or subclass arrays which update the driver when an index value is set. For example use this for a writable array returned from a driver's ZoneVolume property. When an index value is set the driver will be notified of the change so that the actual volume of the associated device can be updated.", true )]
	public class ScriptArrayMarshalByReference: ScriptMarshalByRefObject, IScriptArray, IScriptObject, ISerializable
	{
		/// <summary>
		/// The underlying list of values.
		/// </summary>
		protected List< IScriptObject > _list;
		
		/// <summary>
		/// Whether this is a readable array.
		/// </summary>
		protected bool _isReadable;
		
		/// <summary>
		/// Whether this is a writable array.
		/// </summary>
		protected bool _isWriteable;
		
		/// <summary>
		/// The lowest index ever set on this array.
		/// </summary>
		protected int _lowestIndex = -1;
		
		/// <summary>
		/// The highest index ever set on this array.
		/// </summary>
		protected int _highestIndex = -1;
		
		/// <summary>
		/// Whether indexes outside the lowest to highest index range are allowed to be set.
		/// </summary>
		protected bool _allowSettingOutOfRangeIndexes;
		
		/// <summary>
		/// A delegate to call when an index value is set.
		/// </summary>
		protected ScriptArraySetDoubleCallback _setCallbackDouble;
		
		/// <summary>
		/// A delegate to call when an index value is set.
		/// </summary>
		protected ScriptArraySetInt32Callback _setCallbackInt32;
		
		/// <summary>
		/// A delegate to call when an index value is set.
		/// </summary>
		protected ScriptArraySetStringCallback _setCallbackString;
		
		/// <summary>
		/// A delegate to call when an index value is set.
		/// </summary>
		protected ScriptArraySetBooleanCallback _setCallbackBoolean;
		
		/// <summary>
		/// A delegate to call when an index value is set.
		/// </summary>
		protected ScriptArraySetDateTimeCallback _setCallbackDateTime;
		
		/// <summary>
		/// A delegate to call when an index value is set.
		/// </summary>
		protected ScriptArraySetTimeSpanCallback _setCallbackTimeSpan;
		
		/// <summary>
		/// A delegate to call when an index value is set.
		/// </summary>
		protected ScriptArraySetScriptObjectCallback _setCallbackScriptObject;
		
		/// <summary>
		/// A delegate to call when an index value is set.
		/// </summary>
		protected ScriptArraySetScriptNumberCallback _setCallbackScriptNumber;
		
		/// <summary>
		/// A delegate to call when an index value is set.
		/// </summary>
		protected ScriptArraySetScriptStringCallback _setCallbackScriptString;
		
		/// <summary>
		/// A delegate to call when an index value is set.
		/// </summary>
		protected ScriptArraySetScriptBooleanCallback _setCallbackScriptBoolean;
		
		/// <summary>
		/// A delegate to call when an index value is set.
		/// </summary>
		protected ScriptArraySetScriptDateTimeCallback _setCallbackScriptDateTime;
		
		/// <summary>
		/// A delegate to call when an index value is set.
		/// </summary>
		protected ScriptArraySetScriptTimeSpanCallback _setCallbackScriptTimeSpan;
		
		/// <summary>
		/// Initializes a new instance of the ScriptArrayMarshalByReference class.
		/// </summary>
		[ScriptObjectConstructor( "Array", "Initializes a new instance of the Array class." )]
		public ScriptArrayMarshalByReference()
			: this( (IEnumerable< IScriptObject >)null, true, true )
		{
		}

		/// <summary>
		/// Initializes a new instance of the ScriptArrayMarshalByReference class.
		/// </summary>
		public ScriptArrayMarshalByReference( bool isReadable, bool isWriteable )
			: this( (IEnumerable< IScriptObject >)null, isReadable, isWriteable )
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the ScriptArrayMarshalByReference class.
		/// </summary>
		public ScriptArrayMarshalByReference( IEnumerable< IScriptObject > items, bool isReadable, bool isWriteable )
		{
			// An empty items sequence leaves _lowestIndex at 0 and _highestIndex at -1, and
			// BoundsLength still reports 0 for that.
			if ( items != null )
			{
				_list = new List< IScriptObject >( items );
				_lowestIndex = 0;
				_highestIndex = _list.Count - 1;
			}
			else
			{
				_list = new List< IScriptObject >();
			}
			
			_isReadable = isReadable;
			_isWriteable = isWriteable;
			// Arrays made by these constructors accept writes at any index. The typed constructors
			// below allow only the range they filled.
			_allowSettingOutOfRangeIndexes = true;
		}
	
		#region Double Values
		/// <summary>
		/// Extra constructor overload for number values.
		/// </summary>
		public ScriptArrayMarshalByReference( IEnumerable< double > indexValues, int baseIndex )
		{
			// Without a callback the array is read-only. Elements fill indexes from baseIndex
			// upward, so baseIndex 1 with three values gives a list of null, a, b, c, with bounds
			// 1 to 3, Length 4 and BoundsLength 3.
			_list = new List< IScriptObject >();
			_isReadable = true;
			_isWriteable = false;
			_allowSettingOutOfRangeIndexes = false;

			int j = baseIndex;
			// SetItemInternal is used here because the indexer would refuse these writes: the
			// array is not writeable and the bounds are still -1. baseIndex must not be negative,
			// or _list[index] throws.
			foreach ( double value in indexValues )
				SetItemInternal( j++, new ScriptNumber( value ) );
		}
		
		/// <summary>
		/// Extra constructor overload for number values.
		/// </summary>
		public ScriptArrayMarshalByReference( IEnumerable< double > indexValues, ScriptArraySetDoubleCallback setArrayElementCallback, int baseIndex )
		{
			_setCallbackDouble = setArrayElementCallback;
			_list = new List< IScriptObject >();
			_isReadable = true;
			// The array is writeable only when a callback is given, so passing null gives a
			// read-only array.
			_isWriteable = setArrayElementCallback != null;
			// Later writes must fall inside the indexes filled here. With an empty sequence the
			// bounds stay -1, so no index from 0 upward can be set.
			_allowSettingOutOfRangeIndexes = false;

			int j = baseIndex;
			foreach ( double value in indexValues )
				SetItemInternal( j++, new ScriptNumber( value ) );
		}
	
		/// <summary>
		/// Extra constructor overload for number values.
		/// </summary>
		public ScriptArrayMarshalByReference( IEnumerable< double > indexValues, ScriptArraySetScriptNumberCallback setArrayElementCallback, int baseIndex )
		{
			_setCallbackScriptNumber = setArrayElementCallback;
			_list = new List< IScriptObject >();
			_isReadable = true;
			_isWriteable = setArrayElementCallback != null;
			_allowSettingOutOfRangeIndexes = false;

			int j = baseIndex;
			foreach ( double value in indexValues )
				SetItemInternal( j++, new ScriptNumber( value ) );
		}
		#endregion
		
		#region Int32 Values
		
		/// <summary>
		/// Extra constructor overload for number values.
		/// </summary>
		public ScriptArrayMarshalByReference( IEnumerable< int > indexValues, int baseIndex )
		{
			_list = new List< IScriptObject >();
			_isReadable = true;
			_isWriteable = false;
			_allowSettingOutOfRangeIndexes = false;

			int j = baseIndex;
			foreach ( int value in indexValues )
				SetItemInternal( j++, new ScriptNumber( (double)value ) );
		}
		
		/// <summary>
		/// Extra constructor overload for number values.
		/// </summary>
		public ScriptArrayMarshalByReference( IEnumerable< int > indexValues, ScriptArraySetInt32Callback setArrayElementCallback, int baseIndex )
		{
			_setCallbackInt32 = setArrayElementCallback;
			_list = new List< IScriptObject >();
			_isReadable = true;
			_isWriteable = setArrayElementCallback != null;
			_allowSettingOutOfRangeIndexes = false;

			int j = baseIndex;
			foreach ( int value in indexValues )
				SetItemInternal( j++, new ScriptNumber( (double)value ) );
		}
	
		/// <summary>
		/// Extra constructor overload for number values.
		/// </summary>
		public ScriptArrayMarshalByReference( IEnumerable< int > indexValues, ScriptArraySetScriptNumberCallback setArrayElementCallback, int baseIndex )
		{
			_setCallbackScriptNumber = setArrayElementCallback;
			_list = new List< IScriptObject >();
			_isReadable = true;
			_isWriteable = setArrayElementCallback != null;
			_allowSettingOutOfRangeIndexes = false;

			int j = baseIndex;
			foreach ( int value in indexValues )
				SetItemInternal( j++, new ScriptNumber( (double)value ) );
		}
		
		#endregion
		#region String Values
		/// <summary>
		/// Extra constructor overload for string values.
		/// </summary>
		public ScriptArrayMarshalByReference( IEnumerable< string > indexValues, int baseIndex )
		{
			_list = new List< IScriptObject >();
			_isReadable = true;
			_isWriteable = false;
			_allowSettingOutOfRangeIndexes = false;

			int j = baseIndex;
			foreach ( string value in indexValues )
				SetItemInternal( j++, new ScriptString( value ) );
		}
	
		/// <summary>
		/// Extra constructor overload for string values.
		/// </summary>
		public ScriptArrayMarshalByReference( IEnumerable< string > indexValues, ScriptArraySetStringCallback setArrayElementCallback, int baseIndex )
		{
			_setCallbackString = setArrayElementCallback;
			_list = new List< IScriptObject >();
			_isReadable = true;
			_isWriteable = setArrayElementCallback != null;
			_allowSettingOutOfRangeIndexes = false;

			int j = baseIndex;
			foreach ( string value in indexValues )
				SetItemInternal( j++, new ScriptString( value ) );
		}
	
		/// <summary>
		/// Extra constructor overload for string values.
		/// </summary>
		public ScriptArrayMarshalByReference( IEnumerable< string > indexValues, ScriptArraySetScriptStringCallback setArrayElementCallback, int baseIndex )
		{
			_setCallbackScriptString = setArrayElementCallback;
			_list = new List< IScriptObject >();
			_isReadable = true;
			_isWriteable = setArrayElementCallback != null;
			_allowSettingOutOfRangeIndexes = false;

			int j = baseIndex;
			foreach ( string value in indexValues )
				SetItemInternal( j++, new ScriptString( value ) );
		}
		
		#endregion
		#region Boolean Values
		
		/// <summary>
		/// Extra constructor overload for boolean values.
		/// </summary>
		public ScriptArrayMarshalByReference( IEnumerable< bool > indexValues, int baseIndex )
		{
			_list = new List< IScriptObject >();
			_isReadable = true;
			_isWriteable = false;
			_allowSettingOutOfRangeIndexes = false;

			int j = baseIndex;
			foreach ( bool value in indexValues )
				SetItemInternal( j++, new ScriptBoolean( value ) );
		}
	
		/// <summary>
		/// Extra constructor overload for boolean values.
		/// </summary>
		public ScriptArrayMarshalByReference( IEnumerable< bool > indexValues, ScriptArraySetBooleanCallback setArrayElementCallback, int baseIndex )
		{
			_setCallbackBoolean = setArrayElementCallback;
			_list = new List< IScriptObject >();
			_isReadable = true;
			_isWriteable = setArrayElementCallback != null;
			_allowSettingOutOfRangeIndexes = false;

			int j = baseIndex;
			foreach ( bool value in indexValues )
				SetItemInternal( j++, new ScriptBoolean( value ) );
		}
	
		/// <summary>
		/// Extra constructor overload for boolean values.
		/// </summary>
		public ScriptArrayMarshalByReference( IEnumerable< bool > indexValues, ScriptArraySetScriptBooleanCallback setArrayElementCallback, int baseIndex )
		{
			_setCallbackScriptBoolean = setArrayElementCallback;
			_list = new List< IScriptObject >();
			_isReadable = true;
			_isWriteable = setArrayElementCallback != null;
			_allowSettingOutOfRangeIndexes = false;

			int j = baseIndex;
			foreach ( bool value in indexValues )
				SetItemInternal( j++, new ScriptBoolean( value ) );
		}
		#endregion
		#region DateTime Values
		
		/// <summary>
		/// Extra constructor overload for DateTime values.
		/// </summary>
		public ScriptArrayMarshalByReference( IEnumerable< DateTime > indexValues, int baseIndex )
		{
			_list = new List< IScriptObject >();
			_isReadable = true;
			_isWriteable = false;
			_allowSettingOutOfRangeIndexes = false;

			int j = baseIndex;
			foreach ( DateTime value in indexValues )
				SetItemInternal( j++, new ScriptDateTime( value ) );
		}
	
		/// <summary>
		/// Extra constructor overload for DateTime values.
		/// </summary>
		public ScriptArrayMarshalByReference( IEnumerable< DateTime > indexValues, ScriptArraySetDateTimeCallback setArrayElementCallback, int baseIndex )
		{
			_setCallbackDateTime = setArrayElementCallback;
			_list = new List< IScriptObject >();
			_isReadable = true;
			_isWriteable = setArrayElementCallback != null;
			_allowSettingOutOfRangeIndexes = false;

			int j = baseIndex;
			foreach ( DateTime value in indexValues )
				SetItemInternal( j++, new ScriptDateTime( value ) );
		}
	
		/// <summary>
		/// Extra constructor overload for DateTime values.
		/// </summary>
		public ScriptArrayMarshalByReference( IEnumerable< DateTime > indexValues, ScriptArraySetScriptDateTimeCallback setArrayElementCallback, int baseIndex )
		{
			_setCallbackScriptDateTime = setArrayElementCallback;
			_list = new List< IScriptObject >();
			_isReadable = true;
			_isWriteable = setArrayElementCallback != null;
			_allowSettingOutOfRangeIndexes = false;

			int j = baseIndex;
			foreach ( DateTime value in indexValues )
				SetItemInternal( j++, new ScriptDateTime( value ) );
		}
		#endregion
		#region TimeSpan Values
		
		/// <summary>
		/// Extra constructor overload for TimeSpan values.
		/// </summary>
		public ScriptArrayMarshalByReference( IEnumerable< TimeSpan > indexValues, int baseIndex )
		{
			_list = new List< IScriptObject >();
			_isReadable = true;
			_isWriteable = false;
			_allowSettingOutOfRangeIndexes = false;

			int j = baseIndex;
			foreach ( TimeSpan value in indexValues )
				SetItemInternal( j++, new ScriptTimeSpan( value ) );
		}
	
		/// <summary>
		/// Extra constructor overload for TimeSpan values.
		/// </summary>
		public ScriptArrayMarshalByReference( IEnumerable< TimeSpan > indexValues, ScriptArraySetTimeSpanCallback setArrayElementCallback, int baseIndex )
		{
			_setCallbackTimeSpan = setArrayElementCallback;
			_list = new List< IScriptObject >();
			_isReadable = true;
			_isWriteable = setArrayElementCallback != null;
			_allowSettingOutOfRangeIndexes = false;

			int j = baseIndex;
			foreach ( TimeSpan value in indexValues )
				SetItemInternal( j++, new ScriptTimeSpan( value ) );
		}
	
		/// <summary>
		/// Extra constructor overload for TimeSpan values.
		/// </summary>
		public ScriptArrayMarshalByReference( IEnumerable< TimeSpan > indexValues, ScriptArraySetScriptTimeSpanCallback setArrayElementCallback, int baseIndex )
		{
			_setCallbackScriptTimeSpan = setArrayElementCallback;
			_list = new List< IScriptObject >();
			_isReadable = true;
			_isWriteable = setArrayElementCallback != null;
			_allowSettingOutOfRangeIndexes = false;

			int j = baseIndex;
			foreach ( TimeSpan value in indexValues )
				SetItemInternal( j++, new ScriptTimeSpan( value ) );
		}
		#endregion
		#region IScriptObject Values
		
		/// <summary>
		/// Extra constructor overload for ScriptObject values.
		/// </summary>
		public ScriptArrayMarshalByReference( IEnumerable< IScriptObject > indexValues, int baseIndex )
			: this( indexValues, (ScriptArraySetScriptObjectCallback)null, baseIndex )
		{
		}
		
		/// <summary>
		/// Extra constructor overload for ScriptObject values.
		/// </summary>
		public ScriptArrayMarshalByReference( IEnumerable< IScriptObject > indexValues, ScriptArraySetScriptObjectCallback setArrayElementCallback, int baseIndex )
		{
			// The two-argument overload passes a null callback, which makes that array read-only.
			_setCallbackScriptObject = setArrayElementCallback;
			_list = new List< IScriptObject >();
			_isReadable = true;
			_isWriteable = setArrayElementCallback != null;
			_allowSettingOutOfRangeIndexes = false;

			int j = baseIndex;
			foreach ( IScriptObject value in indexValues )
				SetItemInternal( j++, value );
		}
		#endregion
		
		/// <summary>
		/// Gets a value indicating whether the ScriptArray elements can be read.
		/// </summary>
		/// <seealso cref="CanWrite"/>
		[ScriptObjectProperty( "Can Read", "Gets a value indicating whether the ScriptArray elements can be read." )]
		public ScriptBoolean CanRead
		{
			get{ return new ScriptBoolean( _isReadable ); }
		}
		
		/// <summary>
		/// Gets a value indicating whether the ScriptArray elements can be written to.
		/// </summary>
		/// <seealso cref="CanRead"/>
		[ScriptObjectProperty( "Can Write", "Gets a value indicating whether the ScriptArray elements can be written to." )]
		public ScriptBoolean CanWrite
		{
			get{ return new ScriptBoolean( _isWriteable ); }
		}
		
		/// <summary>
		/// Sets the item at the specified index while updating the internal low and high index fields.
		/// </summary>
		public virtual void SetItemInternal( int index, IScriptObject o )
		{
			// This is the one place that records bounds for ordinary writes. Padding with nulls
			// keeps _list.Count at least _highestIndex + 1, and leaves every slot below
			// _lowestIndex null. It skips the read, write and range checks and calls no callback.
			ensureCapacity( index );
			_list[ index ] = o;
			// -1 means nothing has been set, so the first write fixes both bounds at that index.
			if ( _lowestIndex == -1 || index < _lowestIndex )
				_lowestIndex = index;
			if ( _highestIndex == -1 || index > _highestIndex )
				_highestIndex = index;
		}
		
		/// <summary>
		/// Array element
		/// </summary>
		[ScriptObjectProperty( "Indexer", "Array element" )]
		public virtual IScriptObject this[ int index ]
		{
			get
			{ 
				if ( !_isReadable )
					throw new Exception( "The array elements are write only." );
				// A read past the end returns null instead of throwing, and so does a padded slot
				// below the lowest index. A negative index throws from List.
				if ( index < _list.Count )
					return _list[ index ];
				else
					return null;
			}
			
			set
			{
				if ( !_isWriteable )
					throw new Exception( "The array elements are read only." );
				
				// Throw exception if not allowed to set indexes outside the range.
				if ( !_allowSettingOutOfRangeIndexes )
				{
					// The range is whatever has been recorded so far, so Add or Insert can widen
					// it.
					if ( index < _lowestIndex || index > _highestIndex )
						throw new IndexOutOfRangeException( "The specified index of " + index + " is outside the range of " + _lowestIndex + " to " + _highestIndex + "." );
				}
				
				// The value is stored before any callback runs. If the callback throws, the array
				// still holds the new value.
				SetItemInternal( index, value );
				
				// Only the first non-null callback in this order is called, and each typed
				// constructor sets at most one of them. The Script-typed callbacks cast value to
				// their type, and the DateTime and TimeSpan callbacks unbox ToPrimitiveObject. A
				// value of another type therefore throws InvalidCastException after it has been
				// stored.
				if ( _setCallbackDouble != null )
					_setCallbackDouble( index, value.ToPrimitiveDouble() );
				else if ( _setCallbackInt32 != null )
					_setCallbackInt32( index, value.ToPrimitiveInt32() );
				else if ( _setCallbackScriptNumber != null )
					_setCallbackScriptNumber( new ScriptNumber( (double)index ), (ScriptNumber)value );
				else if ( _setCallbackString != null )
					_setCallbackString( index, value.ToPrimitiveString() );
				else if ( _setCallbackScriptString != null )
					_setCallbackScriptString( new ScriptNumber( (double)index ), (ScriptString)value );
				else if ( _setCallbackBoolean != null )
					_setCallbackBoolean( index, value.ToPrimitiveBoolean() );
				else if ( _setCallbackScriptBoolean != null )
					_setCallbackScriptBoolean( new ScriptNumber( (double)index ), (ScriptBoolean)value );
				else if ( _setCallbackDateTime != null )
					_setCallbackDateTime( index, (DateTime)value.ToPrimitiveObject() );
				else if ( _setCallbackScriptDateTime != null )
					_setCallbackScriptDateTime( new ScriptNumber( (double)index ), (ScriptDateTime)value );
				else if ( _setCallbackTimeSpan != null )
					_setCallbackTimeSpan( index, (TimeSpan)value.ToPrimitiveObject() );
				else if ( _setCallbackScriptTimeSpan != null )
					_setCallbackScriptTimeSpan( new ScriptNumber( (double)index ), (ScriptTimeSpan)value );
				else if ( _setCallbackScriptObject != null )
					_setCallbackScriptObject( index, value );
			}
		}
		
		/// <summary>
		/// Gets the total length of the array from index 0 to the last element.
		/// </summary>
		[ScriptObjectProperty( "Length", "Gets the total length of the array from index 0 to the last element." )]
		public virtual ScriptNumber Length
		{
			// Length counts from index 0, so it includes the null padding below the lowest index.
			// Setting only index 5 gives Length 6 but BoundsLength 1.
			get{ return new ScriptNumber( (double)PrimitiveLength ); }
		}
		
		/// <summary>
		/// Gets the number of items from the lowest index to the highest index in the array. Empty indexes
		/// are included.
		/// </summary>
		[ScriptObjectProperty( "BoundsLength", "Gets the number of items from the lowest index to the highest index in the array. Empty indexes are included." )]
		public virtual ScriptNumber BoundsLength
		{
			get{ return new ScriptNumber( (double)PrimitiveBoundsLength ); }
		}
		
		/// <summary>
		/// Gets the lowest index that has been assigned a value.  Returns -1 if no array elements have been set.
		/// </summary>
		[ScriptObjectProperty( "Lowest Index", "Gets the lowest index that has been assigned a value.  Returns -1 if no array elements have been set." )]
		public virtual ScriptNumber LowestIndex
		{
			get{ return new ScriptNumber( (double)_lowestIndex ); }
		}
		
		/// <summary>
		/// Gets the highest index that has been assigned a value.  Returns -1 if no array elements have been set.
		/// </summary>
		[ScriptObjectProperty( "Highest Index", "Gets the highest index that has been assigned a value.  Returns -1 if no array elements have been set." )]
		public virtual ScriptNumber HighestIndex
		{
			get{ return new ScriptNumber( (double)_highestIndex ); }
		}
		
		/// <summary>
		/// Gets the total length of the array from index 0 to the last element.
		/// </summary>
		public virtual int PrimitiveLength
		{
			get {return _list.Count; }
		}
		
		/// <summary>
		/// Gets the total of the array from the lowest index of the array to the highest index of the array.
		/// </summary>
		public virtual int PrimitiveBoundsLength
		{
			get
			{ 
				// Both bounds at -1 means nothing has been set. Otherwise the count is inclusive:
				// bounds 2 to 4 give 3.
				if ( _lowestIndex == -1 && _highestIndex == -1 )
					return 0;
				else
					return _highestIndex - _lowestIndex + 1;
			}
		}
		
		/// <summary>
		/// Gets the lowest index that has been assigned a value.  Returns -1 if no array elements have been set.
		/// </summary>
		public virtual int PrimitiveLowestIndex
		{
			get{ return _lowestIndex; }
		}
		
		/// <summary>
		/// Gets the highest index that has been assigned a value.  Returns -1 if no array elements have been set.
		/// </summary>
		public virtual int PrimitiveHighestIndex
		{
			get{ return _highestIndex; }
		}
		
		/// <summary>
		/// Ensures the capacity.
		/// </summary>
		/// <param name="count">The count.</param>
		private void ensureCapacity( int count )
		{
			// The list grows to count + 1 slots, so index count becomes valid. For example,
			// ensureCapacity(3) on an empty list adds four nulls. A negative count adds nothing.
			while ( _list.Count <= count )
				_list.Add( null );
		}

		/// <summary>
		/// Adds an item to the array. If the array is empty then the item will be added at
		/// index zero. Returns the position into which the new element was inserted.
		/// </summary>
		/// <param name="value">
		/// The item to add to the array.
		/// </param>
		[ScriptObjectMethod( "Add", "Adds an item to the array. If the array is empty then the item will be added at index zero. Returns the position into which the new element was inserted." )]
		[ScriptObjectMethodParameter( "Value", "The item to add to the array." )]
		public ScriptNumber Add( IScriptObject value )
		{
			if ( !_isWriteable )
				throw new Exception( "The array elements are read only." );
			// Add appends after the highest index, which is 0 for an empty array. It checks only
			// writeability, skips the range rule and calls no callback.
			int insertPosition = _highestIndex + 1;
			SetItemInternal( insertPosition, value );
			return new ScriptNumber( (double)insertPosition );
		}
		
		/// <summary>
		/// Removes all items from the array.
		/// </summary>
		[ScriptObjectMethod( "Clear", "Removes all items from the array." )]
		public void Clear()
		{
			if ( !_isWriteable )
				throw new Exception( "The array elements are read only." );
			// The bounds go back to -1, the same state as an array with nothing set.
			_list.Clear();
			_lowestIndex = -1;
			_highestIndex = -1;
		}
		
		/// <summary>
		/// Determines whether the array contains a specific value.
		/// </summary>
		/// <param name="value">
		/// The item to locate in the array.
		/// </param>
		[ScriptObjectMethodParameter( "Value", "The item to locate in the array." )]
		[ScriptObjectMethod( "Contains", "Determines whether the array contains a specific value." )]
		public ScriptBoolean Contains( IScriptObject value )
		{
			// The early return matters because with nothing set the bounds are -1, and the loop
			// would read _list[-1]. value must not be null, since its primitive object is read
			// before the loop.
			if ( PrimitiveLength == 0 )
				return ScriptBoolean.False;

			object p = value.ToPrimitiveObject();
			// Elements match when their primitive objects are equal under object.Equals, not by
			// reference, and null slots are skipped.
			for ( int i = _lowestIndex; i <= _highestIndex; i++ )
			{
				if ( _list[i] == null )
					continue;
				object p2 = _list[i].ToPrimitiveObject();
				if ( object.Equals( p2, p ) )
					return ScriptBoolean.True;
			}

			return ScriptBoolean.False;
		}
		
		/// <summary>
		/// Determines the index of a specific item in the array. Returns the index of value if found in the list; otherwise, -1.
		/// </summary>
		/// <param name="value">
		/// The item to locate in the array.
		/// </param>
		[ScriptObjectMethod( "IndexOf", "Determines the index of a specific item in the array. Returns the index of value if found in the list; otherwise, -1." )]
		[ScriptObjectMethodParameter( "Value", "The item to locate in the array." )]
		public ScriptNumber IndexOf( IScriptObject value )
		{
			if ( PrimitiveLength == 0 )
				return new ScriptNumber( -1d );

			object p = value.ToPrimitiveObject();
			for ( int i = _lowestIndex; i <= _highestIndex; i++ )
			{
				if ( _list[i] == null )
					continue;
				object p2 = _list[i].ToPrimitiveObject();
				if ( object.Equals( p2, p ) )
					return new ScriptNumber( (double)i );
			}

			return new ScriptNumber( -1d );
		}
		
		/// <summary>
		/// Inserts an item to the array at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which value should be inserted.</param>
		/// <param name="value">The item to insert into the array.</param>
		public void Insert( int index, IScriptObject value )
		{
			if ( !_isWriteable )
				throw new Exception( "The array elements are read only." );
			// Padding to index - 1 makes the list at least index long, so List.Insert at index is
			// valid. For example, Insert(3, x) on an empty array gives null, null, null, x with
			// bounds 3 to 3.
			ensureCapacity( index - 1 );
			_list.Insert( index, value );
			if ( _lowestIndex == -1 || index < _lowestIndex )
				_lowestIndex = index;
			if ( _highestIndex == -1 || index > _highestIndex )
				_highestIndex = index;
			else
			{
				// An insert at or below the highest index shifts every later element up by one, so
				// the highest index moves up with them.
				if ( index <= _highestIndex )
					_highestIndex++;
			}
		}

		/// <summary>
		/// Inserts an item to the array at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which value should be inserted.</param>
		/// <param name="value">The item to insert into the array.</param>
		[ScriptObjectMethod( "Insert", "Inserts an item to the array at the specified index." )]
		[ScriptObjectMethodParameter( "Index", "The zero-based index at which value should be inserted." )]
		[ScriptObjectMethodParameter( "Value", "The item to insert into the array." )]
		public void Insert( ScriptNumber index, IScriptObject value )
		{
			Insert( (int)index, value );
		}
		
		/// <summary>
		/// Removes the first occurrence of a specific object from the array.
		/// </summary>
		/// <param name="value">The object to remove from the array.</param>
		[ScriptObjectMethodParameter( "Value", "The object to remove from the array." )]
		[ScriptObjectMethod( "Remove", "Removes the first occurrence of a specific object from the array." )]
		public void Remove( IScriptObject value )
		{
			if ( !_isWriteable )
				throw new Exception( "The array elements are read only." );
			// List.Remove matches with the elements' own Equals, not the primitive comparison that
			// Contains and IndexOf use. Nothing changes when no element matches.
			if ( !_list.Remove( value ) )
				return;
			if ( _list.Count == 0 )
			{
				_highestIndex = -1;
				_lowestIndex = -1;
			}
			else
			{
				// The elements after the removed one move down by one, so the highest index drops;
				// the lowest index is kept.
				_highestIndex--;
			}
		}
		
		/// <summary>
		/// Removes the array element at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the item to remove.</param>
		public void RemoveAt( int index )
		{
			if ( !_isWriteable )
				throw new Exception( "The array elements are read only." );
			_list.RemoveAt( index );
			if ( _list.Count == 0 )
			{
				_highestIndex = -1;
				_lowestIndex = -1;
			}
			else
			{
				// The lowest index moves down only when the removed slot lay before it.
				if ( index < _lowestIndex )
					_lowestIndex--;
				_highestIndex--;
			}
		}
		
		/// <summary>
		/// Removes the item at the specified index from the array.
		/// </summary>
		/// <param name="index">The zero-based index of the item to remove.</param>
		[ScriptObjectMethod( "Remove At", "Removes the item at the specified index from the array." )]
		[ScriptObjectMethodParameter( "Index", "The zero-based index of the item to remove." )]
		public void RemoveAt( ScriptNumber index )
		{
			RemoveAt( (int)index );
		}
		
		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return "Length = " + _list.Count.ToString();
		}
		
		/// <summary>
		/// Returns the primitive string value for this script object.
		/// </summary>
		public override string ToPrimitiveString()
		{
			// Elements from the lowest to the highest index are joined with commas, and a null
			// slot leaves an empty field, so a, null, b gives "a,,b". An empty array gives "".
			if ( PrimitiveLength == 0 )
				return "";
			
			string s = "";
			for ( int i = _lowestIndex; i <= _highestIndex; i++ )
			{
				if ( _list[i] != null )
					s += _list[i].ToPrimitiveString();
				if ( i != _highestIndex )
					s += ",";
			}
			return s;
		}
		
		/// <summary>
		/// Returns the display string for this script object.
		/// </summary>
		public override string ToDisplayString( ScriptObjectPropertyAttribute attribute )
		{
			if ( PrimitiveLength == 0 )
				return "";

			string s = "";
			for ( int i = _lowestIndex; i <= _highestIndex; i++ )
			{
				if ( _list[i] != null )
					s += _list[i].ToDisplayString( attribute );
				if ( i != _highestIndex )
					s += ",";
			}
			
			return s;
		}
		
		/// <summary>
		/// Converts a derived array to a base ScriptArrayMarshalByReference object or returns this if this is not derived.
		/// </summary>
		public IScriptArray ToBaseScriptArray()
		{
			// The check is on the exact type, so any subclass is copied. The copy keeps the read
			// and write flags but has no callbacks and accepts any index. Its elements are the
			// same objects, not copies.
			if ( GetType() == typeof( ScriptArrayMarshalByReference ) )
				return this;
				
			ScriptArrayMarshalByReference sa = new ScriptArrayMarshalByReference( _isReadable, _isWriteable );
			if ( PrimitiveLength == 0 )
				return sa;
			
			for ( int i = _lowestIndex; i <= _highestIndex; i++ )
				sa.SetItemInternal( i, _list[i] );
				
			return sa;
		}
		
		/// <summary>
		/// Returns the primitive value of this object.
		/// </summary>
		public override double ToPrimitiveDouble()
		{
			// An array is 0 as a number and true as a boolean, whatever it holds, even when it is
			// empty.
			return 0;
		}
		
		/// <summary>
		/// Returns the primitive value of this object.
		/// </summary>
		public override int ToPrimitiveInt32()
		{
			return 0;
		}
		
		/// <summary>
		/// Returns the primitive value of this object.
		/// </summary>
		public override bool ToPrimitiveBoolean()
		{
			return true;
		}
		
		/// <summary>
		/// Gets the underlying primitive values as an array.  Use the ToBaseScriptArray method for a fast way to convert this array to a base class which can be
		/// serialized really fast.
		/// </summary>
		[Obsolete( "Use the Serialize instance method and Deserialize static methods instead since they are faster.", false )]
		public virtual object[] ToPrimitiveArray()
		{
			// The result has highest + 1 slots, so every element keeps its own index and the slots
			// below the lowest index stay null. With nothing set the result is an empty array.
			object[] a = new object[ _highestIndex + 1 ];
			if ( PrimitiveLength == 0 )
				return a;
			
			for ( int i = _lowestIndex; i <= _highestIndex; i++ )
			{
				if ( _list[i] != null )
					a[i] = _list[i].ToPrimitiveObject();
				else
					a[i] = null;
			}
				
			return a;
		}
		
		/// <summary>
		/// Serializes this array as a plain old base script array.
		/// </summary>
		public virtual byte[] SerializeAsBaseArray()
		{
			IScriptArray sa = ToBaseScriptArray();
			return sa.Serialize();
		}
	
		/// <summary>
		/// Callbacks are never restored, so an array that was writeable because of a callback stays
		/// writeable but no longer notifies anyone.
		/// </summary>
		protected ScriptArrayMarshalByReference( SerializationInfo info, StreamingContext context )
		{
			// Since we may have a callback delegate we can only serialize the basic data.
			_isReadable = info.GetBoolean( "r" );
			_isWriteable = info.GetBoolean( "w" );
			_highestIndex = info.GetInt32( "hi" );
			_lowestIndex = info.GetInt32( "lo" );
			_allowSettingOutOfRangeIndexes = info.GetBoolean( "a" );
			_list = (List< IScriptObject >)info.GetValue( "l", typeof( List< IScriptObject > ) );
		}

		/// <summary>
		/// These keys and types must match the ones read by the deserializing constructor.
		/// </summary>
		public void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			info.AddValue( "r", _isReadable );
			info.AddValue( "w", _isWriteable );
			info.AddValue( "hi", _highestIndex );
			info.AddValue( "lo", _lowestIndex );
			info.AddValue( "a", _allowSettingOutOfRangeIndexes );
			info.AddValue( "l", _list, typeof( List< IScriptObject > ) );
		}
	}
}
