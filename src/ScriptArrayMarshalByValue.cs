/*
 * A script-visible array that keeps its elements in a List<IScriptObject>, where a slot's position
 * is its script index, and records the lowest and highest assigned indexes apart from the list
 * length. The list grows by padding with nulls, so an array filled from a base index of 3 still
 * has slots 0 to 2. The default and items constructors allow writes at any index; the typed
 * base-index constructors only allow the indexer to write inside the current bounds. Every
 * mutating member updates _lowestIndex and _highestIndex to match the list, and search, text
 * conversion and copying walk only that range, skipping null slots. The state round-trips through
 * ISerializable under short keys.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ZenvoLia
{
    /// <summary>
    /// The Array object is used to store a set of values in a single variable name. Arrays are zero indexed meaning the first element is at index zero. Elements in arrays can be different types. The array elements are accessed through computed indexes. Square brackets [...] are used in the script to enclose the index number.
    /// Use the ScriptArrayMarshalByValue for class immutable arrays or arrays which do not need to send a set index value back to the driver. For example a read only list of zone names. This gives the best performance (10 times faster tan  ScriptArrayMarshalByReference) but index value changes are not detected by the source driver.
    /// </summary>
    [ScriptObjectClass("Array", "The Array object is used to store a set of values in a single variable name. Arrays are zero indexed meaning the first element is at index zero. Elements in arrays can be different types. The array elements are accessed through computed indexes. Square brackets [...] are used in the script to enclose the index number. Use the ScriptArrayMarshalByValue for class immutable arrays or arrays which do not need to send a set index value back to the driver. For example a read only list of zone names. This gives the best performance (10 times faster tan ScriptArrayMarshalByReference) but index value changes are not detected by the source driver.")]
    [Serializable]
    public class ScriptArrayMarshalByValue : ScriptObject, IScriptArray,ISerializable
    {
        #region Fields
        
        /// <summary>
        /// Slots below _lowestIndex, and slots that were never assigned, hold null; _list.Count can
        /// therefore exceed PrimitiveBoundsLength.
        /// </summary>
        protected List<IScriptObject> _list;
        protected bool _isReadable;
        protected bool _isWriteable;
        /// <summary>
        /// When false, the indexer setter rejects indexes outside _lowestIndex.._highestIndex, but
        /// SetItemInternal and Add ignore this flag and can still extend the array.
        /// </summary>
        protected bool _allowSettingOutOfRangeIndexes;
        /// <summary>
        /// -1 in both bounds means nothing is assigned; Clear and the removal methods reset them
        /// together.
        /// </summary>
        protected int _lowestIndex = -1;
        protected int _highestIndex = -1;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the instance of this class.
        /// </summary>
        [ScriptObjectConstructor("Array","Initializes a new instance of the Array class.")]
        public ScriptArrayMarshalByValue() : this((IEnumerable<IScriptObject>)null,true,true)
        {
        }

        public ScriptArrayMarshalByValue(bool isReadable, bool isWriteable) : this((IEnumerable<IScriptObject>)null, isReadable, isWriteable)
        {
        }
 

        /// <summary>
        /// A non-null sequence is copied and takes indexes 0 to Count-1. An empty sequence gives
        /// _lowestIndex 0 and _highestIndex -1, so PrimitiveBoundsLength is (-1 - 0) + 1 = 0, and a
        /// later Add writes at index 0.
        /// </summary>
        public ScriptArrayMarshalByValue(IEnumerable<IScriptObject> items,bool isReadable,bool isWriteable)
        {
            if (items != null)
            {
                _list = new List<IScriptObject>(items);
                _lowestIndex = 0;
                _highestIndex = _list.Count-1;
            }
            else
            {
                _list = new List<IScriptObject>();
            }
            _isReadable = isReadable;
            _isWriteable = isWriteable;
            _allowSettingOutOfRangeIndexes = true;
        }

        /// <summary>
        /// All the typed base-index constructors place element k at baseIndex + k through
        /// SetItemInternal. For example, {5, 6} with base 3 gives the list [null, null, null, 5,
        /// 6], bounds 3..4, Length 5 and BoundsLength 2. A negative baseIndex makes the list
        /// assignment throw.
        /// </summary>
        public ScriptArrayMarshalByValue(IEnumerable<double> indexValues,int baseIndex) : this(indexValues, baseIndex, true)
        {
        }

        public ScriptArrayMarshalByValue(IEnumerable<double> indexValues, int baseIndex, bool isWritable)
        {
            _list = new List<IScriptObject>();
            _isReadable = true;
            _isWriteable = isWritable;
            // With no values, the bounds stay -1 and the indexer rejects every index of zero or
            // more, so only Add or Insert can grow such an array.
            _allowSettingOutOfRangeIndexes = false;

            int idx = baseIndex;
            foreach (double value in indexValues)
            {
                SetItemInternal(idx++, new ScriptNumber(value));
            }
        }
 
        public ScriptArrayMarshalByValue(IEnumerable<int> indexValues, int baseIndex) : this(indexValues, baseIndex, true)
        {
        }

        public ScriptArrayMarshalByValue(IEnumerable<int> indexValues, int baseIndex, bool isWritable)
        {
            _list = new List<IScriptObject>();
            _isReadable = true;
            _isWriteable = isWritable;
            _allowSettingOutOfRangeIndexes = false;

            int idx = baseIndex;
            foreach (int value in indexValues)
            {
                SetItemInternal(idx++, new ScriptNumber(value));
            }
        }

        public ScriptArrayMarshalByValue(IEnumerable<string> indexValues,int baseIndex) : this(indexValues, baseIndex, true)
        {
        }

        public ScriptArrayMarshalByValue(IEnumerable<string> indexValues, int baseIndex, bool isWritable)
        {
            _list = new List<IScriptObject>();
            _isReadable = true;
            _isWriteable = isWritable;
            _allowSettingOutOfRangeIndexes = false;

            int idx = baseIndex;
            foreach (string value in indexValues)
            {
                SetItemInternal(idx++, new ScriptString(value));
            }
        }

        public ScriptArrayMarshalByValue(IEnumerable<bool> indexValues, int baseIndex) : this(indexValues, baseIndex, true)
        {
        }

        public ScriptArrayMarshalByValue(IEnumerable<bool> indexValues, int baseIndex, bool isWritable)
        {
            _list = new List<IScriptObject>();
            _isReadable = true;
            _isWriteable = isWritable;
            _allowSettingOutOfRangeIndexes = false;

            int idx = baseIndex;
            foreach (bool value in indexValues)
            {
                SetItemInternal(idx++, new ScriptBoolean(value));
            }
        }

        public ScriptArrayMarshalByValue(IEnumerable<DateTime> indexValues, int baseIndex) : this(indexValues, baseIndex, true)
        {
        }

        public ScriptArrayMarshalByValue(IEnumerable<DateTime> indexValues, int baseIndex, bool isWritable)
        {
            _list = new List<IScriptObject>();
            _isReadable = true;
            _isWriteable = isWritable;
            _allowSettingOutOfRangeIndexes = false;

            int idx = baseIndex;
            foreach (DateTime value in indexValues)
            {
                SetItemInternal(idx++, new ScriptDateTime(value));
            }
        }

        public ScriptArrayMarshalByValue(IEnumerable<TimeSpan> indexValues, int baseIndex) : this(indexValues, baseIndex, true)
        {
        }

        public ScriptArrayMarshalByValue(IEnumerable<TimeSpan> indexValues, int baseIndex, bool isWritable)
        {
            _list = new List<IScriptObject>();
            _isReadable = true;
            _isWriteable = isWritable;
            _allowSettingOutOfRangeIndexes = false;

            int idx = baseIndex;
            foreach (TimeSpan value in indexValues)
            {
                SetItemInternal(idx++, new ScriptTimeSpan(value));
            }
        }

        public ScriptArrayMarshalByValue(IEnumerable<IScriptObject> indexValues, int baseIndex) : this(indexValues, baseIndex, true)
        {
        }

        /// <summary>
        /// The IScriptObject references are stored as given, not wrapped, unlike the primitive
        /// overloads above.
        /// </summary>
        public ScriptArrayMarshalByValue(IEnumerable<IScriptObject> indexValues, int baseIndex, bool isWritable)
        {
            _list = new List<IScriptObject>();
            _isReadable = true;
            _isWriteable = isWritable;
            _allowSettingOutOfRangeIndexes = false;

            int idx = baseIndex;
            foreach (IScriptObject value in indexValues)
            {
                SetItemInternal(idx++, value);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// A new ScriptBoolean is built from _isReadable on each read; CanWrite below does the same
        /// with _isWriteable.
        /// </summary>
        [ScriptObjectProperty]
        public ScriptBoolean CanRead
        {
            get
            {
                return new ScriptBoolean(_isReadable);
            }
        }

        [ScriptObjectProperty]
        public ScriptBoolean CanWrite
        {
            get
            {
                return new ScriptBoolean(_isWriteable);
            }
        }
        /// <summary>
        /// Sets an item at an index.  This method is not laggard checked and should only be used when
        /// the caller knows the index is valid.
        /// </summary>
        public virtual void SetItemInternal(int index, IScriptObject o)
        {
            // The padding must come first, because assigning _list[index] past Count would throw.
            ensureCapacity(index);
            _list[index] = o;
            // The -1 check is needed because no valid index is lower than the sentinel, so the
            // sentinel would otherwise stay the lowest bound.
            if (_lowestIndex == -1 || index < _lowestIndex)
            {
                _lowestIndex = index;
            }
            if (_highestIndex == -1 || index > _highestIndex)
            {
                _highestIndex = index;
            }
        }

        /// <summary>
        /// Gets or sets an array element.
        /// </summary>
        [ScriptObjectProperty("Indexer", "Array element")]
        public virtual IScriptObject this[int index]
        {
            get
            {
                if (!_isReadable)
                {
                    throw new Exception("The array elements are write only.");
                }
                // Reading past the end returns null instead of throwing. A negative index still
                // reaches the list and throws.
                if (index >= _list.Count)
                {
                    return null;
                }
                return this._list[index];
            }
            set
            {
                if (!_isWriteable)
                {
                    throw new Exception("The array elements are read only.");
                }
                // The write-permission check runs before the range check, so a read-only array
                // reports read-only even for an out-of-range index.
                if (!_allowSettingOutOfRangeIndexes)
                {
                    if (index < _lowestIndex || index > _highestIndex)
                    {
                        throw new IndexOutOfRangeException("The specified index of "+index+" is outside the range of "+_lowestIndex+" to "+_highestIndex+".");
                    }
                }
                SetItemInternal(index, value);
            }
        }

        /// <summary>
        /// Gets the total length of the array from index 0 to the last element.
        /// </summary>
        [ScriptObjectProperty("Length", "Gets the total length of the array from index 0 to the last element.")]
        public virtual ScriptNumber Length
        {
            get
            {
                // This counts padding slots too, so for the base-3 example above it reports 5, not
                // 2.
                return new ScriptNumber(this.PrimitiveLength);
            }
        }

        /// <summary>
        /// Gets the number of items from the lowest index to the highest index in the array. Empty indexes are included.
        /// </summary>
        [ScriptObjectProperty("BoundsLength", "Gets the number of items from the lowest index to the highest index in the array. Empty indexes are included.")]
        public virtual ScriptNumber BoundsLength
        {
            get
            {
                return new ScriptNumber(this.PrimitiveBoundsLength);
            }
        }

        /// <summary>
        /// Gets the lowest index that has been assigned a value.  Returns -1 if no array elements have been set.
        /// </summary>
        [ScriptObjectProperty("Lowest Index", "Gets the lowest index that has been assigned a value.  Returns -1 if no array elements have been set.")]
        public virtual ScriptNumber LowestIndex
        {
            get
            {
                return new ScriptNumber(_lowestIndex);
            }
        }

        /// <summary>
        /// Gets the highest index that has been assigned a value.  Returns -1 if no array elements have been set.
        /// </summary>
        [ScriptObjectProperty("Highest Index", "Gets the highest index that has been assigned a value.  Returns -1 if no array elements have been set.")]
        public virtual ScriptNumber HighestIndex
        {
            get
            {
                return new ScriptNumber(_highestIndex);
            }
        }

        public virtual int PrimitiveLength
        {
            get
            {
                return _list.Count;
            }
        }

        public virtual int PrimitiveBoundsLength
        {
            get
            {
                // Both bounds at -1 means empty. Otherwise the span includes null gaps; bounds
                // 3..4 give 2.
                if (this._lowestIndex == -1 && this._highestIndex == -1)
                {
                    return 0;
                }
                return (this._highestIndex - this._lowestIndex) + 1;
            }
        }

        public virtual int PrimitiveLowestIndex
        {
            get
            {
                return _lowestIndex;
            }
        }

        public virtual int PrimitiveHighestIndex
        {
            get
            {
                return _highestIndex;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// This appends nulls until Count &gt; count, so index count becomes addressable. For
        /// example, count 4 with Count 2 adds three nulls, leaving Count 5.
        /// </summary>
        private void ensureCapacity(int count)
        {
            while (_list.Count <= count)
            {
                _list.Add(null);
            }
        }

        [ScriptObjectMethod("Add", "Adds an item to the array. If the array is empty then the item will be added at index zero. Returns the position into which the new element was inserted.")]
        [ScriptObjectMethodParameter("Value", "The item to add to the array.")]
        public ScriptNumber Add(IScriptObject value)
        {
            if (!_isWriteable)
            {
                throw new Exception("The array elements are read only.");
            }
            // The new item goes after the highest assigned index, not after _list.Count, and goes
            // to 0 when the array is empty. With bounds 3..4 it lands at 5.
            int index = this._highestIndex+1;
            this.SetItemInternal(index, value);
            return new ScriptNumber(index);
        }

        [ScriptObjectMethod("Clear", "Removes all items from the array.")]
        public void Clear()
        {
            if (!_isWriteable)
            {
                throw new Exception("The array elements are read only.");
            }
            _list.Clear();
            _lowestIndex = -1;
            _highestIndex = -1;
        }

        [ScriptObjectMethod("Contains", "Determines whether the array contains a specific value.")]
        [ScriptObjectMethodParameter("Value", "The item to locate in the array.")]
        public ScriptBoolean Contains(IScriptObject value)
        {
            // The early return matters: with empty bounds the loop would start at -1 and index the
            // list out of range.
            if (this.PrimitiveLength == 0) return ScriptBoolean.False;
            // Values are matched by comparing their ToPrimitiveObject results with Object.Equals,
            // not by comparing the wrapper references. IndexOf below compares the same way.
            object primitiveValue = value.ToPrimitiveObject();
            for (int n = this._lowestIndex; n <= this._highestIndex; n++)
            {
                if (this._list[n] == null) continue;
                object primitiveN = this._list[n].ToPrimitiveObject();
                if (Object.Equals(primitiveN, primitiveValue))
                {
                    return ScriptBoolean.True;
                }
            }
            return ScriptBoolean.False;
        }

        [ScriptObjectMethod("IndexOf", "Determines the index of a specific item in the array. Returns the index of value if found in the list; otherwise, -1.")]
        [ScriptObjectMethodParameter("Value", "The item to locate in the array.")]
        public ScriptNumber IndexOf(IScriptObject value)
        {
            if (this.PrimitiveLength == 0) return new ScriptNumber(-1);
            object primitiveValue = value.ToPrimitiveObject();
            for (int n = this._lowestIndex; n <= this._highestIndex; n++)
            {
                if (this._list[n] == null) continue;
                object primitiveN = this._list[n].ToPrimitiveObject();
                if (Object.Equals(primitiveN,primitiveValue))
                {
                    // The script index of the first match at or after _lowestIndex is returned.
                    return new ScriptNumber(n);
                }
            }
            return new ScriptNumber(-1);
        }

        public void Insert(int index, IScriptObject value)
        {
            if (!_isWriteable)
            {
                throw new Exception("The array elements are read only.");
            }
            // Padding to index-1 brings Count up to at least index, which List.Insert accepts. For
            // example, Count 2 and Insert(4) pad to Count 4 and then insert at 4, giving Count 5.
            // Elements at or after index move up by one.
            ensureCapacity(index-1);
            _list.Insert(index, value);
            if (_lowestIndex == -1 || index < _lowestIndex)
            {
                _lowestIndex = index;
            }
            if (_highestIndex == -1 || index > _highestIndex)
            {
                _highestIndex = index;
            }
            else if (index <= _highestIndex)
            {
                _highestIndex++;
            }
        }

        [ScriptObjectMethod("Insert", "Inserts an item to the array at the specified index.")]
        [ScriptObjectMethodParameter("Index", "The zero-based index at which value should be inserted.")]
        [ScriptObjectMethodParameter("Value", "The item to insert into the array.")]
        public void Insert(ScriptNumber index, IScriptObject value)
        {
            // This relies on ScriptNumber's explicit conversion to int.
            this.Insert((int)index, value);
        }

        [ScriptObjectMethod("Remove", "Removes the first occurrence of a specific object from the array.")]
        [ScriptObjectMethodParameter("Value", "The object to remove from the array.")]
        public void Remove(IScriptObject value)
        {
            if (!_isWriteable)
            {
                throw new Exception("The array elements are read only.");
            }
            // List.Remove matches by the elements' default equality, not the primitive comparison
            // Contains uses. The elements after the removed one move down by one, so only the
            // upper bound shifts.
            if (!this._list.Remove(value))
            {
                return;
            }
            if (_list.Count == 0)
            {
                _highestIndex = -1;
                _lowestIndex = -1;
            }
            else
            {
                _highestIndex--;
            }
        }

        public void RemoveAt(int index)
        {
            if (!_isWriteable)
            {
                throw new Exception("The array elements are read only.");
            }
            // List.RemoveAt throws for an index outside 0..Count-1, before any bound changes.
            this._list.RemoveAt(index);
            // Removing the only assigned element empties the bounds.
            if (_highestIndex == _lowestIndex && index == _lowestIndex)
            {
                _highestIndex = -1;
                _lowestIndex = -1;
            }
            else
            {
                // A removal below the lowest bound, such as a padding slot, shifts both bounds
                // down. With bounds 3..4, RemoveAt(0) leaves bounds 2..3.
                if (index < _lowestIndex)
                {
                    _lowestIndex--;
                }
                _highestIndex--;
            }
        }

        [ScriptObjectMethod("Remove At", "Removes the item at the specified index from the array.")]
        [ScriptObjectMethodParameter("Index", "The zero-based index of the item to remove.")]
        public void RemoveAt(ScriptNumber index)
        {
            this.RemoveAt((int)index);
        }

        public override string ToString()
        {
            // The count includes null padding slots.
            return "Length = "+this._list.Count.ToString();
        }

        public override string ToPrimitiveString()
        {
            if (this.PrimitiveLength == 0) return "";
            string s = "";
            // Values are joined with commas over lowest..highest. A null slot adds no text but
            // keeps its comma, so "a", null, "c" gives "a,,c". Padding below the lowest bound is
            // left out.
            for (int n = this._lowestIndex; n <= this._highestIndex; n++)
            {
                if (this._list[n] != null)
                {
                    s += this._list[n].ToPrimitiveString();
                }
                if (n != this._highestIndex)
                {
                    s += ",";
                }
            }
            return s;
        }

        public override string ToDisplayString(ScriptObjectPropertyAttribute attribute)
        {
            if (this.PrimitiveLength == 0) return "";
            string s = "";
            // This walks the same range with the same comma rule as ToPrimitiveString, but uses
            // each element's display form with the given attribute.
            for (int n = this._lowestIndex; n <= this._highestIndex; n++)
            {
                if (this._list[n] != null)
                {
                    s += this._list[n].ToDisplayString(attribute);
                }
                if (n != this._highestIndex)
                {
                    s += ",";
                }
            }
            return s;
        }

        public IScriptArray ToBaseScriptArray()
        {
            // An instance of exactly this type is returned as-is, not copied.
            if (GetType() == typeof(ScriptArrayMarshalByValue))
            {
                return this;
            }
            // The two-argument constructor keeps the read and write flags but allows writes at any
            // index, whatever this array allowed. Element references, including nulls, are copied
            // slot by slot, so the copy's bounds match this array.
            ScriptArrayMarshalByValue a = new ScriptArrayMarshalByValue(this._isReadable, this._isWriteable);
            if (this.PrimitiveLength == 0) return a;
            for (int n = this._lowestIndex; n <= this._highestIndex; n++)
            {
                a.SetItemInternal(n, this._list[n]);
            }
            return a;
        }

        public override double ToPrimitiveDouble()
        {
            // Arrays have no numeric value: this and ToPrimitiveInt32 always return 0.
            return 0;
        }

        public override int ToPrimitiveInt32()
        {
            return 0;
        }

        public override bool ToPrimitiveBoolean()
        {
            // An array always converts to true, even when it is empty.
            return true;
        }

        [Obsolete("Use the Serialize instance method and Deserialize static methods instead since they are faster.")]
        public virtual object[] ToPrimitiveArray()
        {
            // The length highest+1 keeps each element at its script index. Slots below the lowest
            // bound stay null, and empty bounds give a zero-length array.
            object[] arr = new object[this._highestIndex+1];
            if (this.PrimitiveLength == 0) return arr;
            for (int n = this._lowestIndex; n <= this._highestIndex; n++)
            {
                if (this._list[n] != null)
                {
                    arr[n] = this._list[n].ToPrimitiveObject();
                }
                else
                {
                    arr[n] = null;
                }
            }
            return arr;
        }

        public virtual byte[] SerializeAsBaseArray()
        {
            // The array is first reduced to this base type, so subclasses serialize as plain
            // ScriptArrayMarshalByValue data through IScriptArray.Serialize.
            IScriptArray a = this.ToBaseScriptArray();
            return a.Serialize();
        }

        #endregion

        #region ISerializable Members
        /// <summary>
        /// The keys must match the ones written by GetObjectData; a renamed key makes this lookup
        /// fail.
        /// </summary>
        protected ScriptArrayMarshalByValue(SerializationInfo info, StreamingContext context)
        {
            _isReadable = info.GetBoolean("r");
            _isWriteable = info.GetBoolean("w");
            _highestIndex = info.GetInt32("hi");
            _lowestIndex = info.GetInt32("lo");
            _allowSettingOutOfRangeIndexes = info.GetBoolean("a");
            _list = (List<IScriptObject>)info.GetValue("l", typeof(List<IScriptObject>));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("r", _isReadable);
            info.AddValue("w", _isWriteable);
            info.AddValue("hi", _highestIndex);
            info.AddValue("lo", _lowestIndex);
            info.AddValue("a", _allowSettingOutOfRangeIndexes);
            // The whole list, padding included, is stored, so slot positions survive the round
            // trip.
            info.AddValue("l", _list, typeof(List<IScriptObject>));
        }
        #endregion
    }
}
