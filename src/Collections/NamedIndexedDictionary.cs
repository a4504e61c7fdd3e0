/*
 * Keeps names and values in two parallel lists that only Add grows, together, so one index reaches
 * both a value and the name it was added under.
 */
using System;
using System.Collections.Generic;

namespace ZenvoLia.Collections
{
	/// <summary>
	/// Values kept in the order they were added, found by name or by that index.
	/// </summary>
	internal class NamedIndexedDictionary<T>
	{
		private List<string> _names = new List<string>();
		private List<T> _values = new List<T>();
		private bool _ignoreCase;
		private bool _allowDuplicateNames;

		public NamedIndexedDictionary(bool ignoreCase, bool allowDuplicateNames)
		{
			_ignoreCase = ignoreCase;
			_allowDuplicateNames = allowDuplicateNames;
		}

		public void Add(string name, T value)
		{
			// When duplicates are barred, every stored name is scanned, with case ignored or not
			// per _ignoreCase. The check runs before either list grows, so a refused name leaves
			// both lists unchanged.
			if (!_allowDuplicateNames && _names.FindIndex(n => string.Compare(n, name, _ignoreCase) == 0) != -1)
				throw new ArgumentException("An item named '" + name + "' already exists.", "name");
			_names.Add(name);
			_values.Add(value);
		}

		public int Count { get { return _values.Count; } }

		public T this[int index] { get { return _values[index]; } }

		public string GetKeyAt(int index)
		{
			return _names[index];
		}
	}
}
