/*
 * Builds the exception raised when a script can't be evaluated, either from a plain message or
 * from a member-access result with a position and its text. The result constructors pass their
 * arguments to describe, which turns the ScriptObjectInvokeResult into the message. The
 * message-only constructor leaves Where null.
 */
using System;

namespace ZenvoLia
{
    /// <summary>
    /// Thrown when a script can not be evaluated.  The message says what went wrong, Where says where.
    /// </summary>
    public class ScriptEvaluatorException : Exception
    {
        public ScriptEvaluatorException(string message)
            : base(message)
        {
            // Position is a struct, so it would otherwise be 0, the start of a script; Empty (-1)
            // marks it as absent.
            Position = ScriptPosition.Empty;
        }

        public ScriptEvaluatorException(string message, ScriptPosition position, string where)
            : this(message, position, where, null)
        {
        }

        public ScriptEvaluatorException(string message, ScriptPosition position, string where, Exception innerException)
            : base(message + (innerException == null ? "" : " " + innerException.GetBaseException().Message), innerException)
        {
            Position = position;
            Where = where;
        }

        /// <summary>
        /// The place in the script where the error happened.
        /// </summary>
        public ScriptPosition Position { get; private set; }

        /// <summary>
        /// The place as text ("line L, column C"), or null when there is none.
        /// </summary>
        public string Where { get; private set; }

        public ScriptEvaluatorException(ScriptObjectInvokeResult result, string objectName, string memberName, ScriptPosition position, string where)
            : this(describe(result, objectName, memberName, null), position, where)
        {
        }

        public ScriptEvaluatorException(ScriptObjectInvokeResult result, string objectName, string memberName, IScriptObject[] args, ScriptPosition position, string where)
            : this(describe(result, objectName, memberName, args), position, where)
        {
        }

        static string describe(ScriptObjectInvokeResult result, string objectName, string memberName, IScriptObject[] args)
        {
            // For example, objectName "list" and memberName "Add" give 'list.Add', quoted, which
            // starts every message.
            string member = "'" + objectName + "." + memberName + "'";
            switch (result)
            {
                case ScriptObjectInvokeResult.UndefinedMember:
                    return member + " is not defined.";
                case ScriptObjectInvokeResult.InvalidType:
                    return member + " is not of a script object type.";
                case ScriptObjectInvokeResult.IsReadOnly:
                    return member + " is read only.";
                case ScriptObjectInvokeResult.IsWriteOnly:
                    return member + " is write only.";
                case ScriptObjectInvokeResult.WrongNumberOfArguments:
                    // A null args lists no types, and a null element prints as "null": args of
                    // null and an object whose TypeName is "x" give "(null, x)".
                    string[] types = new string[args == null ? 0 : args.Length];
                    for (int i = 0; i < types.Length; i++)
                    {
                        types[i] = args[i] == null ? "null" : args[i].TypeName;
                    }
                    return member + " does not take the arguments (" + string.Join(", ", types) + ").";
                case ScriptObjectInvokeResult.MissingScriptMethodAttribute:
                    return member + " is not a script method.";
                case ScriptObjectInvokeResult.MissingScriptPropertyAttribute:
                    return member + " is not a script property.";
            }
            // Success, or any value without its own case, falls through to the enum name, e.g.
            // "'list.Add': Success.".
            return member + ": " + result + ".";
        }
    }
}
