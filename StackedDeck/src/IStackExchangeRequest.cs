/*
 * Runs a query on a StackOverflowContext with untyped arguments and returns an untyped sequence.
 */
using LINQToStackOverflow;
using System.Collections;
using System.Collections.Generic;

namespace StackedDeck
{
	public interface IStackExchangeRequest
	{
		IEnumerable Execute(LINQToStackOverflow.StackOverflowContext context, params object[] parameters);
	}
}
