/*
 * Scans a script's tokens for function declarations and records, for each one, its name, return
 * type name, argument entries and the position of its opening curly bracket. The records go into a
 * case-insensitive dictionary keyed by the name followed by "_" and each argument type, so
 * overloads with different argument types can coexist. A lookup from call arguments builds its key
 * the same way from each argument's TypeName. It therefore succeeds only when the count and order
 * of type names match a declaration.
 */
using System;
using System.Collections.Generic;
using ZenvoLia.Collections;

namespace ZenvoLia.Internal
{
	internal class ScriptFunctionInfoCollection
	{
		/// <summary>
		/// OrdinalIgnoreCase makes keys that differ only in case collide, so Add throws for them as
		/// duplicates.
		/// </summary>
		private Dictionary<string, ScriptFunctionInfo> _items = new Dictionary<string, ScriptFunctionInfo>(StringComparer.OrdinalIgnoreCase);
		public void Add(ScriptFunctionInfo item)
		{
			_items.Add(this.getKeyName(item), item);
		}

		private string getKeyName(ScriptFunctionInfo item)
		{
			string ret = item.Name;
			// Example: a function Sum whose two argument entries are Number and Number gets the
			// key "Sum_Number_Number". A function with no arguments is keyed by its bare name.
			for (int i = 0; i < item.Arguments.Count; i++)
				ret += "_" + item.Arguments[i];
			return ret;
		}

		private string getKeyName(string name, IScriptObject[] args)
		{
			string ret = name;
			// Must produce the same text as the declaration key; each argument contributes its
			// runtime TypeName.
			for (int i = 0; i < args.Length; i++)
				ret += "_" + args[i].TypeName;
			return ret;
		}

		public ScriptFunctionInfo GetByNameAndArgTypes(string name, IScriptObject[] args)
		{
			string keyName = getKeyName(name, args);
			// The Dictionary indexer throws KeyNotFoundException when no declaration matches, so
			// ContainsFunctionOverride can be used first to test for a match.
			return _items[keyName];
		}

		public bool ContainsFunctionOverride(string name, IScriptObject[] args)
		{
			string keyName = getKeyName(name, args);
			return _items.ContainsKey(keyName);
		}

		public static ScriptFunctionInfoCollection CreateFromScript(string script)
		{
			ScriptFunctionInfoCollection ret = new ScriptFunctionInfoCollection();
			ScriptParser parser = new ScriptParser(script);
			Token t = parser.GetToken();
			while (!t.IsEndOfScript)
			{
				// The keyword is compared in upper case, so "function", "Function" and "FUNCTION"
				// all start a declaration.
				if (t.TokenType == TokenTypeEnum.Keyword && t.TokenString.ToUpperInvariant() == "FUNCTION")
				{
					Token tkFunction = t;
					Token tkType = parser.GetToken();
					Token tkFuncName = parser.GetToken();

					// The token after the return type must be of type Unknown. If it is not, the
					// declaration is reported as missing its return type.
					if (tkFuncName.TokenType != TokenTypeEnum.Unknown)
						throw new ScriptEvaluatorException("Function is missing a return type.", tkFunction.Position, parser.IdentifyScriptPosition(tkFunction.Position));

					Token openBracket = parser.GetToken();
					if (openBracket.TokenString != "(")
						throw new ScriptEvaluatorException ("Function '" + tkFuncName.TokenString + "' is missing '('.", parser.Position,parser.IdentifyScriptPosition(tkFunction.Position)); 
					
					NamedIndexedDictionary<string> arguments =  new NamedIndexedDictionary<string>(true,false);
					t = parser.GetToken();
					// Each pass reads a type token (t) and then a name token. The loop ends on an
					// Operator token, the end of the script or the end of a statement, and the
					// check below then requires that token to be ")".
					while (t.TokenType != TokenTypeEnum.Operator && !t.IsEndOfScript && !t.IsEndOfStatement)
					{
						Token argName = parser.GetToken();
						try
						{
							// A repeated parameter name makes Add throw, which is turned into a
							// positioned duplicate-parameter error.
							arguments.Add(argName.TokenString, t.TokenString);
						}
						catch (Exception)
						{
							throw new ScriptEvaluatorException("The parameter name '" + argName.TokenString + "' is a duplicate.", argName.Position, parser.IdentifyScriptPosition(argName.Position));
						}
						t = parser.GetToken();
						// The comma is skipped when present but is not required between
						// parameters.
						if (t.TokenString == ",")
							t = parser.GetToken();
					}
					if (t.TokenString != ")")
						throw new ScriptEvaluatorException("Function '" + tkFuncName.TokenString + "' is missing ')'.", parser.Position, parser.IdentifyScriptPosition(tkFuncName.Position));
					Token openCurlyBracket = parser.GetToken();
					if (openCurlyBracket.TokenString != "{")
						throw new ScriptEvaluatorException("Function '" + tkFuncName.TokenString + "' is missing '{'.", parser.Position, parser.IdentifyScriptPosition(tkFuncName.Position));
					// BlockStartPosition records where the "{" token was read.
					ScriptFunctionInfo fi = new ScriptFunctionInfo(tkFuncName.TokenString, tkType.TokenString, openCurlyBracket.Position, arguments);

					// Add throws when the name and argument-type key already exist, and this is
					// reported as a duplicate overload.
					try { ret.Add(fi); }
					catch (Exception) { throw new ScriptEvaluatorException("A function named '" + tkFuncName.TokenString + "' with matching argument types already exists.", tkFunction.Position, parser.IdentifyScriptPosition(tkFunction.Position)); } 
				}
				// The function body is not skipped; scanning continues token by token through it
				// looking for further declarations.
				t = parser.GetToken();
			}
			return ret;
		}
	}

	internal class ScriptFunctionInfo
	{
		public string Name;
		public string ReturnTypeName;
		public ScriptPosition BlockStartPosition;
		public NamedIndexedDictionary<string> Arguments;
		public ScriptFunctionInfo(string name, string returnTypeName, ScriptPosition position, NamedIndexedDictionary<string> arguments)
		{
			this.Name = name;
			this.ReturnTypeName = returnTypeName;
			this.BlockStartPosition = position;
			this.Arguments = arguments;
		}
	}
}
