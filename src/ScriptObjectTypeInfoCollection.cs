/*
 * Keeps a registry of types made available under an identifier name, storing each type's assembly
 * and full type name. The lookup by identifier ignores case. Entries can be built from a Type or
 * from an assembly plus a type name string. Enumeration yields the stored ScriptObjectTypeInfo
 * values.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;

namespace ZenvoLia
{
	public class ScriptObjectTypeInfoCollection : IEnumerable
	{
		private Dictionary<string, ScriptObjectTypeInfo> _items = new Dictionary<string, ScriptObjectTypeInfo>(StringComparer.OrdinalIgnoreCase);
		public ScriptObjectTypeInfo this[string typeName]
		{
			get
			{
				// Throws KeyNotFoundException when no type is registered under the name.
				return _items[typeName];
			}
		}

		public void Add(ScriptObjectTypeInfo oi)
		{
			// Registering a second entry whose identifier differs only in case throws
			// ArgumentException.
			_items.Add(oi.IdentifierName, oi);
		}

		public void Add(Type t, string identifierName)
		{
			Add(
				new ScriptObjectTypeInfo(t, identifierName)
			);
		}

		public void Add(Assembly assembly, string fullTypeName, string identifierName)
		{
			Add(new ScriptObjectTypeInfo(assembly, fullTypeName, identifierName));
		}

		public int Count { get { return _items.Count; } }

		public bool Contains(string variablename)
		{
			return _items.ContainsKey(variablename);
		}

		public void Remove(string variablename)
		{
			// Removing a name that is not registered does nothing.
			_items.Remove(variablename);
		}

		public void Clear()
		{
			_items.Clear();
		}

		public IEnumerator GetEnumerator()
		{
			// Enumerates only the values, so callers read IdentifierName from each entry to get
			// its key.
			return _items.Values.GetEnumerator();
		}	
	}

	public class ScriptObjectTypeInfo
	{
		public Assembly Assembly;
		public string FullTypeName;
		public string IdentifierName;

		public ScriptObjectTypeInfo(Type t, string identifierName)
		{
			this.Assembly = t.Assembly;
			this.FullTypeName = t.FullName;
			this.IdentifierName = identifierName;
		}

		public ScriptObjectTypeInfo(Assembly assembly, string fullTypeName, string identifierName)
		{
			this.Assembly = assembly;
			this.FullTypeName = fullTypeName;
			this.IdentifierName = identifierName;
		}
	}
}
