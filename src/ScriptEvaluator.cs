/*
 * Interprets ZenvoLia script text by evaluating it while it parses, reading tokens straight from a
 * ScriptParser. The public and internal Evaluate and EvaluateNow overloads all lead into evaluate,
 * which merges the creatable types, installs the variables and the script-declared function table,
 * runs evaluateBlock, and turns return, goto and stray break or continue signals (raised as
 * exceptions) into results or errors. Each statement descends a recursive precedence chain from
 * variableAssignment through the operators and factor, then into member access, new, and keyword
 * handlers for try, if, while, for, jumps and calls. All of these share the single lookahead
 * _token and the parser position. Loops, goto and skipped branches work by rewinding the parser
 * and reading the text again, and GetToken looks up variable values each time a name is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Data;

namespace ZenvoLia
{
    /// <summary>
    /// Represents a syntax analyzer and interpreter for the ZenvoLia language.
    /// </summary>
    public struct ScriptEvaluator {
        /// <summary>
        /// Parser position at which this evaluation began. findLabel rescans from here to the end
        /// of the script, so for a nested evaluator running a script function, a goto searches from
        /// that function's body onward.
        /// </summary>
        ScriptPosition _blockStartPosition;
        /// <summary>
        /// The current lookahead token. Each parsing method expects it on the first token of the
        /// construct it handles and leaves it on the first token after that construct. Skipping,
        /// rewinding and the post-increment handling all depend on this hand-off being kept.
        /// </summary>
        Internal.Token _token;
        /// <summary>
        /// Variable store for the run. GetToken reads values from it as names are scanned. The
        /// nested evaluators used for for-loop clauses and script functions are given this same
        /// collection, so values they assign are visible here afterwards.
        /// </summary>
        ScriptVariableCollection _variables;
        /// <summary>
        /// Fallback resolver that functionCall consults for a called name that is neither a
        /// script-declared function nor a built-in conversion; it may be null, in which case such
        /// calls fail.
        /// </summary>
        GlobalFunctionEvaluatorDelegate _globalFunctionEvaluator;
        /// <summary>
        /// Types that scripts may create or reach statically in this run, already merged with the
        /// base types by combineObjectInfos. They are looked up by identifier for 'new', static
        /// method calls and static property reads and writes.
        /// </summary>
        ScriptObjectTypeInfoCollection _objectInfos;
        /// <summary>
        /// Functions declared with the function keyword. The table is either built by scanning the
        /// whole script text before execution or handed down from an outer evaluator, and
        /// functionCall matches entries by name and by argument types.
        /// </summary>
        Internal.ScriptFunctionInfoCollection _scriptFunctionInfos;
        /// <summary>
        /// When set, updateTokenStringAndPosition writes each evaluated sub-expression and its
        /// value to the trace output; evaluate clears it at the start of a run.
        /// </summary>
        bool _showDebug;
        /// <summary>
        /// Source of tokens and holder of the read position. Loops, goto and error recovery all
        /// work by assigning its Position and reading the text again.
        /// </summary>
        Internal.ScriptParser _parser;
        /// <summary>
        /// Objects returned by property reads, method calls and property post-increments are
        /// registered here, and evaluate releases all of them in its finally block.
        /// </summary>
        Internal.SponsorshipManager _scriptObjectSponsorManager;
        /// <summary>
        /// Guards the one-time build of _baseScriptObjectTypes when several threads start their
        /// first evaluation at once.
        /// </summary>
        static readonly object _baseScriptObjectTypes_load_lock = new object();
        /// <summary>
        /// Cache of this assembly's script object types, built on the first combineObjectInfos call
        /// and then shared by every evaluator in the process.
        /// </summary>
        static ScriptObjectTypeInfoCollection _baseScriptObjectTypes;

        /// <summary>
        /// Evaluates the given script.
        /// </summary>
        /// <param name="s">The script to analyze and interpret.</param>
        /// <returns>The result of the script execution.</returns>
        public static IScriptObject EvaluateNow(string s) {
            // An end statement surfaces as ScriptEvaluatorEndStatementException. Every entry point
            // turns it into a null result instead of an error, so a script stopped by end
            // evaluates to null.
            try {
                // Passes no variables, no global resolver and no extra types. The script then runs
                // against a private empty variable collection and only the base creatable types.
                return EvaluateNow(s, null, null, null);
            } catch (Internal.ScriptEvaluatorEndStatementException) {
                return null;
            }
        }

        /// <summary>
        /// Evaluates the given script.
        /// </summary>
        /// <param name="s">The script to analyze and interpret.</param>
        /// <param name="objectInfos">A collection of types that are valid for 'dynamic' object creation.</param>
        /// <returns>The result of the script execution.</returns>
        public static IScriptObject EvaluateNow(string s, ScriptObjectTypeInfoCollection objectInfos) {
            try {
                // A fresh evaluator is used for each call because evaluation keeps its parser,
                // token and variable state in instance fields.
                ScriptEvaluator e = new ScriptEvaluator();
                return e.Evaluate(s, null, null, objectInfos);
            } catch (Internal.ScriptEvaluatorEndStatementException) {
                return null;
            }
        }

        /// <summary>
        /// Evaluates the given script.
        /// </summary>
        /// <param name="s">The script to analyze and interpret.</param>
        /// <param name="variables">The collection of program variables to use in the script's context.</param>
        /// <param name="globalFunctionEvaluator">The delegrate for resolving and invoking function calls to functions not defined 
        /// in the script.  Typically, this is a game interface providing game specific functionality.</param>
        /// <returns>The result of the script execution.</returns>
        public static IScriptObject EvaluateNow(string s, ScriptVariableCollection variables, GlobalFunctionEvaluatorDelegate globalFunctionEvaluator) {
            try {
                // Forwards with only the base creatable types.
                return EvaluateNow(s, variables, globalFunctionEvaluator, null);
            } catch (Internal.ScriptEvaluatorEndStatementException) {
                return null;
            }
        }

        /// <summary>
        /// Evaluates the given script.
        /// </summary>
        /// <param name="s">The script to analyze and interpret.</param>
        /// <param name="variables">The collection of program variables to use in the script's context.</param>
        /// <param name="globalFunctionEvaluator">The delegrate for resolving and invoking function calls to functions not defined 
        /// in the script.  Typically, this is a game interface providing game specific functionality.</param>
        /// <param name="objectInfos">A collection of types that are valid for 'dynamic' object creation.</param>
        /// <returns>The result of the script execution.</returns>
        public static IScriptObject EvaluateNow(string s, ScriptVariableCollection variables, GlobalFunctionEvaluatorDelegate globalFunctionEvaluator, ScriptObjectTypeInfoCollection objectInfos) {
            try {
                // The caller's variables are used directly, so assignments made by the script
                // remain in that collection after the call returns.
                ScriptEvaluator e = new ScriptEvaluator();
                return e.Evaluate(s, variables, globalFunctionEvaluator, objectInfos);
            } catch (Internal.ScriptEvaluatorEndStatementException) {
                return null;
            }
        }

        /// <summary>
        /// Evaluates the given script.
        /// </summary>
        /// <param name="s">The script to analyze and interpret.</param>
        /// <param name="variables">The collection of program variables to use in the script's context.</param>
        /// <param name="globalFunctionEvaluator">The delegrate for resolving and invoking function calls to functions not defined 
        /// in the script.  Typically, this is a game interface providing game specific functionality.</param>
        /// <param name="objectInfos">A collection of types that are valid for 'dynamic' object creation.</param>
        /// <returns>The result of the script execution.</returns>
        static internal IScriptObject EvaluateNow(string s, ScriptVariableCollection variables, GlobalFunctionEvaluatorDelegate globalFunctionEvaluator, ScriptObjectTypeInfoCollection objectInfos, Internal.ScriptFunctionInfoCollection scriptFunctionInfos) {
            try {
                // Used by forKeyword to run the condition and post-iteration clause text against
                // the loop's own variables, types and function table, so the clauses read and
                // change loop state without rescanning for functions.
                ScriptEvaluator e = new ScriptEvaluator();
                return e.Evaluate(s, variables, globalFunctionEvaluator, objectInfos, scriptFunctionInfos);
            } catch (Internal.ScriptEvaluatorEndStatementException) {
                return null;
            }
        }

        /// <summary>
        /// Evaluates the given script.
        /// </summary>
        /// <param name="parser">The parser describing the script to evaluate.</param>
        /// <param name="variables">The collection of program variables to use in the script's context.</param>
        /// <param name="globalFunctionEvaluator">The delegrate for resolving and invoking function calls to functions not defined 
        /// in the script.  Typically, this is a game interface providing game specific functionality.</param>
        /// <param name="objectInfos">A collection of types that are valid for 'dynamic' object creation.</param>
        /// <returns>The result of the script execution.</returns>
        static internal IScriptObject EvaluateNow(Internal.ScriptParser parser, ScriptVariableCollection variables, GlobalFunctionEvaluatorDelegate globalFunctionEvaluator, ScriptObjectTypeInfoCollection objectInfos, Internal.ScriptFunctionInfoCollection scriptFunctionInfos) {
            try {
                // Runs an already constructed parser in a fresh evaluator. evaluate takes the
                // parser's current position as the block start.
                ScriptEvaluator e = new ScriptEvaluator();
                return e.Evaluate(parser, variables, globalFunctionEvaluator, objectInfos, scriptFunctionInfos);
            } catch (Internal.ScriptEvaluatorEndStatementException) {
                return null;
            }
        }

        /// <summary>
        /// Evaluates the given script.
        /// </summary>
        /// <param name="s">The script to analyze and interpret.</param>
        /// <returns>The result of the script execution.</returns>
        public IScriptObject Evaluate(string s) {
            try {
                // With null variables, evaluate creates a private collection, so values the script
                // assigns are not visible to the caller afterwards.
                return Evaluate(s, null, null);
            } catch (Internal.ScriptEvaluatorEndStatementException) {
                return null;
            }
        }

        /// <summary>
        /// Evaluates the given script.
        /// </summary>
        /// <param name="s">The script to analyze and interpret.</param>
        /// <param name="objectInfos">A collection of types that are valid for 'dynamic' object creation.</param>
        /// <returns>The result of the script execution.</returns>
        public IScriptObject Evaluate(string s, ScriptObjectTypeInfoCollection objectInfos) {
            try {
                // Forwards with no variables and no global resolver.
                return Evaluate(s, null, null, objectInfos);
            } catch (Internal.ScriptEvaluatorEndStatementException) {
                return null;
            }
        }

        /// <summary>
        /// Evaluates the given script.
        /// </summary>
        /// <param name="s">The script to analyze and interpret.</param>
        /// <param name="variables">The collection of program variables to use in the script's context.</param>
        /// <param name="globalFunctionEvaluator">The delegrate for resolving and invoking function calls to functions not defined 
        /// in the script.  Typically, this is a game interface providing game specific functionality.</param>
        /// <returns>The result of the script execution.</returns>
        public IScriptObject Evaluate(string s, ScriptVariableCollection variables, GlobalFunctionEvaluatorDelegate globalFunctionEvaluator) {
            try {
                // Forwards with only the base creatable types.
                return Evaluate(s, variables, globalFunctionEvaluator, null);
            } catch (Internal.ScriptEvaluatorEndStatementException) {
                return null;
            }
        }

        /// <summary>
        /// Evaluates the given script.
        /// </summary>
        /// <param name="s">The script to analyze and interpret.</param>
        /// <param name="variables">The collection of program variables to use in the script's context.</param>
        /// <param name="globalFunctionEvaluator">The delegrate for resolving and invoking function calls to functions not defined 
        /// in the script.  Typically, this is a game interface providing game specific functionality.</param>
        /// <param name="objectInfos">A collection of types that are valid for 'dynamic' object creation.</param>
        /// <returns>The result of the script execution.</returns>
        public IScriptObject Evaluate(string s, ScriptVariableCollection variables, GlobalFunctionEvaluatorDelegate globalFunctionEvaluator, ScriptObjectTypeInfoCollection objectInfos) {
            try {
                // A null function table makes evaluate scan this script text for function
                // declarations.
                return Evaluate(s, variables, globalFunctionEvaluator, objectInfos, null);
            } catch (Internal.ScriptEvaluatorEndStatementException) {
                return null;
            }
        }

        /// <summary>
        /// Evaluates the given script.
        /// </summary>
        /// <param name="s">The script to analyze and interpret.</param>
        /// <param name="variables">The collection of program variables to use in the script's context.</param>
        /// <param name="globalFunctionEvaluator">The delegrate for resolving and invoking function calls to functions not defined 
        /// in the script.  Typically, this is a game interface providing game specific functionality.</param>
        /// <param name="objectInfos">A collection of types that are valid for 'dynamic' object creation.</param>
        /// <returns>The result of the script execution.</returns>
        internal IScriptObject Evaluate(string s, ScriptVariableCollection variables, GlobalFunctionEvaluatorDelegate globalFunctionEvaluator, ScriptObjectTypeInfoCollection objectInfos, Internal.ScriptFunctionInfoCollection scriptFunctionInfos) {
            try {
                // No external location is known for the text, so the parser receives
                // ScriptPosition.Empty.
                return Evaluate(s, ScriptPosition.Empty, variables, globalFunctionEvaluator, objectInfos, scriptFunctionInfos);
            } catch (Internal.ScriptEvaluatorEndStatementException) {
                return null;
            }
        }

        /// <summary>
        /// Evaluates the given script.
        /// </summary>
        /// <param name="s">The script to analyze and interpret.</param>
        /// <param name="position">A scrip position describing where this script is located in an external resource, such as a harddrive file.</param>
        /// <param name="variables">The collection of program variables to use in the script's context.</param>
        /// <param name="globalFunctionEvaluator">The delegrate for resolving and invoking function calls to functions not defined 
        /// in the script.  Typically, this is a game interface providing game specific functionality.</param>
        /// <param name="objectInfos">A collection of types that are valid for 'dynamic' object creation.</param>
        /// <returns>The result of the script execution.</returns>
        internal IScriptObject Evaluate(string s, ScriptPosition position, ScriptVariableCollection variables, GlobalFunctionEvaluatorDelegate globalFunctionEvaluator, ScriptObjectTypeInfoCollection objectInfos, Internal.ScriptFunctionInfoCollection scriptFunctionInfos) {
            try {
                // Wraps the text in a new parser; the position is only passed on to it, for error
                // reporting.
                return Evaluate(new Internal.ScriptParser(s, position), variables, globalFunctionEvaluator, objectInfos, scriptFunctionInfos);
            } catch (Internal.ScriptEvaluatorEndStatementException) {
                return null;
            }
        }

        /// <summary>
        /// Evaluates the given script.
        /// </summary>
        /// <param name="parser">The parser describing the script to evaluate.</param>
        /// <param name="variables">The collection of program variables to use in the script's context.</param>
        /// <param name="globalFunctionEvaluator">The delegrate for resolving and invoking function calls to functions not defined 
        /// in the script.  Typically, this is a game interface providing game specific functionality.</param>
        /// <param name="objectInfos">A collection of types that are valid for 'dynamic' object creation.</param>
        /// <returns>The result of the script execution.</returns>
        internal IScriptObject Evaluate(Internal.ScriptParser parser, ScriptVariableCollection variables, GlobalFunctionEvaluatorDelegate globalFunctionEvaluator, ScriptObjectTypeInfoCollection objectInfos, Internal.ScriptFunctionInfoCollection scriptFunctionInfos) {
            try {
                // The merge runs on every call, so the collection always starts with the base
                // types, followed by those caller types whose identifiers are not already taken.
                ScriptObjectTypeInfoCollection combinedObjectInfos = combineObjectInfos(objectInfos);
                return evaluate(parser, variables, globalFunctionEvaluator, combinedObjectInfos, scriptFunctionInfos);
            } catch (Internal.ScriptEvaluatorEndStatementException) {
                return null;
            }
        }

        /// <summary>
        /// Evaluates the given script.
        /// </summary>
        /// <param name="parser">The parser describing the script to evaluate.</param>
        /// <param name="variables">The collection of program variables to use in the script's context.</param>
        /// <param name="globalFunctionEvaluator">The delegrate for resolving and invoking function calls to functions not defined 
        /// in the script.  Typically, this is a game interface providing game specific functionality.</param>
        /// <param name="objectInfos">A collection of types that are valid for 'dynamic' object creation.</param>
        /// <returns>The result of the script execution.</returns>
        IScriptObject evaluate(Internal.ScriptParser parser, ScriptVariableCollection variables, GlobalFunctionEvaluatorDelegate globalFunctionEvaluator, ScriptObjectTypeInfoCollection objectInfos, Internal.ScriptFunctionInfoCollection scriptFunctionInfos) {

            // An empty script returns null before any field is set.
            if (parser.Script.Length == 0) {
                return null;
            }

            _parser = parser;
            // Remembered so that findLabel knows where to start scanning for goto targets.
            _blockStartPosition = parser.Position;

            // A missing collection is replaced by a private one so that assignments always have
            // somewhere to go.
            if (variables == null) {
                variables = new ScriptVariableCollection();
            }

            _variables = variables;
            _globalFunctionEvaluator = globalFunctionEvaluator;

            _objectInfos = objectInfos;
            // Without a table from an outer evaluator, the whole text is scanned first, so a call
            // may come before its declaration, as in 'return add(2,3); function Number add(...)
            // {...}'.
            if (scriptFunctionInfos == null) {
                _scriptFunctionInfos = Internal.ScriptFunctionInfoCollection.CreateFromScript(_parser.Script);
            } else {
                _scriptFunctionInfos = scriptFunctionInfos;
            }

            // Per-run state is reset. With an empty token, evaluateBlock's first call reads the
            // first token itself. A new sponsorship manager holds objects produced by this run.
            _showDebug = false;

            _token = Internal.Token.Empty;
            _scriptObjectSponsorManager = new Internal.SponsorshipManager();

            IScriptObject result;
            // Set after a goto so that evaluateBlock treats the resumed text as a statement list
            // rather than as a single statement.
            bool afterLabel = false;
            // Control-flow statements arrive as exceptions. This loop catches them at the
            // outermost level and either ends with a value or restarts evaluation after a goto.
            while (true) {
                try {
                    Internal.Token blockToken = evaluateBlock(afterLabel);
                    // The script's value is the value of its last evaluated statement; for '2 * (
                    // 7 + 2 );' that is 18.
                    result = blockToken.ScriptObj;
                    break;
                } catch (Internal.ScriptEvaluatorBreakStatementException breakEx) {
                    // while and for catch their own break and continue, so one that reaches this
                    // point was written outside any loop, as in 'break;'.
                    throw new ScriptEvaluatorException("No enclosing loop out of which to break or continue.", breakEx.Position, parser.IdentifyScriptPosition(breakEx.Position));
                } catch (Internal.ScriptEvaluatorContinueStatementException conEx) {
                    throw new ScriptEvaluatorException("No enclosing loop out of which to break or continue.", conEx.Position, parser.IdentifyScriptPosition(conEx.Position));
                } catch (Internal.ScriptEvaluatorReturnStatementException retEx) {
                    // A return anywhere outside a script function ends the whole evaluation with
                    // its value; 'return;' yields null.
                    result = retEx.ReturnValue;
                    break;
                } catch (Internal.ScriptEvaluatorGotoStatementException gEx) {
                    // findLabel returns the position just after the label's colon, or
                    // ScriptPosition.Empty when no matching 'name:' appears after the block start.
                    _parser.Position = findLabel(gEx.GotoLabel);
                    if (_parser.Position.IsEmpty) {
                        throw new ScriptEvaluatorException("Could not find label '" + gEx.GotoLabel + "'", gEx.Position, parser.IdentifyScriptPosition(gEx.Position));
                    }
                    // Loads the first token after the label's colon into _token, so the restarted
                    // evaluateBlock begins with the labelled statement. For 'x=0; myLabel: x++; if
                    // (x<2) goto myLabel;' the restart begins at 'x++'.
                    GetToken(); // goto label name
                    // afterLabel makes evaluateBlock loop over statements until the end of the
                    // script or a closing brace.
                    afterLabel = true;
                    continue;
                } catch (Internal.ScriptEvaluatorEndStatementException) {
                    // end and ordinary script errors pass through unchanged; the wrappers turn end
                    // into null.
                    throw;
                } catch (ScriptEvaluatorException) {
                    throw;
                } catch (System.Exception ex) {
                    // An end statement that arrives as the inner exception of some other exception
                    // is unwrapped so that it keeps its meaning of stopping the script.
                    if (ex.InnerException is Internal.ScriptEvaluatorEndStatementException) {
                        throw ex.InnerException;
                    }
                    // Any other failure is wrapped as a ScriptEvaluatorException positioned at the
                    // current token, with the original exception attached.
                    throw new ScriptEvaluatorException("An unknown error occurred while evaluating the script.", _token.Position, parser.IdentifyScriptPosition(_token.Position), ex);
                } finally {
                    // Runs on every pass of the loop, including each restart after a goto, and
                    // releases every object registered up to that point.
                    _scriptObjectSponsorManager.UnregisterAll();
                }
            }

            return result;
        }

        /// <summary>
        /// Evaluates either a statement list or a single statement and returns the token of the
        /// last statement. A list is read when the text opens with '{', when the parser is at
        /// position 0, or when resuming after a label. Otherwise exactly one statement is
        /// evaluated, which is how bodies of if, while and for without braces work.
        /// </summary>
        Internal.Token evaluateBlock(bool afterLabel = false) {

            bool isTopLevelBlock = afterLabel;
            // Position 0 means the parser has read nothing yet, as at the start of the outermost
            // run or of a new parser over for-clause text, so the whole text is a statement list.
            if (_parser.Position.PositionInScript == 0) {
                isTopLevelBlock = true;
            }

            ScriptPosition startOfBlock = _parser.Position;
            // Only the first call of a run lacks a lookahead; later calls start from the token
            // their caller has already read.
            if (_token.IsEmpty) {
                GetToken();
            }

            // empty script
            if (_token.IsEndOfScript) {
                return Internal.Token.Empty;
            }

            bool startsWithCurlyBrace = false;
            // An opening brace makes this a list that must end on the matching '}'.
            if (_token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == "{") {
                startsWithCurlyBrace = true;
            }

            Internal.Token lastResult = Internal.Token.Empty;

            if (isTopLevelBlock || startsWithCurlyBrace) {

                if (startsWithCurlyBrace) {
                    GetToken();
                    // For '{}' an empty token is returned and _token is left on the '}'.
                    if (_token.TokenString == "}") // empty block
                        return Internal.Token.Empty;
                }

                lastResult = Internal.Token.Empty;
                // Each pass evaluates one statement starting at _token, requires a ';' unless the
                // statement ended on a '}' (as after a nested braced block), then reads the next
                // token.
                do {

                    // ignore excess semi-colons
                    if (!_token.IsEndOfStatement) {
                        // Statements enter the full expression chain; keywords such as if, while
                        // and try are reached further down that chain.
                        lastResult = variableAssignment();

                        // A bare name that is neither a variable nor a call, such as 'xxxxx', is
                        // still flagged undefined when it reaches here.
                        if (lastResult.IsUndefinedIdentifier) {
                            throw new ScriptEvaluatorException("Unknown literal '" + lastResult.IdentifierName + "'.  If it is a function name, be sure to follow it with an open parenthesis '('.", lastResult.Position, _parser.IdentifyScriptPosition(lastResult.Position));
                        }

                        // A statement that ends on a '}', such as a braced if or while, needs no
                        // ';' after it, as in 'if (true) { x=1; } else { y=2; } z=0;'.
                        if (_token.TokenType != Internal.TokenTypeEnum.Operator || _token.TokenString != "}")
                            ensureEndOfStatement();
                    }

                    // Moves past the ';' or '}' onto the next statement's first token.
                    GetToken();

                } while (!_token.IsEndOfScript && (!(startsWithCurlyBrace || afterLabel) || (_token.TokenType != Internal.TokenTypeEnum.Operator || _token.TokenString != "}")));

                // Running out of script before the matching '}' is reported at the block's start,
                // as for '{x=1;'.
                if (startsWithCurlyBrace && (_token.TokenType != Internal.TokenTypeEnum.Operator || _token.TokenString != "}")) {
                    throw new ScriptEvaluatorException("Missing matching }.", startOfBlock, _parser.IdentifyScriptPosition(startOfBlock));
                }

            } else {

                // ignore excess semi-colons
                if (!_token.IsEndOfStatement) {
                    // Single-statement form: _token is left on the statement's ';' or '}', and the
                    // caller moves past it.
                    lastResult = variableAssignment();

                    if (_token.TokenType != Internal.TokenTypeEnum.Operator || _token.TokenString != "}") {
                        ensureEndOfStatement();
                    }

                    if (lastResult.IsUndefinedIdentifier) {
                        throw new ScriptEvaluatorException("Unknown literal '" + lastResult.IdentifierName + "'.  If it is a function name, be sure to follow it with an open parenthesis '('.", lastResult.Position, _parser.IdentifyScriptPosition(lastResult.Position));
                    }
                }
            }


            return lastResult;
        }

        /// <summary>
        /// Moves past one statement without evaluating it, consuming the same text evaluateBlock
        /// would: a braced block, an if, while or for header with its body, a try with an optional
        /// catch and finally, or plain tokens up to ';'. On return _token is on the closing '}' or
        /// the final ';'. An else is not consumed here; callers peek for it themselves.
        /// </summary>
        void skipBlock() {
            ScriptPosition startOfBlock = _token.Position;

            // Braced block: only matching braces matter, and everything between them is passed
            // over unread.
            if (_token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == "{") {

                // level counts unmatched '{'. For '{ a; { b; } }' it goes 1, 2, 1, 0 and stops on
                // the last '}'.
                int level = 1;
                while (level != 0) {
                    GetToken();
                    if (_token.IsEndOfScript) {
                        throw new ScriptEvaluatorException("Missing }.  End of script reached before matching } was found.", startOfBlock, _parser.IdentifyScriptPosition(startOfBlock));
                    }
                    if (_token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == "{")
                        level++;
                    else if (_token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == "}")
                        level--;
                }
            } else if (_token.TokenType == Internal.TokenTypeEnum.Keyword && (_token.TokenString.Equals("IF", StringComparison.OrdinalIgnoreCase) || _token.TokenString.Equals("WHILE", StringComparison.OrdinalIgnoreCase) || _token.TokenString.Equals("FOR", StringComparison.OrdinalIgnoreCase))) {
                // do not evaluate the block code

                GetToken();
                // Keyword form: the parenthesised header is required and is skipped without
                // evaluating the condition.
                if (_token.TokenString != "(") {
                    throw new ScriptEvaluatorException("Missing '(' after 'if'.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                }

                // Nested parentheses in the header, such as calls inside the condition, are
                // matched by counting.
                int level = 1;
                while (level != 0) {
                    GetToken();
                    if (_token.IsEndOfScript) {
                        throw new ScriptEvaluatorException("Missing ).  End of script reached before matching ) was found.", startOfBlock, _parser.IdentifyScriptPosition(startOfBlock));
                    }
                    if (_token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == "(")
                        level++;
                    else if (_token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == ")")
                        level--;
                }

                // The token after ')' is the body's first token, and the recursive call skips the
                // body, whether it is braced, a nested keyword or a plain statement.
                GetToken(); // skip )
                skipBlock();

            } else if (_token.TokenType == Internal.TokenTypeEnum.Keyword && _token.TokenString.Equals("TRY", StringComparison.OrdinalIgnoreCase)) {

                // A try must be followed by a braced block.
                GetToken();
                if (_token.TokenString != "{") {
                    throw new ScriptEvaluatorException("Missing '{' after 'try'.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                }

                skipBlock();

                // PeekToken looks ahead without moving the parser, so when there is no catch,
                // _token stays on the try block's '}'.
                Internal.Token nextToken = _parser.PeekToken();
                if (nextToken.TokenType == Internal.TokenTypeEnum.Keyword && nextToken.TokenString.Equals("CATCH", StringComparison.OrdinalIgnoreCase)) {

                    // The first read lands on 'catch', the second on '('.
                    GetToken();
                    GetToken();
                    if (_token.TokenString != "(") {
                        throw new ScriptEvaluatorException("Missing '(' after 'catch'.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                    }

                    // skip catch
                    int level = 1;
                    // Skips the catch parameter list the same way as an if header.
                    while (level != 0) {
                        GetToken();
                        if (_token.IsEndOfScript) {
                            throw new ScriptEvaluatorException("Missing ).  End of script reached before matching ) was found.", startOfBlock, _parser.IdentifyScriptPosition(startOfBlock));
                        }
                        if (_token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == "(")
                            level++;
                        else if (_token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == ")")
                            level--;
                    }


                    GetToken();
                    if (_token.TokenString != "{") {
                        throw new ScriptEvaluatorException("Missing '{' after 'catch' statement.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                    }

                    skipBlock();
                }

                // A finally may follow either the try block or the catch block.
                nextToken = _parser.PeekToken();
                if (nextToken.TokenType == Internal.TokenTypeEnum.Keyword && nextToken.TokenString.Equals("FINALLY", StringComparison.OrdinalIgnoreCase)) {

                    // The first read lands on 'finally', the second on '{'.
                    GetToken();
                    GetToken();
                    if (_token.TokenString != "{") {
                        throw new ScriptEvaluatorException("Missing '{' after 'finally'.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                    }

                    skipBlock();
                }

            } else {
                // skip tokens until end of statement
                while (!_token.IsEndOfStatement) {
                    // Running out of text before a ';' is an error, not a silent stop.
                    if (_token.IsEndOfScript) {
                        throw new ScriptEvaluatorException("End of script reached before statement was terminated.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                    }

                    GetToken();
                }
            }
        }

        /// <summary>
        /// Searches forward from the block start for 'name :' where the name matches labelName
        /// ignoring case. The parser position and _token are restored afterwards, so the search
        /// does not disturb the caller. Returns the position just past the colon, or
        /// ScriptPosition.Empty.
        /// </summary>
        ScriptPosition findLabel(string labelName) {
            ScriptPosition position = _parser.Position;
            Internal.Token token = _token;

            // go to start of block
            _parser.Position = _blockStartPosition;
            // Reads the first token at the block start so the scan can compare each token with the
            // one before it.
            GetToken();

            // parse the block looking for goto labels
            Internal.Token lastToken = _token;
            GetToken();
            while (!_token.IsEndOfScript) {
                // Only Unknown tokens can be labels, so a label whose name is also a variable
                // (read as an Identifier) is not found.
                if (lastToken.TokenType == Internal.TokenTypeEnum.Unknown && _token.TokenString == ":" && lastToken.TokenString.Equals(labelName, StringComparison.OrdinalIgnoreCase)) {
                    // The parser has just read the ':', so its position is the start of the
                    // labelled statement.
                    ScriptPosition label = _parser.Position;
                    _parser.Position = position;
                    _token = token;
                    return label;
                }
                lastToken = _token;
                GetToken();
            }

            // No match: state is restored and Empty tells evaluate to report a missing label.
            _parser.Position = position;
            _token = token;
            return ScriptPosition.Empty;
        }

        /// <summary>
        /// Returns a new collection holding the base types from this assembly followed by the
        /// caller's types. The base list is built once and reused by later calls.
        /// </summary>
        ScriptObjectTypeInfoCollection combineObjectInfos(ScriptObjectTypeInfoCollection objectInfos) {
            // this assembly's types are always default 
            // creatable by the language
            lock (_baseScriptObjectTypes_load_lock) {
                // Built only once. The shared field is assigned after the collection is complete,
                // so other threads see either null or the full list.
                if (_baseScriptObjectTypes == null) {
                    ScriptObjectTypeInfoCollection baseTypes = new ScriptObjectTypeInfoCollection();

                    Type[] types = ScriptObject.GetScriptObjectTypes(false, true);
                    foreach (Type t in types) {
                        // Each base type is registered under the name
                        // ScriptObject.GetShortTypeName gives it; scripts use that name after
                        // 'new' or before '.'.
                        baseTypes.Add(t, ScriptObject.GetShortTypeName(t));
                    }

                    _baseScriptObjectTypes = baseTypes;
                }
            }

            // A new collection on each call keeps caller entries out of the shared cache.
            ScriptObjectTypeInfoCollection result = new ScriptObjectTypeInfoCollection();
            foreach (ScriptObjectTypeInfo objInfo in _baseScriptObjectTypes) {
                result.Add(objInfo);
            }

            if (objectInfos != null) {
                foreach (ScriptObjectTypeInfo info in objectInfos) {
                    // Base types win name clashes: a caller entry whose identifier is already
                    // present is dropped.
                    if (!result.Contains(info.IdentifierName)) {
                        result.Add(info);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Runs a suite of tests.
        /// </summary>
        public static void Test() {
            // Runs sample scripts and calls Debugger.Break if any of them throws. vars persists
            // across calls, so later scripts see values left by earlier ones.
            try {
                ScriptVariableCollection vars = new ScriptVariableCollection();
                vars["x"] = new ScriptNumber(1);

                ScriptDictionary dict = new ScriptDictionary();
                vars["d"] = dict;

                EvaluateNow("2 * ( 7 + 2 ); ");
                // 'dict' assigned in the script replaces the variable in vars; the 'd' entry set
                // above stays as it is.
                EvaluateNow("dict=new Dictionary(); return dict.Get(\"unknown\");", vars, null);
                EvaluateNow("s=null; return (s==null);", vars, null);
                EvaluateNow("a1=null; a2=5; return (a1==a2);", vars, null);
                EvaluateNow("a1=null; a2=null; return (a1==a2);", vars, null);
                EvaluateNow("!(true);");
                EvaluateNow("  // this is a comment\r\n  ");
                EvaluateNow("7 != 2 == 1;");

                EvaluateNow("-(3);");

                EvaluateNow("x = 4;", vars, null);
                EvaluateNow("x;", vars, null);

                // With x at 4 from the line above, 'x++' evaluates to 4 and stores 5, which the
                // next 'x;' returns.
                EvaluateNow("x++;", vars, null);
                EvaluateNow("x;", vars, null);

                // The built-in number conversion is called, and its result is added to 1.
                EvaluateNow("number(\"11\") + 1;", vars, null);

                EvaluateNow("new DateTime().AddDays(1).ToString(\"MM/dd/yyyy\");", vars, null);

                EvaluateNow("\"02/19/2008\" == new DateTime().AddDays(1).ToString(\"MM/dd/yyyy\");", vars, null);

                EvaluateNow("new String(\"abc\").Length;", vars, null);

                EvaluateNow("1 << 2 == 4;", vars, null);
                EvaluateNow("-12;", vars, null);
                EvaluateNow("!((-12) == -12);", vars, null);

                EvaluateNow("new Boolean(true);", vars, null);
                EvaluateNow("new Boolean(5);", vars, null);

                EvaluateNow("new Boolean(new DateTime());", vars, null);

                EvaluateNow("new DateTime();", vars, null);
                EvaluateNow("new Dictionary();", vars, null);

                // Math is reached as a registered type with a static method, and Math.PI as a
                // static property.
                EvaluateNow("Math.Abs(-5);", vars, null);
                EvaluateNow("Math.PI;", vars, null);

                EvaluateNow("if (true) x=1; else y=2; z=0;", vars, null);
                EvaluateNow("\r\n \r\n if (true) x=1;\r\nelse\r\ny=2;", vars, null);
                EvaluateNow("if (true) { x=1; } else { y=2; } z=0;", vars, null);

                EvaluateNow("x=0; while (x<2) x++; z=0;", vars, null);
                EvaluateNow("x=0; while (x<1){ x++; continue; } z=0;", vars, null);
                EvaluateNow("x=0; while (x<1){ x++; break; } z=0;", vars, null);

                EvaluateNow("for (x=0; x<10; x++) { if (x>5) break; else continue; } z=0;", vars, null);

                // Exercises goto: the restart after each jump resumes at 'x++', and the loop ends
                // once x reaches 2.
                EvaluateNow("x=0; myLabel: x++; if (x<2) goto myLabel;", vars, null);

                EvaluateNow("a=new Array();a[1]=4;x=a+2;a[2]=\"abc\";y=a[2]+2;", vars, null);

                // The call comes before the declaration; the table is built from the whole text
                // before execution starts.
                EvaluateNow("return add(2,3);  function Number add(Number a, Number b){ return a + b;} x=1;", vars, null);
                EvaluateNow("function String concat(String a, String b){ return a + b;} function String concat(String a, Number b){ return a + String(b);} s1=concat(\"abc\", \"def\"); s2=concat(\"abc\", 456);", vars, null);

                try {
                    // The end inside innerEnd stops the outer script as well, so 'return 12' is
                    // never reached and the wrapper returns null.
                    EvaluateNow("function void innerEnd(){ end; } innerEnd(); return 12;", vars, null);
                } catch (Exception) {
                }

                EvaluateNow("; ; return \"hi\"; ;");

                EvaluateNow("try { x=11; } catch (ex) { y=12; } z=5;", vars, null);

                // The undefined name 'xxxxx' fails inside try, the catch and finally blocks run,
                // and evaluation then continues with 'z=4'.
                EvaluateNow("try { xxxxx } catch (ex) { x=2; } finally { y = 3; } z=4;", vars, null);
                EvaluateNow("try { xxxxx } catch (ex) {} z=5;", vars, null);

                // The catch variable ex shadows the existing ex, which is restored to 1 once the
                // catch block ends.
                EvaluateNow("ex = 1; try { xxxxx } catch (ex) { x=2; msg=ex.message; } finally { y = 3; } z=4;", vars, null);

                // The inner catch rethrows, the inner finally still runs, and the outer catch then
                // receives the rethrown error, so 'z=4' is skipped.
                EvaluateNow("z=5; try { try { xxxxx } catch (ex) { throw ex; } finally { y = 3; } z=4; } catch (ex) { msg123=ex.message; }", vars, null);


                //
                // these test that braces are not required
                //
                EvaluateNow("if (true) x = 1; else if (true) x = 2;");
                // An else-if chain without braces relies on evaluateBlock running a single
                // statement, which may itself be another if.
                EvaluateNow("if (true) x = 1; else if (true) x = 2; else if (true) x = 3;");
                EvaluateNow("if (true) x = 1; else if (true) { x = 2; } else if (true) { x = 3; }");
                EvaluateNow("if (true) x = 1; else try { } catch (e) { } finally { }");
                EvaluateNow("if (true) x = 1; else while (true) break;");


                //
                // these should not work
                //
                try {
                    // Each of these scripts is expected to throw; control leaves this inner try at
                    // the first exception.
                    EvaluateNow("\"ab\"=1;", vars, null);
                    EvaluateNow("Math.abc=1;", vars, null);
                    EvaluateNow("break;", vars, null);
                    EvaluateNow("if 1==2;", vars, null);
                    EvaluateNow("{x=1;", vars, null);
                    EvaluateNow("new Math()", vars, null);
                    EvaluateNow("number(\"11\", ;", vars, null);
                    EvaluateNow("function add(Number a, Number b){ return a + b;} x=1;", vars, null);
                    EvaluateNow("try { x=1xx } finally { y = 2; }");
                    EvaluateNow("try { x=1xx } catch (ex) { y=2xx; }");
                    EvaluateNow("Math.Abs(null);", vars, null);
                } catch (Exception) {
                    Debugger.Break();
                }
            } catch (Exception) {
                Debugger.Break();
            }
        }

        /// <summary>
        /// Parses 'lvalue = value', or a plain expression when no '=' follows. The lvalue is
        /// whatever logicalOr produced: a plain variable, an array element token carrying its
        /// parent array and index, or an 'owner.member' token from objectMemberAndArrayMember whose
        /// ScriptObj is the owner. It returns the assigned value, so 'x = 4;' evaluates to 4.
        /// </summary>
        Internal.Token variableAssignment() {
            // The statement's first token, for example 'Math' in 'Math.abc=1'. It names the type
            // for a static property write and the owner in error messages.
            Internal.Token tokenBeforeVariableName = _token;
            Internal.Token left = logicalOr();
            if (_token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == "=") {

                // Undefined names are accepted as targets, which is how new variables come into
                // being. Only tokens with no name and no parent array, such as a string literal,
                // are rejected.
                if (left.IdentifierName == null && left.ParentArrayObject == null) {
                    throw new ScriptEvaluatorException("lvalue must be a variable for assignment.", left.Position, _parser.IdentifyScriptPosition(left.Position));
                }

                Internal.Token initialLvalueToken = left;

                GetToken();

                // The right side is parsed with logicalOr, so a second '=' after it is left
                // unconsumed, and the statement's end check then fails on it.
                Internal.Token right = logicalOr();
                ensureDefinedIfTokenIsIdentifier(right);

                // The value token takes the target's name so that the assignment's result is
                // tagged with the variable it set.
                right.IdentifierName = left.IdentifierName;
                right.TokenType = Internal.TokenTypeEnum.EvaluatedExpression;

                // No '.' in the target text means a plain variable or a direct element such as
                // 'a[1]'.
                if (left.TokenString.IndexOf('.') == -1) {
                    if (left.IsArrayElement) {
                        // Direct element write through the IScriptArray indexer, as in 'a[1]=4'.
                        left.ParentArrayObject[left.ParentArrayIndex] = right.ScriptObj;
                    } else {
                        _variables[left.IdentifierName] = right.ScriptObj;
                    }
                } else if (left.ScriptObj == null) {
                    // A dotted target with no owner object means the first name is not a variable
                    // value, so it is looked up as a registered type and a public static property,
                    // matched ignoring case, is written through reflection.
                    if (_objectInfos.Contains(tokenBeforeVariableName.IdentifierName)) {

                        ScriptObjectTypeInfo objInfo = _objectInfos[tokenBeforeVariableName.IdentifierName];
                        Type type = objInfo.Assembly.GetType(objInfo.FullTypeName);

                        PropertyInfo prop = type.GetProperty(left.IdentifierName, BindingFlags.IgnoreCase | BindingFlags.Static | BindingFlags.Public);
                        if (prop == null)
                            throw new ScriptEvaluatorException(ScriptObjectInvokeResult.UndefinedMember, tokenBeforeVariableName.IdentifierName, left.IdentifierName, tokenBeforeVariableName.Position, _parser.IdentifyScriptPosition(tokenBeforeVariableName.Position));
                        // The property must hold a script object and be writable before the static
                        // SetValue call.
                        if (!typeof(IScriptObject).IsAssignableFrom(prop.PropertyType))
                            throw new ScriptEvaluatorException(ScriptObjectInvokeResult.InvalidType, tokenBeforeVariableName.IdentifierName, left.IdentifierName, tokenBeforeVariableName.Position, _parser.IdentifyScriptPosition(tokenBeforeVariableName.Position));

                        if (!prop.CanWrite)
                            throw new ScriptEvaluatorException(ScriptObjectInvokeResult.IsReadOnly, tokenBeforeVariableName.IdentifierName, left.IdentifierName, tokenBeforeVariableName.Position, _parser.IdentifyScriptPosition(tokenBeforeVariableName.Position));

                        prop.SetValue(left.ScriptObj, right.ScriptObj, null);

                    } else {
                        // The first name is neither a variable nor a registered type.
                        throw new ScriptEvaluatorException(string.Format("'{0}' is not defined.", left.IdentifierName), left.Position, _parser.IdentifyScriptPosition(left.Position));
                    }
                } else if (left.IsArrayElement) {
                    // An element reached through members, such as 'obj.list[0] = v', is written
                    // with SetIndexer so that failures come back as a result code.
                    ScriptObjectInvokeResult result = left.ParentArrayObject.SetIndexer(left.ParentArrayIndex, right.ScriptObj);
                    if (result != ScriptObjectInvokeResult.Success) {
                        throw new ScriptEvaluatorException(result, left.TokenString, "set_Item", left.Position, _parser.IdentifyScriptPosition(left.Position));
                    }
                } else {
                    // Otherwise the owner object sets its own property and reports failure through
                    // the result code.
                    ScriptObjectInvokeResult result = left.ScriptObj.SetProperty(left.IdentifierName, right.ScriptObj);
                    if (result != ScriptObjectInvokeResult.Success) {
                        throw new ScriptEvaluatorException(result, tokenBeforeVariableName.TokenString, left.IdentifierName, left.Position, _parser.IdentifyScriptPosition(left.Position));
                    }
                }

                left = right;
                // The result token keeps the assigned value, and its text and position are widened
                // to span the whole 'lvalue = value'.
                updateTokenStringAndPosition(ref left, initialLvalueToken, right);
            }

            return left;
        }

        /// <summary>
        /// Left-associative '||' over logicalAnd operands; both operands must be booleans.
        /// </summary>
        Internal.Token logicalOr() {
            Internal.Token left = logicalAnd();

            while (_token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == "||") {
                ensureDefinedIfTokenIsIdentifier(left);

                Internal.Token operatorToken = _token;
                Internal.Token firstTokenInOp = left;
                GetToken();

                // short-circuit
                if (left.ScriptObj is ScriptBoolean && ((ScriptBoolean)left.ScriptObj).ToPrimitiveBoolean()) {
                    // A true left side makes skipOperand pass over the right operand unread, so
                    // 'true || f()' never calls f. left stays true and the loop checks for another
                    // '||'.
                    skipOperand(false);
                    continue;
                }

                Internal.Token right = logicalAnd();
                ensureDefinedIfTokenIsIdentifier(right);

                // Both sides must be booleans; any other type is an error naming both type names.
                if (left.ScriptObj is ScriptBoolean && right.ScriptObj is ScriptBoolean) {
                    left = new Internal.Token(
                        new ScriptBoolean(((ScriptBoolean)left.ScriptObj).ToPrimitiveBoolean() || ((ScriptBoolean)right.ScriptObj).ToPrimitiveBoolean()),
                        Internal.TokenTypeEnum.EvaluatedExpression);

                    updateTokenStringAndPosition(ref left, firstTokenInOp, right);

                } else {
                    throw new ScriptEvaluatorException("Operator '||' cannot be applied to operands of type '" + left.ScriptObj.TypeName + "' and '" + right.ScriptObj.TypeName + "'", operatorToken.Position, _parser.IdentifyScriptPosition(operatorToken.Position));
                }
            }

            return left;
        }

        /// <summary>
        /// Passes over tokens without evaluating them. It stops only at nesting level 0, on the
        /// next '||' (and on '&amp;&amp;' when toNextAnd is set), a closing ')' or ']', a ',', or
        /// the end of the statement. For 'true || f(a, b) &amp;&amp; c;' the skip passes f, its
        /// arguments and '&amp;&amp; c', and stops on ';'.
        /// </summary>
        void skipOperand(bool toNextAnd) {
            // pass over an operand without evaluating it, up to the next || (or &&) or the end of the enclosing expression
            int level = 0;
            while (!_token.IsEndOfStatement && !_token.IsEndOfScript && (level > 0 || _token.TokenType != Internal.TokenTypeEnum.Operator
                    || !((toNextAnd && _token.TokenString == "&&") || _token.TokenString == "||" || _token.TokenString == ")" || _token.TokenString == "]" || _token.TokenString == ","))) {
                // Parentheses and brackets raise the level, so a ',' or '||' inside call arguments
                // does not end the skip early.
                if (_token.TokenType == Internal.TokenTypeEnum.Operator && (_token.TokenString == "(" || _token.TokenString == "["))
                    level++;
                else if (_token.TokenType == Internal.TokenTypeEnum.Operator && (_token.TokenString == ")" || _token.TokenString == "]"))
                    level--;
                GetToken();
            }
        }

        /// <summary>
        /// Left-associative '&amp;&amp;' over bitwiseInclusiveOr operands; both operands must be
        /// booleans.
        /// </summary>
        Internal.Token logicalAnd() {
            Internal.Token left = bitwiseInclusiveOr();

            while (_token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == "&&") {

                Internal.Token operatorToken = _token;
                Internal.Token firstTokenInOp = left;
                ensureDefinedIfTokenIsIdentifier(left);


                // The left side is type-checked before the right side is read, so a non-boolean
                // left side fails even when the right side would have been skipped.
                if (left.ScriptObj is ScriptBoolean) {
                    // short-circuit
                    if (!((ScriptBoolean)left.ScriptObj).ToPrimitiveBoolean()) {
                        // A false left side makes every remaining '&&' operand in this chain be
                        // skipped. break leaves left false, and a following '||' is still handled
                        // by logicalOr, so 'false && g() || true' is true without calling g.
                        while (_token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == "&&") {
                            GetToken();
                            skipOperand(true);
                        }

                        break;
                    }
                } else {
                    throw new ScriptEvaluatorException("Operator '&&' cannot be applied to operands of type '" + left.ScriptObj.TypeName + "'", operatorToken.Position, _parser.IdentifyScriptPosition(operatorToken.Position));
                }

                GetToken();

                Internal.Token right = bitwiseInclusiveOr();
                ensureDefinedIfTokenIsIdentifier(right);

                // Right operand evaluated: the result is their logical AND, with its text spanning
                // both operands.
                if (left.ScriptObj is ScriptBoolean && right.ScriptObj is ScriptBoolean) {
                    left = new Internal.Token(
                        new ScriptBoolean(((ScriptBoolean)left.ScriptObj).ToPrimitiveBoolean() && ((ScriptBoolean)right.ScriptObj).ToPrimitiveBoolean()),
                        Internal.TokenTypeEnum.EvaluatedExpression);

                    updateTokenStringAndPosition(ref left, firstTokenInOp, right);

                } else {
                    throw new ScriptEvaluatorException("Operator '&&' cannot be applied to operands of type '" + left.ScriptObj.TypeName + "' and '" + right.ScriptObj.TypeName + "'", operatorToken.Position, _parser.IdentifyScriptPosition(operatorToken.Position));
                }
            }

            return left;
        }

        /// <summary>
        /// Bitwise OR on numbers: each operand is converted with ToPrimitiveInt32 before the C#
        /// '|', so 6 | 3 gives 7.
        /// </summary>
        Internal.Token bitwiseInclusiveOr() {
            Internal.Token left = bitwiseExclusiveOr();

            while (_token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == "|") {
                ensureDefinedIfTokenIsIdentifier(left);

                Internal.Token operatorToken = _token;
                Internal.Token firstTokenInOp = left;
                GetToken();

                Internal.Token right = bitwiseExclusiveOr();
                ensureDefinedIfTokenIsIdentifier(right);

                // Any non-number operand, null included, is rejected.
                if (left.ScriptObj is ScriptNumber && right.ScriptObj is ScriptNumber) {
                    left = new Internal.Token(
                        new ScriptNumber(((ScriptNumber)left.ScriptObj).ToPrimitiveInt32() | ((ScriptNumber)right.ScriptObj).ToPrimitiveInt32()),
                        Internal.TokenTypeEnum.EvaluatedExpression);

                    updateTokenStringAndPosition(ref left, firstTokenInOp, right);

                } else {
                    throw new ScriptEvaluatorException("Operator '|' cannot be applied to operands of type '" + left.ScriptObj.TypeName + "' and '" + right.ScriptObj.TypeName + "'", operatorToken.Position, _parser.IdentifyScriptPosition(operatorToken.Position));
                }
            }

            return left;
        }

        /// <summary>
        /// Bitwise XOR on numbers converted to Int32, so 6 ^ 3 gives 5.
        /// </summary>
        Internal.Token bitwiseExclusiveOr() {
            Internal.Token left = bitwiseAnd();

            while (_token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == "^") {
                ensureDefinedIfTokenIsIdentifier(left);

                Internal.Token operatorToken = _token;
                Internal.Token firstTokenInOp = left;
                GetToken();

                Internal.Token right = bitwiseAnd();
                ensureDefinedIfTokenIsIdentifier(right);

                if (left.ScriptObj is ScriptNumber && right.ScriptObj is ScriptNumber) {
                    left = new Internal.Token(
                        new ScriptNumber(((ScriptNumber)left.ScriptObj).ToPrimitiveInt32() ^ ((ScriptNumber)right.ScriptObj).ToPrimitiveInt32()),
                        Internal.TokenTypeEnum.EvaluatedExpression);

                    updateTokenStringAndPosition(ref left, firstTokenInOp, right);

                } else {
                    throw new ScriptEvaluatorException("Operator '^' cannot be applied to operands of type '" + left.ScriptObj.TypeName + "' and '" + right.ScriptObj.TypeName + "'", operatorToken.Position, _parser.IdentifyScriptPosition(operatorToken.Position));
                }
            }

            return left;
        }

        /// <summary>
        /// Bitwise AND on numbers converted to Int32, so 6 &amp; 3 gives 2. It sits just above
        /// equality in the chain, so 'a &amp; b == c' reads as 'a &amp; (b == c)'.
        /// </summary>
        Internal.Token bitwiseAnd() {
            Internal.Token left = equality();

            while (_token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == "&") {
                ensureDefinedIfTokenIsIdentifier(left);

                Internal.Token operatorToken = _token;
                Internal.Token firstTokenInOp = left;
                GetToken();

                Internal.Token right = equality();
                ensureDefinedIfTokenIsIdentifier(right);

                if (left.ScriptObj is ScriptNumber && right.ScriptObj is ScriptNumber) {
                    left = new Internal.Token(
                        new ScriptNumber(((ScriptNumber)left.ScriptObj).ToPrimitiveInt32() & ((ScriptNumber)right.ScriptObj).ToPrimitiveInt32()),
                        Internal.TokenTypeEnum.EvaluatedExpression);

                    updateTokenStringAndPosition(ref left, firstTokenInOp, right);

                } else {
                    throw new ScriptEvaluatorException("Operator '&' cannot be applied to operands of type '" + left.ScriptObj.TypeName + "' and '" + right.ScriptObj.TypeName + "'", operatorToken.Position, _parser.IdentifyScriptPosition(operatorToken.Position));
                }
            }

            return left;
        }

        /// <summary>
        /// Left-associative '==' and '!=', so '7 != 2 == 1' first forms the boolean from '7 != 2'
        /// and then compares that boolean with 1.
        /// </summary>
        Internal.Token equality() {
            Internal.Token left = relational();

            while (_token.TokenType == Internal.TokenTypeEnum.Operator && (_token.TokenString == "==" || _token.TokenString == "!=")) {
                ensureDefinedIfTokenIsIdentifier(left);

                Internal.Token firstTokenInOp = left;
                Internal.Token operatorToken = _token;
                GetToken();

                Internal.Token right = relational();
                ensureDefinedIfTokenIsIdentifier(right);
                // Numbers are compared as doubles and booleans by value. Any other pairing falls
                // back to comparing ToPrimitiveString text.
                if (operatorToken.TokenString == "==") {
                    // With a null on either side, '==' is true only when both sides are null.
                    if (left.IsNull || right.IsNull) {
                        left = new Internal.Token(new ScriptBoolean(left.IsNull && right.IsNull), Internal.TokenTypeEnum.EvaluatedExpression);

                    } else if (left.ScriptObj is ScriptBoolean && right.ScriptObj is ScriptBoolean) {
                        left = new Internal.Token(
                            new ScriptBoolean(((ScriptBoolean)left.ScriptObj).ToPrimitiveBoolean() == ((ScriptBoolean)right.ScriptObj).ToPrimitiveBoolean()),
                            Internal.TokenTypeEnum.EvaluatedExpression);

                    } else if (left.ScriptObj is ScriptNumber && right.ScriptObj is ScriptNumber) {
                        left = new Internal.Token(
                            new ScriptBoolean(((ScriptNumber)left.ScriptObj).ToPrimitiveDouble() == ((ScriptNumber)right.ScriptObj).ToPrimitiveDouble()),
                            Internal.TokenTypeEnum.EvaluatedExpression);

                    } else {
                        // Mixed or other types, such as the boolean against 1 in the example
                        // above, are compared by their string forms.
                        left = new Internal.Token(
                            new ScriptBoolean(left.ScriptObj.ToPrimitiveString() == right.ScriptObj.ToPrimitiveString()),
                            Internal.TokenTypeEnum.EvaluatedExpression);
                    }

                } else {
                    if (left.IsNull || right.IsNull) {
                        // With a null on either side, '!=' is false only when both sides are null.
                        left = new Internal.Token(new ScriptBoolean(!left.IsNull || !right.IsNull), Internal.TokenTypeEnum.EvaluatedExpression);

                    } else if (left.ScriptObj is ScriptBoolean && right.ScriptObj is ScriptBoolean) {
                        left = new Internal.Token(
                            new ScriptBoolean(((ScriptBoolean)left.ScriptObj).ToPrimitiveBoolean() != ((ScriptBoolean)right.ScriptObj).ToPrimitiveBoolean()),
                            Internal.TokenTypeEnum.EvaluatedExpression);

                    } else if (left.ScriptObj is ScriptNumber && right.ScriptObj is ScriptNumber) {
                        left = new Internal.Token(
                            new ScriptBoolean(((ScriptNumber)left.ScriptObj).ToPrimitiveDouble() != ((ScriptNumber)right.ScriptObj).ToPrimitiveDouble()),
                            Internal.TokenTypeEnum.EvaluatedExpression);

                    } else {
                        left = new Internal.Token(
                            new ScriptBoolean(left.ScriptObj.ToPrimitiveString() != right.ScriptObj.ToPrimitiveString()),
                            Internal.TokenTypeEnum.EvaluatedExpression);
                    }
                }

                // The comparison token's text and position are widened from the left operand
                // through the right one.
                updateTokenStringAndPosition(ref left, firstTokenInOp, right);
            }

            return left;
        }

        /// <summary>
        /// '&lt;', '&gt;', '&lt;=' and '&gt;=' require two operands of the same type, which must be
        /// a number, a date-time or a string. The comparison uses that type's own operator; null or
        /// mixed operands throw.
        /// </summary>
        Internal.Token relational() {
            Internal.Token left = bitwiseShift();

            while (_token.TokenType == Internal.TokenTypeEnum.Operator && (_token.TokenString == "<" || _token.TokenString == ">" || _token.TokenString == "<=" || _token.TokenString == ">=")) {
                ensureDefinedIfTokenIsIdentifier(left);

                Internal.Token firstTokenInOp = left;
                Internal.Token operatorToken = _token;
                GetToken();

                Internal.Token right = bitwiseShift();
                ensureDefinedIfTokenIsIdentifier(right);

                // Types are compared exactly, so a subclass of one of the three types would not
                // match.
                Type leftType = (left.ScriptObj == null) ? null : left.ScriptObj.GetType();
                Type rightType = (right.ScriptObj == null) ? null : right.ScriptObj.GetType();

                if (leftType == null || rightType == null || leftType != rightType ||
                    (leftType != typeof(ScriptNumber) && leftType != typeof(ScriptDateTime) && leftType != typeof(ScriptString)) ||
                    (rightType != typeof(ScriptNumber) && rightType != typeof(ScriptDateTime) && rightType != typeof(ScriptString))) {
                    throw new ScriptEvaluatorException("Operator '" + operatorToken + "' cannot be applied to operands of type '" + ((left.ScriptObj != null) ? left.ScriptObj.TypeName : "<null>") + "' and '" + ((right.ScriptObj != null) ? right.ScriptObj.TypeName : "<null>") + "'", operatorToken.Position, _parser.IdentifyScriptPosition(operatorToken.Position));
                }

                if (operatorToken.TokenString == "<") {
                    if (leftType == typeof(ScriptNumber))
                        left = new Internal.Token(((ScriptNumber)left.ScriptObj) < ((ScriptNumber)right.ScriptObj), Internal.TokenTypeEnum.EvaluatedExpression);
                    else if (leftType == typeof(ScriptDateTime))
                        left = new Internal.Token(((ScriptDateTime)left.ScriptObj) < ((ScriptDateTime)right.ScriptObj), Internal.TokenTypeEnum.EvaluatedExpression);
                    else if (leftType == typeof(ScriptString))
                        left = new Internal.Token(((ScriptString)left.ScriptObj) < ((ScriptString)right.ScriptObj), Internal.TokenTypeEnum.EvaluatedExpression);

                } else if (operatorToken.TokenString == ">") {
                    if (leftType == typeof(ScriptNumber))
                        left = new Internal.Token(((ScriptNumber)left.ScriptObj) > ((ScriptNumber)right.ScriptObj), Internal.TokenTypeEnum.EvaluatedExpression);
                    else if (leftType == typeof(ScriptDateTime))
                        left = new Internal.Token(((ScriptDateTime)left.ScriptObj) > ((ScriptDateTime)right.ScriptObj), Internal.TokenTypeEnum.EvaluatedExpression);
                    else if (leftType == typeof(ScriptString))
                        left = new Internal.Token(((ScriptString)left.ScriptObj) > ((ScriptString)right.ScriptObj), Internal.TokenTypeEnum.EvaluatedExpression);

                } else if (operatorToken.TokenString == "<=") {
                    if (leftType == typeof(ScriptNumber))
                        left = new Internal.Token(((ScriptNumber)left.ScriptObj) <= ((ScriptNumber)right.ScriptObj), Internal.TokenTypeEnum.EvaluatedExpression);
                    else if (leftType == typeof(ScriptDateTime))
                        left = new Internal.Token(((ScriptDateTime)left.ScriptObj) <= ((ScriptDateTime)right.ScriptObj), Internal.TokenTypeEnum.EvaluatedExpression);
                    else if (leftType == typeof(ScriptString))
                        left = new Internal.Token(((ScriptString)left.ScriptObj) <= ((ScriptString)right.ScriptObj), Internal.TokenTypeEnum.EvaluatedExpression);

                } else if (operatorToken.TokenString == ">=") {
                    if (leftType == typeof(ScriptNumber))
                        left = new Internal.Token(((ScriptNumber)left.ScriptObj) >= ((ScriptNumber)right.ScriptObj), Internal.TokenTypeEnum.EvaluatedExpression);
                    else if (leftType == typeof(ScriptDateTime))
                        left = new Internal.Token(((ScriptDateTime)left.ScriptObj) >= ((ScriptDateTime)right.ScriptObj), Internal.TokenTypeEnum.EvaluatedExpression);
                    else if (leftType == typeof(ScriptString))
                        left = new Internal.Token(((ScriptString)left.ScriptObj) >= ((ScriptString)right.ScriptObj), Internal.TokenTypeEnum.EvaluatedExpression);
                }

                updateTokenStringAndPosition(ref left, firstTokenInOp, right);
            }

            return left;
        }

        /// <summary>
        /// Both the value and the shift count are converted to Int32. '1 &lt;&lt; 2' gives 4 and
        /// '-8 &gt;&gt; 1' gives -4, since C# '&gt;&gt;' on int keeps the sign. C# also masks the
        /// count to its low five bits, so a count of 33 shifts by 1.
        /// </summary>
        Internal.Token bitwiseShift() {
            Internal.Token left = additive();

            while (_token.TokenType == Internal.TokenTypeEnum.Operator && (_token.TokenString == "<<" || _token.TokenString == ">>")) {
                ensureDefinedIfTokenIsIdentifier(left);


                Internal.Token firstTokenInOp = left;
                Internal.Token operatorToken = _token;
                GetToken();

                Internal.Token right = additive();
                ensureDefinedIfTokenIsIdentifier(right);

                if (left.ScriptObj is ScriptNumber && right.ScriptObj is ScriptNumber) {
                    if (operatorToken.TokenString == ">>") {
                        left = new Internal.Token(new ScriptNumber(((ScriptNumber)left.ScriptObj).ToPrimitiveInt32() >> ((ScriptNumber)right.ScriptObj).ToPrimitiveInt32()), Internal.TokenTypeEnum.EvaluatedExpression);
                    } else {
                        left = new Internal.Token(new ScriptNumber(((ScriptNumber)left.ScriptObj).ToPrimitiveInt32() << ((ScriptNumber)right.ScriptObj).ToPrimitiveInt32()), Internal.TokenTypeEnum.EvaluatedExpression);
                    }

                    updateTokenStringAndPosition(ref left, firstTokenInOp, right);

                } else {
                    throw new ScriptEvaluatorException("Operator '" + operatorToken.TokenString + "' cannot be applied to operands of type '" + left.ScriptObj.TypeName + "' and '" + right.ScriptObj.TypeName + "'", operatorToken.Position, _parser.IdentifyScriptPosition(operatorToken.Position));
                }
            }

            return left;
        }

        /// <summary>
        /// Left-associative '+' and '-'. Their meaning depends on the operand types: concatenation,
        /// double arithmetic, or date and time-span arithmetic.
        /// </summary>
        Internal.Token additive() {
            Internal.Token left = multiplicative();

            while (_token.TokenType == Internal.TokenTypeEnum.Operator && (_token.TokenString == "+" || _token.TokenString == "-")) {
                ensureDefinedIfTokenIsIdentifier(left);

                Internal.Token firstTokenInOp = left;
                Internal.Token operatorToken = _token;
                GetToken();

                Internal.Token right = multiplicative();
                ensureDefinedIfTokenIsIdentifier(right);

                if (operatorToken.TokenString == "+") {
                    // A string or array on either side turns '+' into concatenation of the
                    // operands' ToPrimitiveString forms. Because this check comes before the
                    // numeric one, '"a" + 1' concatenates, and in the test script 'x=a+2' with
                    // array a yields a string.
                    if (left.ScriptObj is ScriptString || right.ScriptObj is ScriptString || left.ScriptObj is IScriptArray || right.ScriptObj is IScriptArray) {
                        left = new Internal.Token(new ScriptString(left.ScriptObj.ToPrimitiveString() + right.ScriptObj.ToPrimitiveString()), Internal.TokenTypeEnum.EvaluatedExpression);

                    } else if (left.ScriptObj is ScriptNumber && right.ScriptObj is ScriptNumber) {
                        // Two numbers are added as doubles.
                        left = new Internal.Token(new ScriptNumber(((ScriptNumber)left.ScriptObj).ToPrimitiveDouble() + ((ScriptNumber)right.ScriptObj).ToPrimitiveDouble()), Internal.TokenTypeEnum.EvaluatedExpression);

                    } else if (left.ScriptObj is ScriptDateTime && right.ScriptObj is ScriptTimeSpan) {
                        // A date plus a span moves the date. A span plus a date is not accepted,
                        // because operand order matters here.
                        DateTime l = (DateTime)((ScriptDateTime)left.ScriptObj).ToPrimitiveObject();
                        TimeSpan r = (TimeSpan)((ScriptTimeSpan)right.ScriptObj).ToPrimitiveObject();
                        left = new Internal.Token(new ScriptDateTime(l + r), Internal.TokenTypeEnum.EvaluatedExpression);

                    } else if (left.ScriptObj is ScriptTimeSpan && right.ScriptObj is ScriptTimeSpan) {
                        // Two spans add to a longer span.
                        TimeSpan l = (TimeSpan)((ScriptTimeSpan)left.ScriptObj).ToPrimitiveObject();
                        TimeSpan r = (TimeSpan)((ScriptTimeSpan)right.ScriptObj).ToPrimitiveObject();
                        left = new Internal.Token(new ScriptTimeSpan(l + r), Internal.TokenTypeEnum.EvaluatedExpression);

                    } else {
                        throw new ScriptEvaluatorException("The '+' operator can not be used on type '" + _token.TokenType + "' and '" + right.TokenType + "'", operatorToken.Position, _parser.IdentifyScriptPosition(operatorToken.Position));
                    }

                } else {
                    if (left.ScriptObj is ScriptNumber && right.ScriptObj is ScriptNumber) {
                        // Two numbers are subtracted as doubles.
                        left = new Internal.Token(new ScriptNumber(((ScriptNumber)left.ScriptObj).ToPrimitiveDouble() - ((ScriptNumber)right.ScriptObj).ToPrimitiveDouble()), Internal.TokenTypeEnum.EvaluatedExpression);

                    } else if (left.ScriptObj is ScriptDateTime && right.ScriptObj is ScriptDateTime) {
                        // A date minus a date gives the span between them, negative when the right
                        // date is later.
                        DateTime l = (DateTime)((ScriptDateTime)left.ScriptObj).ToPrimitiveObject();
                        DateTime r = (DateTime)((ScriptDateTime)right.ScriptObj).ToPrimitiveObject();
                        left = new Internal.Token(new ScriptTimeSpan(l - r), Internal.TokenTypeEnum.EvaluatedExpression);

                    } else if (left.ScriptObj is ScriptDateTime && right.ScriptObj is ScriptTimeSpan) {
                        // A date minus a span moves the date back.
                        DateTime l = (DateTime)((ScriptDateTime)left.ScriptObj).ToPrimitiveObject();
                        TimeSpan r = (TimeSpan)((ScriptTimeSpan)right.ScriptObj).ToPrimitiveObject();
                        left = new Internal.Token(new ScriptDateTime(l - r), Internal.TokenTypeEnum.EvaluatedExpression);

                    } else if (left.ScriptObj is ScriptTimeSpan && right.ScriptObj is ScriptTimeSpan) {
                        TimeSpan l = (TimeSpan)((ScriptTimeSpan)left.ScriptObj).ToPrimitiveObject();
                        TimeSpan r = (TimeSpan)((ScriptTimeSpan)right.ScriptObj).ToPrimitiveObject();
                        left = new Internal.Token(new ScriptTimeSpan(l - r), Internal.TokenTypeEnum.EvaluatedExpression);

                    } else {
                        throw new ScriptEvaluatorException("The '-' operator can not be used on type '" + _token.TokenType + "' and '" + right.TokenType + "'", operatorToken.Position, _parser.IdentifyScriptPosition(operatorToken.Position));
                    }
                }

                updateTokenStringAndPosition(ref left, firstTokenInOp, right);
            }

            return left;
        }

        /// <summary>
        /// '*', '/' and '%' on numbers only, in double arithmetic. Division by zero gives infinity
        /// or NaN instead of throwing, and '%' keeps the dividend's sign, so -7 % 3 is -1.
        /// </summary>
        Internal.Token multiplicative() {
            Internal.Token left = factor();

            while (_token.TokenType == Internal.TokenTypeEnum.Operator && (_token.TokenString == "*" || _token.TokenString == "/" || _token.TokenString == "%")) {
                ensureDefinedIfTokenIsIdentifier(left);

                Internal.Token op = _token;
                GetToken();

                Internal.Token right = factor();
                // Assigned after the right operand is read, but it still holds the left operand,
                // so the result's text starts at the left operand.
                Internal.Token firstTokenInOp = left;

                ensureDefinedIfTokenIsIdentifier(right);

                if (!(left.ScriptObj is ScriptNumber) || !(right.ScriptObj is ScriptNumber)) {
                    throw new ScriptEvaluatorException("Operator '" + op + "' cannot be applied to operands of type '" + left.ScriptObj.TypeName + "' and '" + right.ScriptObj.TypeName + "'", op.Position, _parser.IdentifyScriptPosition(op.Position));
                }

                switch (op.TokenString) {
                    case "*":
                        left = new Internal.Token(new ScriptNumber(((ScriptNumber)left.ScriptObj).ToPrimitiveDouble() * ((ScriptNumber)right.ScriptObj).ToPrimitiveDouble()), Internal.TokenTypeEnum.EvaluatedExpression);
                        break;
                    case "/":
                        left = new Internal.Token(new ScriptNumber(((ScriptNumber)left.ScriptObj).ToPrimitiveDouble() / ((ScriptNumber)right.ScriptObj).ToPrimitiveDouble()), Internal.TokenTypeEnum.EvaluatedExpression);
                        break;
                    case "%":
                        left = new Internal.Token(new ScriptNumber(((ScriptNumber)left.ScriptObj).ToPrimitiveDouble() % ((ScriptNumber)right.ScriptObj).ToPrimitiveDouble()), Internal.TokenTypeEnum.EvaluatedExpression);
                        break;
                }

                updateTokenStringAndPosition(ref left, firstTokenInOp, right);
            }

            return left;
        }

        /// <summary>
        /// Handles prefix '-' and '!', then either a parenthesised expression or, through
        /// postIncrementDecrement, the rest of the chain. Each prefix flips its flag, so an even
        /// count of either prefix cancels out. Negation is applied before logical not, whatever
        /// their order in the text.
        /// </summary>
        Internal.Token factor() {
            bool minus = false;
            bool not = false;

            // Kept so that error positions and the result text start at the first prefix operator,
            // not at the operand.
            Internal.Token firstTokenInOperation = _token;

            while (_token.TokenType == Internal.TokenTypeEnum.Operator && (_token.TokenString == "-" || _token.TokenString == "!")) {
                if (_token.TokenString == "-") {
                    minus = !minus;
                } else {
                    not = !not;
                }

                GetToken();
            }

            Internal.Token result;
            if (_token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == "(") {
                Internal.Token beginningParen = _token;
                GetToken();
                // Inside parentheses logicalOr is used, so an assignment is not accepted there; a
                // '=' leads to the 'missing ).' error below.
                result = logicalOr();
                // The text is widened from '(' through the ')' that _token is on, so '( 7 + 2 )'
                // becomes the operand's text.
                updateTokenStringAndPosition(ref result, beginningParen, _token);

                if (!_token.IsEndOfScript && _token.TokenString == ")") {
                    GetToken(); // pass right paren;
                } else {
                    throw new ScriptEvaluatorException("missing ).", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                }

            } else {
                result = postIncrementDecrement();
            }

            if (minus) {
                ensureDefinedIfTokenIsIdentifier(result);
                if (!(result.ScriptObj is ScriptNumber))
                    throw new ScriptEvaluatorException("Operator '-' cannot be applied to an operand of type '" + result.TokenType + "'", firstTokenInOperation.Position, _parser.IdentifyScriptPosition(firstTokenInOperation.Position));

                // For '-(3)' this gives -3, with text '-(3)'.
                Internal.Token negated = new Internal.Token(new ScriptNumber(-((ScriptNumber)result.ScriptObj).ToPrimitiveDouble()), Internal.TokenTypeEnum.EvaluatedExpression);
                updateTokenStringAndPosition(ref negated, firstTokenInOperation, result);
                result = negated;
            }

            if (not) {
                ensureDefinedIfTokenIsIdentifier(result);
                if (!(result.ScriptObj is ScriptBoolean))
                    throw new ScriptEvaluatorException("Operator '!' cannot be applied to an operand of type '" + result.TokenType + "'", firstTokenInOperation.Position, _parser.IdentifyScriptPosition(firstTokenInOperation.Position));

                // The boolean is inverted, and the text still starts at the first prefix.
                Internal.Token inverted = new Internal.Token(new ScriptBoolean(!((ScriptBoolean)result.ScriptObj).ToPrimitiveBoolean()), Internal.TokenTypeEnum.EvaluatedExpression);
                updateTokenStringAndPosition(ref inverted, firstTokenInOperation, result);
                result = inverted;
            }

            return result;
        }

        /// <summary>
        /// Applies a trailing '++' or '--' to a named variable or an 'owner.member' target. It
        /// stores the changed value and returns the value from before the change, with text
        /// spanning the operand and the operator. With x at 4, 'x++' yields 4 and stores 5.
        /// </summary>
        Internal.Token postIncrementDecrement() {
            Internal.Token beforeTokenName = _token;

            Internal.Token result = objectMemberAndArrayMember();

            if (_token.TokenType == Internal.TokenTypeEnum.Operator) {
                if (_token.TokenString == "++" || _token.TokenString == "--") {
                    ensureDefinedIfTokenIsIdentifier(result);

                    // Only named targets can change; a literal or a computed value followed by
                    // '++' is rejected.
                    if (result.IdentifierName == null) {
                        throw new ScriptEvaluatorException("lvalue must be a variable for assignment.", result.Position, _parser.IdentifyScriptPosition(result.Position));
                    }

                    Internal.Token assignNewValueTo = result;
                    Internal.Token beforeToken = result;

                    ScriptObjectInvokeResult invokeResult;
                    IScriptObject parentObj;
                    // A dotted target arrives with the owner object in ScriptObj. The current
                    // property value is fetched into parentObj and becomes the value that is
                    // checked and returned.
                    if (assignNewValueTo.TokenString.Contains(".")) {
                        invokeResult = assignNewValueTo.ScriptObj.GetProperty(assignNewValueTo.IdentifierName, out parentObj);
                        if (invokeResult == ScriptObjectInvokeResult.Success) {
                            beforeToken.ScriptObj = parentObj;
                            _scriptObjectSponsorManager.Register(beforeToken.ScriptObj);
                        } else {
                            throw new ScriptEvaluatorException(invokeResult, beforeTokenName.TokenString, result.IdentifierName, beforeTokenName.Position, _parser.IdentifyScriptPosition(beforeTokenName.Position));
                        }
                        result = beforeToken;
                    }

                    // Only numbers can be incremented or decremented.
                    if (!(result.ScriptObj is ScriptNumber)) {
                        throw new ScriptEvaluatorException("Operator '" + _token.TokenString + "' cannot be applied to operands of type '" + result.ScriptObj.TypeName + "'.", result.Position, _parser.IdentifyScriptPosition(result.Position));
                    }


                    // The new value is computed in double arithmetic; assignNewValueTo keeps the
                    // target for the write-back below.
                    if (_token.TokenString == "++") {
                        result = new Internal.Token(new ScriptNumber(((ScriptNumber)result.ScriptObj).ToPrimitiveDouble() + 1), Internal.TokenTypeEnum.EvaluatedExpression);
                    } else {
                        result = new Internal.Token(new ScriptNumber(((ScriptNumber)result.ScriptObj).ToPrimitiveDouble() - 1), Internal.TokenTypeEnum.EvaluatedExpression);
                    }

                    // beforeToken, which holds the old value, gets text covering the operand and
                    // the '++' or '--' that _token is on.
                    updateTokenStringAndPosition(ref beforeToken, assignNewValueTo, _token);
                    beforeToken.TokenType = Internal.TokenTypeEnum.EvaluatedExpression;

                    if (assignNewValueTo.TokenString.Contains(".")) {
                        // Dotted targets are written back through the owner's SetProperty.
                        invokeResult = assignNewValueTo.ScriptObj.SetProperty(assignNewValueTo.IdentifierName, result.ScriptObj);
                        if (invokeResult != ScriptObjectInvokeResult.Success) {
                            throw new ScriptEvaluatorException(invokeResult, beforeTokenName.TokenString, assignNewValueTo.IdentifierName, beforeTokenName.Position, _parser.IdentifyScriptPosition(beforeTokenName.Position));
                        }
                    } else {
                        result.IdentifierName = assignNewValueTo.IdentifierName;
                        // Plain variables are overwritten in the shared collection.
                        _variables[assignNewValueTo.IdentifierName] = result.ScriptObj;
                    }

                    result = beforeToken;

                    GetToken(); // skip over ++ or --
                }
            }

            return result;
        }

        /// <summary>
        /// Walks a chain of '.member', '.method(args)' and '[index]' suffixes from left to right.
        /// Each step replaces firstToken's object with the step's result and widens its text, as in
        /// the sample chain below.
        /// </summary>
        Internal.Token objectMemberAndArrayMember() {
            // a.b("1",2).c.d[0][2].e.f(12).g;

            Internal.Token firstToken = newKeyword();

            while (_token.TokenType == Internal.TokenTypeEnum.Operator && (_token.TokenString == "." || _token.TokenString == "[")) {
                if (_token.TokenString == ".") {

                    Internal.Token beforeToken = firstToken;
                    // Moves onto the member name; the following read then reveals whether a call,
                    // an assignment or a property read is intended.
                    GetToken();

                    Internal.Token secondToken = _token;
                    GetToken();

                    // An unresolved member name followed by '(' is a method call;
                    // getFunctionParameters leaves _token on the call's ')'.
                    if (secondToken.TokenType == Internal.TokenTypeEnum.Unknown && _token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == "(") { // go to an object's function

                        IScriptObject[] parameters = getFunctionParameters();

                        // No object on the left means the name before the dot is not a variable
                        // value, so it is looked up as a registered type and a public static
                        // method is called, as in 'Math.Abs(-5)'.
                        if (firstToken.ScriptObj == null) {
                            if (_objectInfos.Contains(firstToken.IdentifierName)) {
                                ScriptObjectTypeInfo objInfo = _objectInfos[firstToken.IdentifierName];

                                Type type = objInfo.Assembly.GetType(objInfo.FullTypeName);
                                // The method name is matched ignoring case, and an overload is
                                // chosen for the given script-object arguments.
                                MethodInfo method = ScriptObject.GetMethodInfo(type, secondToken.IdentifierName, BindingFlags.IgnoreCase | BindingFlags.Static | BindingFlags.Public, parameters);
                                if (method == null) {
                                    // Used only to choose the error: a member with this name
                                    // exists but no overload matched the arguments, or no such
                                    // member exists at all.
                                    MethodInfo methodPossibilities = type.GetMethod(secondToken.IdentifierName);
                                    if (methodPossibilities == null) {
                                        throw new ScriptEvaluatorException(ScriptObjectInvokeResult.UndefinedMember, firstToken.IdentifierName, secondToken.IdentifierName, firstToken.Position, _parser.IdentifyScriptPosition(firstToken.Position));
                                    } else {
                                        throw new ScriptEvaluatorException(ScriptObjectInvokeResult.WrongNumberOfArguments, firstToken.IdentifierName, secondToken.IdentifierName, parameters, firstToken.Position, _parser.IdentifyScriptPosition(firstToken.Position));
                                    }
                                }

                                // Before a static method is invoked with a null target, it must
                                // return void or a script object and carry
                                // ScriptObjectMethodAttribute.
                                if (method.ReturnType != typeof(void) && !typeof(IScriptObject).IsAssignableFrom(method.ReturnType)) {
                                    throw new ScriptEvaluatorException(ScriptObjectInvokeResult.InvalidType, firstToken.IdentifierName, secondToken.IdentifierName, firstToken.Position, _parser.IdentifyScriptPosition(firstToken.Position));
                                }

                                if (method.GetCustomAttributes(typeof(ScriptObjectMethodAttribute), false).Length == 0) {
                                    throw new ScriptEvaluatorException(ScriptObjectInvokeResult.MissingScriptMethodAttribute, firstToken.IdentifierName, secondToken.IdentifierName, firstToken.Position, _parser.IdentifyScriptPosition(firstToken.Position));
                                }

                                firstToken.ScriptObj = (IScriptObject)method.Invoke(null, parameters);
                                _scriptObjectSponsorManager.Register(firstToken.ScriptObj);

                            } else {
                                throw new ScriptEvaluatorException(string.Format("'{0}' is not defined.", firstToken.IdentifierName), firstToken.Position, _parser.IdentifyScriptPosition(firstToken.Position));
                            }

                        } else {
                            IScriptObject methodResult;
                            // Instance call: the object itself resolves the method by name and
                            // arguments and reports failure through the result code.
                            ScriptObjectInvokeResult result = firstToken.ScriptObj.InvokeMethod(secondToken.TokenString, parameters, out methodResult);
                            if (result == ScriptObjectInvokeResult.Success) {
                                firstToken.ScriptObj = methodResult;
                                _scriptObjectSponsorManager.Register(firstToken.ScriptObj);
                            } else {
                                throw new ScriptEvaluatorException(result, firstToken.TokenString, secondToken.TokenString, parameters, secondToken.Position, _parser.IdentifyScriptPosition(secondToken.Position));
                            }
                        }

                        // The text now spans from the start of the chain through ')'. _token is
                        // still on ')' and is skipped next.
                        updateTokenStringAndPosition(ref firstToken, beforeToken, _token);
                        firstToken.TokenType = Internal.TokenTypeEnum.EvaluatedExpression;

                        GetToken(); // skip over right )

                    } else if (secondToken.TokenType == Internal.TokenTypeEnum.Unknown && _token.TokenType == Internal.TokenTypeEnum.Operator && (_token.TokenString == "=" || _token.TokenString == "++" || _token.TokenString == "--")) {
                        // A member directly followed by '=', '++' or '--' is not read. The token
                        // becomes an lvalue named after the member, with the owner object in
                        // ScriptObj, for variableAssignment or postIncrementDecrement to write
                        // through.
                        firstToken = secondToken;
                        firstToken.ScriptObj = beforeToken.ScriptObj;
                        updateTokenStringAndPosition(ref firstToken, beforeToken, secondToken);
                        firstToken.TokenType = Internal.TokenTypeEnum.EvaluatedExpression;

                    } else {   // go to an object's property


                        // Static property read on a registered type, as in 'Math.PI'. The property
                        // must exist, be readable and hold a script object.
                        if (firstToken.ScriptObj == null) {
                            if (_objectInfos.Contains(firstToken.IdentifierName)) {
                                ScriptObjectTypeInfo objInfo = _objectInfos[firstToken.IdentifierName];

                                Type type = objInfo.Assembly.GetType(objInfo.FullTypeName);
                                PropertyInfo prop = type.GetProperty(secondToken.IdentifierName, BindingFlags.IgnoreCase | BindingFlags.Static | BindingFlags.Public);
                                if (prop == null)
                                    throw new ScriptEvaluatorException(ScriptObjectInvokeResult.UndefinedMember, firstToken.IdentifierName, secondToken.IdentifierName, firstToken.Position, _parser.IdentifyScriptPosition(firstToken.Position));
                                if (!prop.CanRead)
                                    throw new ScriptEvaluatorException(ScriptObjectInvokeResult.IsWriteOnly, firstToken.IdentifierName, secondToken.IdentifierName, firstToken.Position, _parser.IdentifyScriptPosition(firstToken.Position));
                                if (!typeof(IScriptObject).IsAssignableFrom(prop.PropertyType))
                                    throw new ScriptEvaluatorException(ScriptObjectInvokeResult.InvalidType, firstToken.IdentifierName, secondToken.IdentifierName, firstToken.Position, _parser.IdentifyScriptPosition(firstToken.Position));

                                firstToken.ScriptObj = (IScriptObject)prop.GetValue(null, null);
                                _scriptObjectSponsorManager.Register(firstToken.ScriptObj);
                                updateTokenStringAndPosition(ref firstToken, beforeToken, secondToken);
                                firstToken.TokenType = Internal.TokenTypeEnum.EvaluatedExpression;
                            } else {
                                throw new ScriptEvaluatorException(string.Format("'{0}' is not defined.", firstToken.IdentifierName), firstToken.Position, _parser.IdentifyScriptPosition(firstToken.Position));
                            }

                        } else {
                            IScriptObject propObj;
                            // Instance property read through the object's own GetProperty.
                            ScriptObjectInvokeResult result = firstToken.ScriptObj.GetProperty(secondToken.IdentifierName, out propObj);
                            if (result != ScriptObjectInvokeResult.Success) {
                                throw new ScriptEvaluatorException(result, firstToken.TokenString, secondToken.TokenString, firstToken.Position, _parser.IdentifyScriptPosition(firstToken.Position));
                            }

                            firstToken.ScriptObj = propObj;
                            _scriptObjectSponsorManager.Register(firstToken.ScriptObj);
                            updateTokenStringAndPosition(ref firstToken, beforeToken, secondToken);
                            // The read value loses its name, so a later '=' or '++' applied to
                            // this token is rejected as not a variable.
                            firstToken.IdentifierName = null;
                            firstToken.TokenType = Internal.TokenTypeEnum.EvaluatedExpression;
                        }
                    }

                } else { // lookup an array element
                    Internal.Token array = firstToken;

                    // Only IScriptArray values can be indexed.
                    if (!(array.ScriptObj is IScriptArray)) {
                        throw new ScriptEvaluatorException(
                            "Cannot apply indexing with [] to an expression of type '" + array.ScriptObj.TypeName + "'",
                            _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                    }

                    GetToken();
                    // The index may be any expression, up to the ']'.
                    Internal.Token index = logicalOr();
                    ensureDefinedIfTokenIsIdentifier(index);

                    if (_token.TokenType != Internal.TokenTypeEnum.Operator || _token.TokenString != "]") {
                        throw new ScriptEvaluatorException("Missing ']' after array index.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                    }
                    Internal.Token rightBracket = _token;

                    GetToken();

                    // The index value is converted to Int32 before the lookup.
                    int indexer = index.ScriptObj.ToPrimitiveInt32();

                    Internal.Token beforeToken = array;
                    IScriptObject resultElement;
                    ScriptObjectInvokeResult result = array.ScriptObj.GetIndexer(indexer, out resultElement);
                    if (result != ScriptObjectInvokeResult.Success) {
                        throw new ScriptEvaluatorException(result, array.TokenString, "get_Item", array.Position, _parser.IdentifyScriptPosition(array.Position));
                    }

                    // The element token remembers its parent array and index, so
                    // variableAssignment can write back through it, as in 'a[1]=4'.
                    array = new Internal.Token((IScriptArray)array.ScriptObj, indexer, resultElement, Internal.TokenTypeEnum.EvaluatedExpression);

                    // The text spans from the array expression through the ']'.
                    updateTokenStringAndPosition(ref array, beforeToken, rightBracket);

                    firstToken = array;
                }
            }

            return firstToken;
        }

        /// <summary>
        /// Builds an object for 'new Type(args)'. By the time the keyword chain below has returned
        /// a 'new' keyword token, _token is on the type name. The name must be a registered type
        /// followed by an argument list, and the matching public instance constructor is run
        /// through Assembly.CreateInstance with case-insensitive type lookup.
        /// </summary>
        Internal.Token newKeyword() {
            Internal.Token firstToken = tryKeyword();

            if (firstToken.TokenType == Internal.TokenTypeEnum.Keyword && firstToken.TokenString.ToUpperInvariant() == "NEW") {
                Internal.Token keyword = firstToken;
                Internal.Token typeName = _token;

                if (_objectInfos.Contains(typeName.TokenString)) {

                    ScriptObjectTypeInfo objInfo = _objectInfos[typeName.TokenString];

                    GetToken(); // pass over the type

                    if (_token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == "(") {
                        IScriptObject[] parameters = getFunctionParameters();

                        object newobj;
                        try {
                            // The script-object arguments are passed to the constructor as they
                            // are, so the constructor's parameters must accept those script types.
                            newobj = objInfo.Assembly.CreateInstance(objInfo.FullTypeName, true, BindingFlags.Instance | BindingFlags.Public, null, parameters, null, null);
                        } catch (MissingMethodException) {
                            // No public constructor matches the argument list.
                            throw new ScriptEvaluatorException(string.Format("'{0}' does not have a public constructor matching the given arguments.", objInfo.IdentifierName), typeName.Position, _parser.IdentifyScriptPosition(typeName.Position));
                        } catch (Exception ex) {
                            throw new ScriptEvaluatorException(string.Format("An error occurred in the constructor of '{0}'.", objInfo.IdentifierName), typeName.Position, _parser.IdentifyScriptPosition(typeName.Position), ex);
                        }

                        // CreateInstance returns null when the assembly has no type with that full
                        // name.
                        if (newobj == null) {
                            throw new ScriptEvaluatorException("Failed to instantiate '" + typeName.TokenString + " in assembly '" + objInfo.Assembly.FullName + "'", typeName.Position, _parser.IdentifyScriptPosition(typeName.Position));
                        }

                        firstToken = new Internal.Token((IScriptObject)newobj, Internal.TokenTypeEnum.EvaluatedExpression);
                        // The text spans from 'new' through the closing ')' that _token is on.
                        updateTokenStringAndPosition(ref firstToken, keyword, _token);

                        GetToken(); // pass over closing parenthesis
                    } else {
                        throw new ScriptEvaluatorException("Missing '(' after type '" + typeName.TokenString + "'.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                    }
                } else {
                    throw new ScriptEvaluatorException("The object '" + typeName.TokenString + "' does not exist.", typeName.Position, _parser.IdentifyScriptPosition(typeName.Position));
                }
            }

            return firstToken;
        }

        /// <summary>
        /// Runs try with optional catch and finally. Any exception from the try block is recorded,
        /// and the parser is rewound to the '{' and the block skipped, so parsing resumes after it
        /// wherever the failure happened. catch runs only for exceptions that are not jump
        /// statements, with the exception bound to the named variable, and finally always runs.
        /// Recorded exceptions are then rethrown in a fixed order, and a completed statement yields
        /// an empty token.
        /// </summary>
        Internal.Token tryKeyword() {
            Internal.Token firstToken = ifKeyword();

            if (firstToken.TokenType == Internal.TokenTypeEnum.Keyword && firstToken.TokenString.ToUpperInvariant() == "TRY") {
                if (_token.TokenType != Internal.TokenTypeEnum.Operator || _token.TokenString != "{") {
                    throw new ScriptEvaluatorException("Missing '{' after 'try'.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                }

                // Saved so that the block can be skipped from its start after a failure leaves the
                // parser partway through it.
                ScriptPosition positionOfTryOpenBrace = _token.Position;
                Exception tryException = null;
                Exception catchException = null;
                try {
                    // evaluateBlock sees _token on '{' and evaluates the braced statement list.
                    firstToken = evaluateBlock();
                } catch (Exception ex) {
                    tryException = ex;

                    _parser.Position = positionOfTryOpenBrace;
                    GetToken();
                    skipBlock();
                }

                bool catchFound = false;
                bool finallyFound = false;

                // The parser is on the try block's closing brace here, so a peek shows whether a
                // catch follows.
                Internal.Token nextToken = _parser.PeekToken();
                if (nextToken.TokenType == Internal.TokenTypeEnum.Keyword && nextToken.TokenString.ToUpperInvariant() == "CATCH") {
                    catchFound = true;

                    // The first read lands on 'catch', the second on '('.
                    GetToken();
                    GetToken();
                    if (_token.TokenType != Internal.TokenTypeEnum.Operator || _token.TokenString != "(") {
                        throw new ScriptEvaluatorException("Missing '(' after 'catch'.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                    }

                    GetToken();
                    // The catch name may be Unknown (a new name) or Identifier (a name that is
                    // already a variable), because GetToken converts known names.
                    if (_token.TokenType != Internal.TokenTypeEnum.Unknown && _token.TokenType != Internal.TokenTypeEnum.Identifier) {
                        throw new ScriptEvaluatorException("Missing exception identifier in 'catch' statement.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                    }
                    string exceptionVariable = _token.TokenString;

                    GetToken();
                    if (_token.TokenType != Internal.TokenTypeEnum.Operator || _token.TokenString != ")") {
                        throw new ScriptEvaluatorException("Missing ')' after 'catch' exception identifier.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                    }

                    GetToken();
                    if (_token.TokenType != Internal.TokenTypeEnum.Operator || _token.TokenString != "{") {
                        throw new ScriptEvaluatorException("Missing '{' after 'catch' statement.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                    }

                    // Jump statements such as break or return raised inside try are not handled by
                    // the script's catch; they pass through finally and are rethrown below.
                    if (tryException != null && !(tryException is Internal.ScriptEvaluatorJumpStatementException)) {
                        IScriptObject origException = null;
                        bool origExceptionExists = false;
                        // A variable with the same name is saved and restored after the catch
                        // block, so 'ex = 1; try {...} catch (ex) {...}' leaves ex at 1.
                        if (_variables.Contains(exceptionVariable)) {
                            origException = _variables[exceptionVariable];
                            origExceptionExists = true;
                        }

                        // Bound before the block's tokens are read, so GetToken resolves the name
                        // inside the catch block.
                        _variables[exceptionVariable] = new ScriptException(tryException);
                        ScriptPosition positionOfCatchOpenBrace = _token.Position;
                        try {
                            firstToken = evaluateBlock();
                        } catch (Exception ex) {
                            // the finally block still runs
                            catchException = ex;
                            // A failing catch block is skipped from its '{' just as the try block
                            // is, and its exception is rethrown after finally.
                            _parser.Position = positionOfCatchOpenBrace;
                            GetToken();
                            skipBlock();
                        } finally {
                            // Runs even when the catch block throws, so the binding never outlives
                            // the block.
                            _variables.Remove(exceptionVariable);
                            if (origExceptionExists) {
                                _variables[exceptionVariable] = origException;
                            }
                        }
                    } else {
                        // No exception to handle, so the catch block is passed over without
                        // running.
                        skipBlock();
                    }
                }

                nextToken = _parser.PeekToken();
                if (nextToken.TokenType == Internal.TokenTypeEnum.Keyword && nextToken.TokenString.ToUpperInvariant() == "FINALLY") {
                    finallyFound = true;

                    // The first read lands on 'finally', the second on '{'.
                    GetToken();
                    GetToken();
                    if (_token.TokenType != Internal.TokenTypeEnum.Operator || _token.TokenString != "{") {
                        throw new ScriptEvaluatorException("Missing '{' after 'finally'.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                    }
                    // finally is not guarded: an exception from it propagates at once, and the
                    // recorded exceptions are not rethrown.
                    firstToken = evaluateBlock();
                }

                if (!catchFound && !finallyFound) {
                    throw new ScriptEvaluatorException("Missing 'catch' or 'finally' statement after 'try' block.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                }

                // Rethrow order: a catch block failure first, then a jump from the try block, then
                // an unhandled try exception when there was no catch clause.
                if (catchException != null) {
                    throw catchException;
                }

                if (tryException is Internal.ScriptEvaluatorJumpStatementException) {
                    throw tryException;
                }

                if (!catchFound && tryException != null) {
                    throw tryException;
                }

                // A completed try statement produces no value.
                return Internal.Token.Empty;
            }

            return firstToken;
        }

        /// <summary>
        /// Runs the if statement once the chain below has returned an 'if' keyword token. The
        /// condition is parsed by variableAssignment starting at '(', so the parentheses are
        /// consumed as a parenthesised factor and _token lands on the first token of the
        /// then-branch.
        /// </summary>
        Internal.Token ifKeyword() {
            Internal.Token firstToken = whileKeyword();

            if (firstToken.TokenType == Internal.TokenTypeEnum.Keyword && firstToken.TokenString.ToUpperInvariant() == "IF") {
                if (_token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == "(") {

                    Internal.Token conditionalStatement = variableAssignment();

                    // The condition must be a boolean; a number is not treated as true or false.
                    if (!(conditionalStatement.ScriptObj is ScriptBoolean)) {
                        throw new ScriptEvaluatorException("An if statement must result in a boolean, not a " + conditionalStatement.ScriptObj.TypeName + " [" + conditionalStatement.ScriptObj.ToPrimitiveString() + "]", firstToken.Position, _parser.IdentifyScriptPosition(firstToken.Position));
                    }

                    // True: the then-branch runs, and then every following 'else' branch is
                    // skipped. skipBlock on an 'if' leaves that if's own else for the next peek,
                    // so a whole 'else if ... else' chain is passed over.
                    if (((ScriptBoolean)conditionalStatement.ScriptObj).ToPrimitiveBoolean()) {
                        firstToken = evaluateBlock();

                        Internal.Token nextToken = _parser.PeekToken();
                        while (nextToken.TokenType == Internal.TokenTypeEnum.Keyword && nextToken.TokenString.ToUpperInvariant() == "ELSE") {
                            // The first read lands on 'else', the second on the first token of its
                            // branch.
                            GetToken();
                            GetToken();
                            skipBlock();
                            nextToken = _parser.PeekToken();
                        }

                        return Internal.Token.Empty;
                    }

                    // False: the then-branch is skipped, and an else-branch, if present, runs
                    // through evaluateBlock, which may itself be another if.
                    skipBlock();

                    Internal.Token keywordElse = _parser.PeekToken();
                    if (keywordElse.TokenType == Internal.TokenTypeEnum.Keyword && keywordElse.TokenString.ToUpperInvariant() == "ELSE") {
                        GetToken();
                        GetToken();
                        firstToken = evaluateBlock();
                        return Internal.Token.Empty;
                    }

                } else {
                    throw new ScriptEvaluatorException("Missing '(' after 'if'.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                }
            }

            return firstToken;
        }

        /// <summary>
        /// Runs the while loop once the chain below has returned a 'while' keyword token. The
        /// condition is evaluated again each pass by rewinding to the '(' and reading it afresh, so
        /// variables are fetched anew. break skips the body from its start and ends the loop;
        /// continue only ends the current pass.
        /// </summary>
        Internal.Token whileKeyword() {
            Internal.Token firstToken = forKeyword();

            if (firstToken.TokenType == Internal.TokenTypeEnum.Keyword && firstToken.TokenString.ToUpperInvariant() == "WHILE") {
                if (_token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == "(") {

                    // Position of '('. Rewinding here and calling GetToken puts _token back on it
                    // for the next test.
                    ScriptPosition conditionalPosition = _token.Position;
                    while (true) {
                        Internal.Token condition = variableAssignment();
                        // After the parenthesised condition, _token is on the body's first token,
                        // so this is the body's start.
                        ScriptPosition rightParen = _token.Position;

                        if (!(condition.ScriptObj is ScriptBoolean)) {
                            throw new ScriptEvaluatorException("A while statement must result in a boolean, not a " + condition.ScriptObj.TypeName + " [" + condition.ScriptObj.ToPrimitiveString() + "]", firstToken.Position, _parser.IdentifyScriptPosition(firstToken.Position));
                        }

                        if (!((ScriptBoolean)condition.ScriptObj).ToPrimitiveBoolean()) {
                            break;
                        }
                        try {
                            // Runs the body as a single statement or a braced list.
                            firstToken = evaluateBlock();
                        } catch (Internal.ScriptEvaluatorBreakStatementException) {
                            // The body is skipped from its start, so the parser lands after the
                            // loop whatever point break was reached from.
                            _parser.Position = rightParen;
                            GetToken();
                            skipBlock();
                            return Internal.Token.Empty;
                        } catch (Internal.ScriptEvaluatorContinueStatementException) {
                        }

                        _parser.Position = conditionalPosition;
                        GetToken();
                    }

                    // Condition false: the body has not been read on this pass, so it is skipped
                    // to reach the statement after the loop.
                    skipBlock();
                    return Internal.Token.Empty;
                } else {
                    throw new ScriptEvaluatorException("Missing '(' after 'while'.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                }
            }

            return firstToken;
        }

        /// <summary>
        /// Runs the for loop once the chain below has returned a 'for' keyword token. The init
        /// clause runs once in place. The condition and post-iteration clauses are captured as
        /// text, and each is run by a separate evaluator that shares this run's variables, types
        /// and function table. The body is read again from its saved start on every pass. For 'for
        /// (x=0; x&lt;10; x++)', x starts at 0, the condition text is taken from 'x&lt;10', and the
        /// post text becomes 'x++;'.
        /// </summary>
        Internal.Token forKeyword() {
            Internal.Token firstToken = jumpStatementKeyword();

            if (firstToken.TokenType == Internal.TokenTypeEnum.Keyword && firstToken.TokenString.ToUpperInvariant() == "FOR") {
                if (_token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == "(") {
                    GetToken();

                    // The init result is discarded, and the clause must end at ';'.
                    variableAssignment();
                    if (!_token.IsEndOfStatement) {
                        throw new ScriptEvaluatorException("Missing ; after 'for' init expression.", firstToken.Position, _parser.IdentifyScriptPosition(firstToken.Position));
                    }

                    GetToken();

                    ScriptPosition conditionStart = _token.Position;
                    // The condition is only scanned here, not evaluated, to find where its text
                    // ends.
                    while (!_token.IsEndOfStatement) {
                        if (_token.IsEndOfScript) {
                            throw new ScriptEvaluatorException("End of script reached before statement was terminated.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                        }
                        GetToken();
                    }
                    string conditionScript = _parser.Substring(conditionStart, _parser.Position);
                    GetToken();

                    ScriptPosition loopStatementStart = _token.Position;
                    // The post-iteration clause is scanned up to the ')' that closes the header.
                    while (_token.TokenString != ")") {
                        if (_token.IsEndOfScript) {
                            throw new ScriptEvaluatorException("End of script reached before statement was terminated.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                        }
                        GetToken();
                    }
                    // The length stops one character short of the parser position, which drops the
                    // ')' just read, and ';' is appended so the text parses as a statement.
                    string postIterationScript = _parser.Substring(loopStatementStart, _parser.Position.PositionInScript - loopStatementStart.PositionInScript - 1) + ";";
                    GetToken();

                    // Position of the body's first token; each pass rewinds here.
                    ScriptPosition remainingScriptPosition = _token.Position;

                    // The condition is tested once before the first pass, and a non-boolean result
                    // is an error.
                    IScriptObject preIterationCondition = ScriptEvaluator.EvaluateNow(conditionScript, _variables, _globalFunctionEvaluator, _objectInfos, _scriptFunctionInfos);

                    if (!(preIterationCondition is ScriptBoolean)) {
                        throw new ScriptEvaluatorException("A 'for' condition statement must result in a boolean, not a " + preIterationCondition.TypeName + " [" + preIterationCondition.ToString() + "]", conditionStart, _parser.IdentifyScriptPosition(conditionStart));
                    }

                    while (((ScriptBoolean)preIterationCondition).ToPrimitiveBoolean()) {
                        try {
                            firstToken = evaluateBlock();
                        } catch (Internal.ScriptEvaluatorBreakStatementException) {
                            // On break the body is skipped from its start, so the parser ends up
                            // after the loop.
                            _parser.Position = remainingScriptPosition;
                            GetToken();
                            skipBlock();
                            return Internal.Token.Empty;
                        } catch (Internal.ScriptEvaluatorContinueStatementException) {
                        }
                        // A continue also reaches the post clause, because the continue exception
                        // is absorbed above.
                        ScriptEvaluator.EvaluateNow(postIterationScript, _variables, _globalFunctionEvaluator, _objectInfos, _scriptFunctionInfos);
                        preIterationCondition = ScriptEvaluator.EvaluateNow(conditionScript, _variables, _globalFunctionEvaluator, _objectInfos, _scriptFunctionInfos);

                        // Rewind so the next pass reads the body again with current variable
                        // values.
                        _parser.Position = remainingScriptPosition;
                        GetToken();
                    }

                    // Condition false: the body is skipped once more to reach the statement after
                    // the loop.
                    skipBlock();
                    return Internal.Token.Empty;
                } else {
                    throw new ScriptEvaluatorException("Missing '(' after 'for'.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                }
            }

            return firstToken;
        }

        /// <summary>
        /// Turns return, continue, break, end and goto into exceptions that unwind the recursive
        /// parser to the handler that owns each one: loops catch break and continue, evaluate
        /// catches return and goto, and the public wrappers catch end. throw raises a script error
        /// carrying the message of a thrown exception object. Function declarations are skipped
        /// here because their bodies run only when called.
        /// </summary>
        Internal.Token jumpStatementKeyword() {
            Internal.Token firstToken = functionCall();

            if (firstToken.TokenType == Internal.TokenTypeEnum.Keyword) {
                switch (firstToken.TokenString.ToUpperInvariant()) {
                    case "RETURN":
                        // A value follows unless the statement ends at once.
                        if (!_token.IsEndOfStatement) {
                            Internal.Token returnValue = variableAssignment();
                            ensureEndOfStatement();
                            throw new Internal.ScriptEvaluatorReturnStatementException(returnValue.ScriptObj, firstToken.Position);
                        } else {
                            ensureEndOfStatement();
                            throw new Internal.ScriptEvaluatorReturnStatementException(null, firstToken.Position);
                        }

                    case "CONTINUE":
                        ensureEndOfStatement();
                        throw new Internal.ScriptEvaluatorContinueStatementException(firstToken.Position);

                    case "BREAK":
                        ensureEndOfStatement();
                        throw new Internal.ScriptEvaluatorBreakStatementException(firstToken.Position);

                    case "END":
                        ensureEndOfStatement();
                        throw new Internal.ScriptEvaluatorEndStatementException(firstToken.Position);

                    case "GOTO":
                        // The label must be an unresolved name; a name that is also a variable is
                        // read as an Identifier and rejected.
                        if (_token.TokenType != Internal.TokenTypeEnum.Unknown) {
                            throw new ScriptEvaluatorException(string.Format("Invalid 'goto' label '{0}'.", _token.TokenString), _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                        }

                        Internal.Token gotoLabel = _token;
                        GetToken();
                        ensureEndOfStatement();
                        // The goto is carried as an exception up to evaluate, which locates the
                        // label and restarts from it.
                        throw new Internal.ScriptEvaluatorGotoStatementException(gotoLabel.TokenString, firstToken.Position);

                    case "THROW":
                        // Only ScriptException values can be thrown. The new error carries just
                        // the message and is positioned at 'throw'.
                        Internal.Token token = variableAssignment();
                        ScriptException ex = token.ScriptObj as ScriptException;
                        if (ex == null) {
                            throw new ScriptEvaluatorException("The throw statement must throw an object of type Exception.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
                        }
                        ensureEndOfStatement();
                        throw new ScriptEvaluatorException(ex.Exception.Message, firstToken.Position, _parser.IdentifyScriptPosition(firstToken.Position));

                    case "FUNCTION":
                        // Return type, name and parameter list are passed over up to the body's
                        // '{', and the body is then skipped without running.
                        ScriptPosition functionTokenPosition = _token.Position;
                        while (_token.TokenString != "{" && !_token.IsEndOfScript) {
                            GetToken();
                        }
                        if (_token.TokenString != "{") {
                            throw new ScriptEvaluatorException("Missing '{' after 'function' declaration.", functionTokenPosition, _parser.IdentifyScriptPosition(functionTokenPosition));
                        }
                        skipBlock();
                        // A declaration statement produces no value.
                        firstToken = Internal.Token.Empty;
                        break;
                }
            }

            return firstToken;
        }

        /// <summary>
        /// Reads the primary token and advances _token past it, which makes this the bottom of the
        /// expression chain; every keyword handler above examines the token returned here. A name
        /// followed by '(' is a call, resolved first against script-declared functions, then
        /// against the built-in conversions, then through the global function delegate.
        /// </summary>
        Internal.Token functionCall() {
            Internal.Token functionNameParts = _token;
            GetToken();
            // Label prefixes are stepped over, so 'myLabel: x++;' runs as if the label were
            // absent.
            while (functionNameParts.TokenType == Internal.TokenTypeEnum.Unknown && _token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == ":") {
                GetToken();
                functionNameParts = _token;
                GetToken();
            }

            Internal.Token firstToken = functionNameParts;
            // Only an unresolved name can be called; a variable name followed by '(' is not
            // treated as a call.
            if (functionNameParts.TokenType == Internal.TokenTypeEnum.Unknown && _token.TokenType == Internal.TokenTypeEnum.Operator && _token.TokenString == "(") {

                IScriptObject[] parameters = getFunctionParameters();

                // if this is a function declaration in the script then go evaluate it here
                if (_scriptFunctionInfos != null && _scriptFunctionInfos.ContainsFunctionOverride(functionNameParts.IdentifierName, parameters)) {
                    try {
                        // Script functions take precedence over built-ins and the global delegate,
                        // and are matched by name and argument types, so concat(String, String)
                        // and concat(String, Number) are told apart.
                        Internal.ScriptFunctionInfo funcInfo = _scriptFunctionInfos.GetByNameAndArgTypes(functionNameParts.IdentifierName, parameters);

                        // register all the passed in parameters as variables in this evaluator context
                        ScriptVariableCollection originalValues = new ScriptVariableCollection();
                        // Each argument becomes a variable in the shared collection, and a
                        // same-named variable is saved first so it can be restored after the call.
                        for (int n = 0; n < funcInfo.Arguments.Count; n++) {
                            string argName = funcInfo.Arguments.GetKeyAt(n);
                            if (_variables.Contains(argName)) {
                                originalValues[argName] = _variables[argName];
                            }

                            _variables[argName] = parameters[n];
                        }

                        // go evaluate the function into whatever type it returns based off the arguments we pased with their given types
                        ScriptPosition positionBeforeEvalFunction = _parser.Position;
                        // Jumps to the function body. A nested evaluator runs it on the same
                        // parser and variable collection, so names it assigns other than the
                        // arguments remain afterwards, and its return statement ends the nested
                        // run with the value.
                        _parser.Position = funcInfo.BlockStartPosition;

                        ScriptEvaluator nestedEvaluator = new ScriptEvaluator();
                        IScriptObject result = nestedEvaluator.evaluate(_parser, _variables, _globalFunctionEvaluator, _objectInfos, _scriptFunctionInfos);
                        // For void the value is discarded. Otherwise the result's TypeName must
                        // equal the declared return type name, ignoring case.
                        if (funcInfo.ReturnTypeName.Equals("void", StringComparison.OrdinalIgnoreCase)) {
                            // if this is a void return type then return null from it
                            result = null;
                        } else {
                            // otherwise do very light type checking that only verifies the type is not off
                            // too much from what the function is supposed to return (it either matches or
                            // it doesn't, there's no in between.
                            if (string.Compare(result.TypeName, funcInfo.ReturnTypeName, true) != 0) {
                                throw new ScriptEvaluatorException(
                                   "Could not implicitly convert return type of '" + result.TypeName +
                                   "' to the function's declared return type of '" + funcInfo.ReturnTypeName + "'.");
                            }
                        }

                        // Restoring the position lets the GetToken below continue with the token
                        // after the call's ')'.
                        _parser.Position = positionBeforeEvalFunction;

                        // cleanup the function's arguments from the evaluator context
                        for (int n = 0; n < funcInfo.Arguments.Count; n++) {
                            // The arguments are removed first, and the saved values are added back
                            // after.
                            _variables.Remove(funcInfo.Arguments.GetKeyAt(n));
                        }
                        _variables.AddRange(originalValues);

                        if (result == null) {
                            firstToken = Internal.Token.Empty;
                        } else {
                            firstToken = new Internal.Token(result, Internal.TokenTypeEnum.EvaluatedExpression);
                        }

                        // The text spans from the function name through ')'.
                        updateTokenStringAndPosition(ref firstToken, functionNameParts, _token);

                        GetToken(); // pass over closing parenthesis
                        return firstToken;
                    } catch (Exception) {
                        throw;
                    }
                } else {
                    IScriptObject result;
                    // The built-in status is kept so that, if the global delegate also fails, the
                    // error gives the built-in reason, for example the wrong argument count for
                    // 'number(1, 2)'.
                    ScriptObjectInvokeResult statusResult = builtInFunctions(firstToken.IdentifierName, parameters, firstToken.Position, out result);
                    if (statusResult != ScriptObjectInvokeResult.Success) {

                        // try to let the global evaluator resolve this
                        if (_globalFunctionEvaluator != null) {
                            // The delegate gets the call's name and evaluated arguments and
                            // reports success or failure through its result code.
                            ScriptObjectInvokeResult globalStatusResult = _globalFunctionEvaluator(firstToken.IdentifierName, parameters, out result);
                            if (globalStatusResult != ScriptObjectInvokeResult.Success) {
                                // the global hunt didn't find it either, report the built-in evaluator message
                                throw new ScriptEvaluatorException(statusResult, "Global", firstToken.IdentifierName, parameters, firstToken.Position, _parser.IdentifyScriptPosition(firstToken.Position));
                            }
                        } else {
                            throw new ScriptEvaluatorException(statusResult, "Global", firstToken.IdentifierName, parameters, firstToken.Position, _parser.IdentifyScriptPosition(firstToken.Position));
                        }
                    }

                    // A call that returns null produces an empty token rather than an error.
                    if (result == null) {
                        firstToken = Internal.Token.Empty;
                    } else {
                        firstToken = new Internal.Token(result, Internal.TokenTypeEnum.EvaluatedExpression);
                    }

                    updateTokenStringAndPosition(ref firstToken, functionNameParts, _token);

                    GetToken(); // pass over closing parenthesis
                }
            }

            return firstToken;
        }

        /// <summary>
        /// Expects _token on '(' and leaves it on ')'. Each argument is a full variableAssignment
        /// expression and must be defined, and a ',' after an argument is consumed. Reaching ';' or
        /// the end of the script first is an error, as in 'number("11", ;'.
        /// </summary>
        IScriptObject[] getFunctionParameters() {

            ArrayList arguments = new ArrayList();
            GetToken();
            while (_token.TokenString != ")" && !_token.IsEndOfScript && !_token.IsEndOfStatement) {
                Internal.Token argument = variableAssignment();
                ensureDefinedIfTokenIsIdentifier(argument);

                arguments.Add(argument.ScriptObj);

                if (_token.TokenString == ",") {
                    GetToken();
                }
            }

            if (_token.TokenString != ")") {
                throw new ScriptEvaluatorException("Function or method is missing ')'.", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
            }

            // The list is copied into an array so it can be passed to reflection calls and
            // overload lookup.
            IScriptObject[] parameters = new IScriptObject[arguments.Count];
            arguments.CopyTo(parameters, 0);
            return parameters;
        }

        /// <summary>
        /// Throws '; expected' at the current token unless it ends a statement.
        /// </summary>
        void ensureEndOfStatement() {
            if (!_token.IsEndOfStatement) {
                throw new ScriptEvaluatorException("; expected", _token.Position, _parser.IdentifyScriptPosition(_token.Position));
            }
        }

        /// <summary>
        /// Called wherever a value is consumed, so an undefined name fails only when it is read,
        /// never when it is assigned.
        /// </summary>
        void ensureDefinedIfTokenIsIdentifier(Internal.Token token) {
            if (token.IsUndefinedIdentifier) {
                throw new ScriptEvaluatorException("The name '" + token.IdentifierName + "' does not exist in the current context.", token.Position, _parser.IdentifyScriptPosition(token.Position));
            }
        }

        /// <summary>
        /// Sets a result token's text to the source span from the first token's start to the end of
        /// the last token, and gives it the first token's position. For '2 * ( 7 + 2 )' the left
        /// '2' is at 0 and the right operand '( 7 + 2 )' starts at 4 with length 9, so the length
        /// is 13 and the whole expression becomes the text.
        /// </summary>
        void updateTokenStringAndPosition(ref Internal.Token tokenToUpdate, Internal.Token firstTokenInOperation, Internal.Token lastTokenInOperation) {
            int length;
            // An empty last token means the expression ran to the end of the script, so the span
            // runs to the script's end.
            if (lastTokenInOperation.IsEmpty) {
                length = _parser.ScriptLength - firstTokenInOperation.Position.PositionInScript;
            } else {
                length = (lastTokenInOperation.Position.PositionInScript + lastTokenInOperation.TokenString.Length) - firstTokenInOperation.Position.PositionInScript;
            }

            tokenToUpdate.TokenString = _parser.Substring(firstTokenInOperation.Position, length);
            tokenToUpdate.Position = firstTokenInOperation.Position;

            if (_showDebug) {
                Trace.WriteLine(tokenToUpdate.TokenString + " --> " + tokenToUpdate.ScriptObj.ToPrimitiveString());
            }
        }

        /// <summary>
        /// Every token read goes through here. An unresolved name that is a current variable
        /// becomes an Identifier token carrying the variable's value at read time; any other
        /// unresolved name is flagged as undefined. Because values are captured when a token is
        /// read, loops must read their text again to see updated variables.
        /// </summary>
        void GetToken() {
            _token = _parser.GetToken();
            if (_token.TokenType == Internal.TokenTypeEnum.Unknown) {
                if (_variables.Contains(_token.TokenString)) {
                    _token = new Internal.Token(_token.TokenString, _variables[_token.TokenString], Internal.TokenTypeEnum.Identifier, _token.Position, _token.TokenString);

                } else {
                    // this is an undefined variable
                    _token.IsUndefinedIdentifier = true;
                }
            }
        }

        /// <summary>
        /// Names are matched ignoring case, and each conversion takes exactly one argument,
        /// otherwise WrongNumberOfArguments is returned. Unknown names return UndefinedMember so
        /// the caller can try the global delegate. A conversion that throws is turned into a script
        /// error at the call's position.
        /// </summary>
        ScriptObjectInvokeResult builtInFunctions(string functionname, IScriptObject[] args, ScriptPosition position, out IScriptObject result) {
            result = null;

            switch (functionname.ToUpperInvariant()) {
                case "STRING":
                    if (args.Length != 1) {
                        return ScriptObjectInvokeResult.WrongNumberOfArguments;
                    }
                    try {
                        // String conversion wraps the argument in a ScriptString; Boolean and
                        // Number below go through the argument's own primitive conversion.
                        result = new ScriptString(args[0]);
                    } catch (Exception ex) {
                        throw new ScriptEvaluatorException("Could not convert '" + args[0].ToPrimitiveString() + "' to string.", position, _parser.IdentifyScriptPosition(position), ex);
                    }
                    return ScriptObjectInvokeResult.Success;
                case "BOOLEAN":
                    if (args.Length != 1) {
                        return ScriptObjectInvokeResult.WrongNumberOfArguments;
                    }
                    try {
                        result = new ScriptBoolean(args[0].ToPrimitiveBoolean());
                    } catch (Exception ex) {
                        throw new ScriptEvaluatorException("Could not convert '" + args[0].ToPrimitiveString() + "' to boolean.", position, _parser.IdentifyScriptPosition(position), ex);
                    }
                    return ScriptObjectInvokeResult.Success;
                case "NUMBER":
                    if (args.Length != 1) {
                        return ScriptObjectInvokeResult.WrongNumberOfArguments;
                    }
                    try {
                        result = new ScriptNumber(args[0].ToPrimitiveDouble());
                    } catch (Exception ex) {
                        throw new ScriptEvaluatorException("Could not convert '" + args[0].ToPrimitiveString() + "' value to number.", position, _parser.IdentifyScriptPosition(position), ex);
                    }
                    return ScriptObjectInvokeResult.Success;
            }

            return ScriptObjectInvokeResult.UndefinedMember;
        }

        bool isTypeImplementationOf(Type theType, Type interfaceType) {

            if (!interfaceType.IsInterface) {
                throw new ArgumentException("ifaceType must be an interface type.");
            }

            for (Type objType = theType; objType != null; objType = objType.BaseType) {
                Type[] interfaceTypes = objType.GetInterfaces();
                if (interfaceTypes != null) {
                    for (int i = 0; i < interfaceTypes.Length; i++) {
                        if (interfaceTypes[i] == interfaceType || interfaceTypes[i] != null && isTypeImplementationOf(interfaceTypes[i], interfaceType))
                            return true;
                    }
                }
            }

            return false;
        }
    }
}
