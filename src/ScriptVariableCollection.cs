using System;
using System.Collections.Generic;

namespace ZenvoLia
{
    /// <summary>
    /// The variables of a script by name.  A host fills it before the evaluation and reads it after.
    /// </summary>
    public class ScriptVariableCollection
    {
        private Dictionary<string, IScriptObject> _items = new Dictionary<string, IScriptObject>(StringComparer.OrdinalIgnoreCase);

        public IScriptObject this[string variableName]
        {
            get { return _items[variableName]; }
            set { _items[variableName] = value; }
        }

        public bool Contains(string variableName)
        {
            return _items.ContainsKey(variableName);
        }

        public void Remove(string variableName)
        {
            _items.Remove(variableName);
        }

        public void AddRange(ScriptVariableCollection variables)
        {
            foreach (KeyValuePair<string, IScriptObject> item in variables._items)
            {
                _items[item.Key] = item.Value;
            }
        }
    }
}
