/*
 * Defines exception types that carry the ScriptPosition where a goto, break, continue, return or
 * end statement occurred, all deriving from one base class. The goto exception also carries the
 * target label and the return exception carries the returned IScriptObject. Because they share a
 * base, one catch on the base type receives every kind, while a catch on a subclass receives only
 * that kind.
 */
using System;
using ZenvoLia.Collections;

namespace ZenvoLia.Internal
{
	internal class ScriptEvaluatorJumpStatementException : Exception
	{
		/// <summary>
		/// Set once in the constructor; it is the only data the break, continue and end exceptions
		/// hold.
		/// </summary>
		public readonly ScriptPosition Position;

		public ScriptEvaluatorJumpStatementException(ScriptPosition position)
		{
			this.Position = position;
		}
	}

	internal class ScriptEvaluatorGotoStatementException : ScriptEvaluatorJumpStatementException
	{
		public readonly string GotoLabel;
		
		public ScriptEvaluatorGotoStatementException(string gotoLabel, ScriptPosition position)
			: base(position)
		{
			GotoLabel = gotoLabel;
		}
	}

	internal class ScriptEvaluatorBreakStatementException : ScriptEvaluatorJumpStatementException
	{
		public ScriptEvaluatorBreakStatementException(ScriptPosition position)
			: base(position)
		{
		}
	}

	internal class ScriptEvaluatorContinueStatementException : ScriptEvaluatorJumpStatementException
	{
		public ScriptEvaluatorContinueStatementException(ScriptPosition position)
			: base(position)
		{
		}
	}

	internal class ScriptEvaluatorReturnStatementException : ScriptEvaluatorJumpStatementException
	{
		/// <summary>
		/// Stored exactly as passed; no check is made here, so a null value passes through to
		/// whoever catches it.
		/// </summary>
		public readonly IScriptObject ReturnValue;

		public ScriptEvaluatorReturnStatementException(IScriptObject returnValue, ScriptPosition position)
			: base(position)
		{
			ReturnValue = returnValue;
		}

	}

	internal class ScriptEvaluatorEndStatementException : ScriptEvaluatorJumpStatementException
	{
		public ScriptEvaluatorEndStatementException(ScriptPosition position)
			: base(position)
		{
		}
	}
}
