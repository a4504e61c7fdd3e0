/*
 * Splits script text into tokens on demand: strings, numbers, true, false and null arrive as
 * already evaluated values, other words as keywords or Unknown names, and symbols as operators.
 * GetToken reads and moves on, PeekToken looks ahead by saving and restoring both the position and
 * the after-dot flag, and setting Position jumps elsewhere in the script. Errors carry the
 * offending position together with its line and column text.
 */
using System;
using System.Globalization;

namespace ZenvoLia.Internal
{
	/// <summary>
	/// Reads a script token by token.  The evaluator and the script functions it calls share one parser
	/// and move its Position, which is where the next token is read from.
	/// </summary>
	internal class ScriptParser
	{
		private static readonly string[] _keywords = { "IF", "ELSE", "WHILE", "FOR", "TRY", "CATCH", "FINALLY", "NEW", "RETURN", "CONTINUE", "BREAK", "END", "GOTO", "THROW", "FUNCTION" };

		// longest first, so that "==" is not read as "=" "="
		private static readonly string[] _operators = { "==", "!=", "<=", ">=", "<<", ">>", "&&", "||", "++", "--",
			"+", "-", "*", "/", "%", "=", "<", ">", "!", "&", "|", "^", "(", ")", "{", "}", "[", "]", ".", ",", ":" };

		private string _script;
		private int _position;
		private bool _afterDot; // the last token read was the member access "."

		public ScriptParser(string script)
			: this(script, ScriptPosition.Empty)
		{
		}

		/// <param name="origin">Where reading starts; empty for the start of the script.</param>
		public ScriptParser(string script, ScriptPosition origin)
		{
			_script = script;
			// An empty origin starts at offset 0, the same place as a ScriptPosition of 0.
			_position = origin.IsEmpty ? 0 : origin.PositionInScript;
		}

		public string Script { get { return _script; } }

		public int ScriptLength { get { return _script.Length; } }

		public ScriptPosition Position
		{
			get { return new ScriptPosition(_position); }
			// A jump clears the after-dot flag, so the first word read at the new place can be a
			// keyword.
			set { _position = value.PositionInScript; _afterDot = false; }
		}

		public string Substring(ScriptPosition from, ScriptPosition to)
		{
			return _script.Substring(from.PositionInScript, to.PositionInScript - from.PositionInScript);
		}

		public string Substring(ScriptPosition from, int length)
		{
			return _script.Substring(from.PositionInScript, length);
		}

		/// <summary>
		/// Describes a position as its line and column, for messages.
		/// </summary>
		public string IdentifyScriptPosition(ScriptPosition position)
		{
			if (position.IsEmpty || position.PositionInScript > _script.Length)
				return null;

			int line = 1, lineStart = 0;
			for (int i = 0; i < position.PositionInScript; i++)
			{
				if (_script[i] == '\n')
				{
					line++;
					lineStart = i + 1;
				}
			}
			return "line " + line + ", column " + (position.PositionInScript - lineStart + 1);
		}

		/// <summary>
		/// Returns the next token without moving the Position.
		/// </summary>
		public Token PeekToken()
		{
			int position = _position;
			bool afterDot = _afterDot;
			Token token = GetToken();
			_position = position;
			_afterDot = afterDot;
			return token;
		}

		public Token GetToken()
		{
			Token token = readToken();
			// Set after every token, so only the word directly after '.' escapes keyword reading.
			_afterDot = token.TokenType == TokenTypeEnum.Operator && token.TokenString == ".";
			return token;
		}

		private Token readToken()
		{
			skipWhitespaceAndComments();

			ScriptPosition start = Position;
			if (_position >= _script.Length)
				return new Token(null, TokenTypeEnum.EndOfScript, start, "");

			char c = _script[_position];
			if (c == ';')
			{
				_position++;
				return new Token(null, TokenTypeEnum.EndOfStatement, start, ";");
			}

			if (c == '"')
			{
				// There are no escape sequences: the first following quote closes the string, the
				// value leaves both quotes out and the token text keeps them.
				int end = _script.IndexOf('"', _position + 1);
				if (end == -1)
					throw new ScriptEvaluatorException("Missing closing '\"' of string.", start, IdentifyScriptPosition(start));
				_position = end + 1;
				return new Token(new ScriptString(_script.Substring(start.PositionInScript + 1, end - start.PositionInScript - 1)), TokenTypeEnum.EvaluatedExpression, start, Substring(start, Position));
			}

			if (char.IsDigit(c))
			{
				readDigits();
				// A fraction needs a digit after the dot, so "1.5" is one number but in "1.Length"
				// the dot stays a member access; the length check keeps _position + 1 inside the
				// script. A sign is never part of a number: "-3" is the operator '-' and then 3.
				if (_position < _script.Length - 1 && _script[_position] == '.' && char.IsDigit(_script[_position + 1]))
				{
					_position++;
					readDigits();
				}
				string number = Substring(start, Position);
				// Invariant culture keeps '.' as the decimal separator under any thread culture.
				return new Token(new ScriptNumber(double.Parse(number, CultureInfo.InvariantCulture)), TokenTypeEnum.EvaluatedExpression, start, number);
			}

			if (char.IsLetter(c) || c == '_')
			{
				while (_position < _script.Length && (char.IsLetterOrDigit(_script[_position]) || _script[_position] == '_'))
					_position++;

				string word = Substring(start, Position);
				// Upper-casing with the invariant culture keeps "if" and "true" recognised under
				// cultures such as tr-TR, where the current culture's upper case of 'i' is not
				// 'I'.
				switch (word.ToUpperInvariant())
				{
					case "TRUE":
						return new Token(ScriptBoolean.True, TokenTypeEnum.EvaluatedExpression, start, word);
					case "FALSE":
						return new Token(ScriptBoolean.False, TokenTypeEnum.EvaluatedExpression, start, word);
					case "NULL":
						return new Token(null, TokenTypeEnum.EvaluatedExpression, start, word);
				}
				// a member name such as the String method End is no keyword
				if (!_afterDot && Array.IndexOf(_keywords, word.ToUpperInvariant()) != -1)
					return new Token(null, TokenTypeEnum.Keyword, start, word);

				// Variables, functions, types and labels all arrive here for the evaluator to
				// resolve.
				return new Token(word, null, TokenTypeEnum.Unknown, start, word);
			}

			foreach (string op in _operators)
			{
				if (string.CompareOrdinal(_script, _position, op, 0, op.Length) == 0)
				{
					_position += op.Length;
					return new Token(null, TokenTypeEnum.Operator, start, op);
				}
			}

			// Any character not covered above, such as '#', stops the evaluation.
			throw new ScriptEvaluatorException("Unexpected character '" + c + "'.", start, IdentifyScriptPosition(start));
		}

		private void readDigits()
		{
			while (_position < _script.Length && char.IsDigit(_script[_position]))
				_position++;
		}

		private void skipWhitespaceAndComments()
		{
			while (_position < _script.Length)
			{
				if (char.IsWhiteSpace(_script[_position]))
				{
					_position++;
				}
				else if (string.CompareOrdinal(_script, _position, "//", 0, 2) == 0)
				{
					// A comment on the last line without a newline runs to the end of the script;
					// a single '/' is not skipped and reads as an operator.
					int endOfLine = _script.IndexOf('\n', _position);
					_position = endOfLine == -1 ? _script.Length : endOfLine + 1;
				}
				else
				{
					return;
				}
			}
		}
	}
}
