using System;
using ZenvoLia;

namespace ZenvoLia.Internal
{
    /// <summary>
    /// Value type: copying a Token copies all its fields, so setting ScriptObj on a copy leaves the
    /// original's value and IsUndefinedIdentifier unchanged.
    /// </summary>
    [Serializable]
    internal struct Token
    {
        public String IdentifierName;
        private IScriptObject _scriptObj;
        public TokenTypeEnum TokenType;
        public ScriptPosition Position;
        public String TokenString;
        public IScriptArray ParentArrayObject;
        public int ParentArrayIndex;
        
        /// <summary>
        /// True if the Token represents an undefined identifier (variable name).  Effectively this is a IScriptObject* that points to a IScriptObject **.  Used for operations that requre setting the value of a variable.
        /// </summary>
        public bool IsUndefinedIdentifier;

        public Token(IScriptObject value, TokenTypeEnum tokentype)
            : this(null, value, tokentype, ScriptPosition.Empty)
        {
        }
        public Token(IScriptObject value, TokenTypeEnum tokentype, ScriptPosition position, String sourceString)
            : this(null, value, tokentype, position, sourceString)
        {
        }


        public Token(String identifierName, IScriptObject value, TokenTypeEnum tokentype)
            : this(identifierName, value, tokentype, ScriptPosition.Empty)
        {
        }

        public Token(String identifierName, IScriptObject value, TokenTypeEnum tokentype, ScriptPosition position)
            : this(identifierName, value, tokentype, position, null)
        {
        }

        /// <summary>
        /// As a struct constructor this assigns every field. New tokens start defined and outside
        /// any array.
        /// </summary>
        public Token(String identifierName, IScriptObject value, TokenTypeEnum tokentype, ScriptPosition position, String sourceString)
        {
            IdentifierName        = identifierName;
            _scriptObj            = value;
            TokenType             = tokentype;
            Position              = position;
            TokenString           = sourceString;
            ParentArrayObject     = null; // Not part of an array.
            ParentArrayIndex      = -1;   // No Index
            IsUndefinedIdentifier = false;
        }

        /// <summary>
        /// This constructor is for the tokens that represent array items.  It's main use is for expressions that are trying to set the value of an array.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        /// <param name="arrayItemValue"></param>
        /// <param name="tokentype"></param>
        public Token(IScriptArray array, int arrayIndex, IScriptObject arrayItemValue, TokenTypeEnum tokentype)
        {
            IdentifierName        = null;
            _scriptObj            = arrayItemValue;
            TokenType             = tokentype;
            Position              = ScriptPosition.Empty;
            TokenString           = null;
            ParentArrayObject     = array;
            ParentArrayIndex      = arrayIndex;
            IsUndefinedIdentifier = false;
        }

        /// <summary>
        /// Reading gives null both for a null script value and for an undefined identifier; IsNull
        /// and IsUndefinedIdentifier tell the two apart.
        /// </summary>
        public IScriptObject ScriptObj
        {
            get { return _scriptObj; }
            set
            {
                _scriptObj = value;

                // No longer undefined, unlike ints where the object is NULL and the IsEmpty flag indicates whether it's undefined,
                // script objects can just have the value NULL as one of their variables.
                IsUndefinedIdentifier = false;
            }
        }
        public bool IsEmpty { get { return TokenType == TokenTypeEnum.Empty; } }
        /// <summary>
        /// An undefined identifier also has a null object but is not reported as null, so IsNull
        /// separates a defined null value from a variable that has no value yet.
        /// </summary>
        public bool IsNull { get {  return _scriptObj == null && !IsUndefinedIdentifier; } }

        /// <summary>
        /// Each access builds a new Token with an empty position and no source text, so callers
        /// never share an instance.
        /// </summary>
        public static Token Empty { get { return new Token(null, TokenTypeEnum.Empty); } }
        public bool IsEndOfScript { get { return TokenType == TokenTypeEnum.EndOfScript; } }
        public static Token EndOfScript { get { return new Token(null, TokenTypeEnum.EndOfScript); } }
        public bool IsEndOfStatement { get { return TokenType == TokenTypeEnum.EndOfStatement; } }
        public static Token EndOfStatement { get { return new Token(null, TokenTypeEnum.EndOfStatement); } }

        /// <summary>
        /// Membership depends on ParentArrayObject, not on ParentArrayIndex, which is -1 for tokens
        /// built by the non-array constructors.
        /// </summary>
        public bool IsArrayElement { get { return ParentArrayObject != null; } }

        public override string ToString()
        {
            // A null TokenString prints as empty quotes, for example Empty, "".
            return TokenType.ToString() + ", \"" + TokenString + "\"";
        }

    }


}
