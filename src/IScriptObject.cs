using System;

namespace ZenvoLia
{
    /// <summary>
    /// Implemented by every object a script can hold: the script reaches its properties, indexer
    /// and methods by name, and converts it to .net values.
    /// </summary>
    public interface IScriptObject : ISerialize
    {
        /// <summary>
        /// The name scripts know the type by.
        /// </summary>
        string TypeName { get; }

        string ToPrimitiveString();
        int ToPrimitiveInt32();
        double ToPrimitiveDouble();
        bool ToPrimitiveBoolean();
        object ToPrimitiveObject();
        string ToDisplayString(ScriptObjectPropertyAttribute attribute);

        ScriptObjectInvokeResult GetProperty(string propertyName, out IScriptObject result);
        ScriptObjectInvokeResult SetProperty(string propertyName, IScriptObject value);
        ScriptObjectInvokeResult GetIndexer(int index, out IScriptObject result);
        ScriptObjectInvokeResult SetIndexer(int index, IScriptObject value);
        ScriptObjectInvokeResult InvokeMethod(string methodName, IScriptObject[] parameters, out IScriptObject result);
    }

    /// <summary>
    /// An object that serializes itself to a byte array.
    /// </summary>
    public interface ISerialize
    {
        byte[] Serialize();
    }

    /// <summary>
    /// The outcome of a script's access to a member of an object.
    /// </summary>
    public enum ScriptObjectInvokeResult
    {
        Success,
        UndefinedMember,
        InvalidType,
        IsReadOnly,
        IsWriteOnly,
        WrongNumberOfArguments,
        MissingScriptMethodAttribute,
        MissingScriptPropertyAttribute
    }

    /// <summary>
    /// Resolves and invokes a function that is neither built in nor declared in the script.
    /// </summary>
    public delegate ScriptObjectInvokeResult GlobalFunctionEvaluatorDelegate(string functionName, IScriptObject[] parameters, out IScriptObject result);
}
