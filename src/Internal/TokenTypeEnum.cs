/*
 * Token kinds; Empty comes first, so an unset kind defaults to Empty.
 */
using System;

namespace ZenvoLia.Internal
{
	internal enum TokenTypeEnum
	{
		Empty,
		Unknown,
		Identifier,
		Keyword,
		Operator,
		EvaluatedExpression,
		EndOfScript,
		EndOfStatement
	}
}
