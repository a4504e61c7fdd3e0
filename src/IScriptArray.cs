/*
 * Declares the array contract scripts index with [], and the setter callbacks, one per element
 * type, which receive the index and value of each element a script writes.
 */
using System;

namespace ZenvoLia
{
    /// <summary>
    /// An array a script indexes with [].
    /// </summary>
    public interface IScriptArray : IScriptObject
    {
        IScriptObject this[int index] { get; set; }
        int PrimitiveBoundsLength { get; }
        int PrimitiveLowestIndex { get; }
        int PrimitiveHighestIndex { get; }
    }

    // Called by ScriptArrayMarshalByReference when a script sets an element.
    public delegate void ScriptArraySetDoubleCallback(int index, double value);
    public delegate void ScriptArraySetInt32Callback(int index, int value);
    public delegate void ScriptArraySetStringCallback(int index, string value);
    public delegate void ScriptArraySetBooleanCallback(int index, bool value);
    public delegate void ScriptArraySetDateTimeCallback(int index, DateTime value);
    public delegate void ScriptArraySetTimeSpanCallback(int index, TimeSpan value);
    /// <summary>
    /// Carries the element as an IScriptObject, with no conversion to a .net type.
    /// </summary>
    public delegate void ScriptArraySetScriptObjectCallback(int index, IScriptObject value);
    /// <summary>
    /// The remaining callbacks take the index as a ScriptNumber rather than an int, and the value
    /// in its matching script type.
    /// </summary>
    public delegate void ScriptArraySetScriptNumberCallback(ScriptNumber index, ScriptNumber value);
    public delegate void ScriptArraySetScriptStringCallback(ScriptNumber index, ScriptString value);
    public delegate void ScriptArraySetScriptBooleanCallback(ScriptNumber index, ScriptBoolean value);
    public delegate void ScriptArraySetScriptDateTimeCallback(ScriptNumber index, ScriptDateTime value);
    public delegate void ScriptArraySetScriptTimeSpanCallback(ScriptNumber index, ScriptTimeSpan value);
}
