/*
 * Gives scripts an insertion-ordered key/value collection in which each entry can be reached both
 * by its zero-based position and by its string key. An OrderedDictionary built with a
 * CaseInsensitiveEqualityComparer holds the entries. The int and string overloads of Get and
 * GetKey wrap their argument in a script value and forward to the script-visible overloads. Values
 * are stored as objects and cast back to IScriptObject when read. Custom serialization saves the
 * OrderedDictionary under a single key.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.Serialization;

namespace ZenvoLia
{
    [Serializable]
    [ScriptObjectClass("Dictionary", "Represents a collection of key/value pairs that are ordered based on the key/index. The key is a case-insensitive string.")]
    public class ScriptDictionary : ScriptMarshalByRefObject, ISerializable
    {
        /// <summary>
        /// Positions shift down when an earlier entry is removed and shift up when an entry is
        /// inserted before them.
        /// </summary>
        private OrderedDictionary _dictionary;

        [ScriptObjectConstructor("Dictionary", "Initializes a new empty Dictionary instance.")]
        public ScriptDictionary()
            : base()
        {
            // This comparer decides key equality for every lookup, removal and duplicate check.
            _dictionary = new OrderedDictionary(new CaseInsensitiveEqualityComparer());
        }

        public IScriptObject Get(int index)
        {
            return Get(new ScriptNumber(index));
        }

        public IScriptObject Get(string key)
        {
            return Get(new ScriptString(key));
        }

	    [ScriptObjectMethodParameter("index", "The zero-based index of the value to retrieve.")]
        [ScriptObjectMethod("Get Value by Index", "Get the entry from the dictionary at the specified index.")]
        public IScriptObject Get(ScriptNumber index)
        {
            // An index outside 0..Count-1 makes OrderedDictionary throw
            // ArgumentOutOfRangeException.
            return (IScriptObject)_dictionary[(int)index];
        }

        [ScriptObjectMethodParameter("key", "The key of the value to retrieve.")]
        [ScriptObjectMethod("Get Value by Key", "Get the entry from the dictionary with the specified key.")]
        public IScriptObject Get(ScriptString key)
        {			
            // OrderedDictionary returns null for a key it does not hold, so a missing key yields
            // null rather than an exception.
            object value = _dictionary[(string)key];
			if (value == null)
				return null;
			return (IScriptObject)value;
        }

        public ScriptString GetKey(int index)
        {
            return GetKey(new ScriptNumber(index));
        }

        [ScriptObjectMethodParameter("index", "The zero-based index of the key to retrieve.")]
        [ScriptObjectMethod("Get Key by Index", "Get the key from the dictionary at the specified index.")]
        public ScriptString GetKey(ScriptNumber index)
        {
            // The keys are copied into a new array on every call so they can be indexed by
            // position, which costs time proportional to Count. Example: after adding "a" and then
            // "b", index 1 gives "b".
            string[] keys = new string[_dictionary.Count];
            _dictionary.Keys.CopyTo(keys, 0);
            return new ScriptString(keys[(int)index]);
        }

        [ScriptObjectMethodParameter("value", "The value of the entry to add.")]
	    [ScriptObjectMethod("Add value", "Adds an entry with the specified value into the dictionary with the lowest available index.")]
		public void Add(ScriptString value)
		{
			// A new GUID string serves as the key, so each call appends a fresh entry at the end.
			// Scripts can then reach the value by index, or learn its key through GetKey.
			_dictionary.Add(Guid.NewGuid().ToString(), value);
		}

	    [ScriptObjectMethodParameter("value", "The value of the entry to add.")]
        [ScriptObjectMethod("Add with key", "Adds an entry with the specified key and value into the dictionary with the lowest available index.")]
        [ScriptObjectMethodParameter("key", "The key of the entry to add.")]
        public void Add(ScriptString key, IScriptObject value)
        {
			// Appends at the end. Adding a key the comparer treats as already present throws
			// ArgumentException.
			_dictionary.Add((string)key, value);
        }

	    [ScriptObjectMethodParameter("key", "The key of the entry to add.")]
        [ScriptObjectMethodParameter("value", "The value of the entry to add.")]
        [ScriptObjectMethodParameter("index", "The zero-based index at which the element should be inserted.")]
	    [ScriptObjectMethod("Insert", "Inserts a new entry into the dictionary with the specified key and value at the specified index.")]
		public void Insert(ScriptNumber index, ScriptString key, IScriptObject value)
		{
			// Entries at index and after it move up by one. An index equal to Count appends.
			_dictionary.Insert((int)index, (string)key, value);
		}

        [ScriptObjectMethod("Contains", "Determines whether the dictionary contains the specified key.")]
        [ScriptObjectMethodParameter("key", "The key to locate in the dictionary.")]
        public ScriptBoolean Contains(ScriptString key)
        {
            return new ScriptBoolean(_dictionary.Contains((string)key));
        }

        [ScriptObjectMethod("Remove by Key", "Removes the element at the specified key.")]
        [ScriptObjectMethodParameter("key", "The key of the entry to remove.")]
        public void Remove(ScriptString key)
        {
            // Removing a key that is not present does nothing.
            _dictionary.Remove((string)key);
        }

        [ScriptObjectMethod("Remove by Index", "Removes the element at the specified index.")]
        [ScriptObjectMethodParameter("index", "The zero-based index of the entry to remove.")]
        public void RemoveAt(ScriptNumber index)
        {
            _dictionary.RemoveAt((int)index);
        }

        [ScriptObjectMethod("Clear", "Removes all elements from the dictionary.")]
        public void Clear()
        {
            _dictionary.Clear();
        }

        [ScriptObjectProperty("Count", "Gets the number of items in the dictionary.")]
        public ScriptNumber Count
        {
            get { return new ScriptNumber(_dictionary.Count); }
        }

        /// <summary>
        /// Plain int count for host code that does not need a ScriptNumber.
        /// </summary>
        public int CountInternal
        {
            get { return _dictionary.Count; }
        }

        public override string ToString()
        {
            return "Count = " + _dictionary.Count;
        }

        protected ScriptDictionary(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				throw new ArgumentNullException("info");

            // Restores the dictionary that GetObjectData saved under "d".
            _dictionary = (OrderedDictionary)info.GetValue("d", typeof(OrderedDictionary));
		}
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("d", _dictionary, typeof(OrderedDictionary));
		}
    }
}
