using System;
using ZenvoLia.Collections;

namespace ZenvoLia.Internal
{
	internal class ScriptEvalutatorJumpStatementException : Exception
	{
		public readonly ScriptPosition Position;

		public ScriptEvalutatorJumpStatementException(ScriptPosition position)
		{
			this.Position = position;
		}
	}

	internal class ScriptEvaluatorGotoStatementException : ScriptEvalutatorJumpStatementException
	{
		public readonly string GotoLabel;
		
		public ScriptEvaluatorGotoStatementException(string gotoLabel, ScriptPosition position)
			: base(position)
		{
			GotoLabel = gotoLabel;
		}
	}

	internal class ScriptEvaluatorBreakStatementException : ScriptEvalutatorJumpStatementException
	{
		public ScriptEvaluatorBreakStatementException(ScriptPosition position)
			: base(position)
		{
		}
	}

	internal class ScriptEvaluatorContinueStatementException : ScriptEvalutatorJumpStatementException
	{
		public ScriptEvaluatorContinueStatementException(ScriptPosition position)
			: base(position)
		{
		}
	}

	internal class ScriptEvaluatorReturnStatementException : ScriptEvalutatorJumpStatementException
	{
		public readonly IScriptObject ReturnValue;

		public ScriptEvaluatorReturnStatementException(IScriptObject returnValue, ScriptPosition position)
			: base(position)
		{
			ReturnValue = returnValue;
		}

	}

	internal class ScriptEvaluatorEndStatementException : ScriptEvalutatorJumpStatementException
	{
		public ScriptEvaluatorEndStatementException(ScriptPosition position)
			: base(position)
		{
		}
	}
}
