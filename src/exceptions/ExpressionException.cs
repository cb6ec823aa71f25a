/*
 * Evaluator error that only passes its key, arguments and evaluating flag upward.
 */
using System;
namespace Zenletia.Kablok.Runtime.exceptions
{
	public class ExpressionException:EvaluatorException
	{
		public ExpressionException(System.String key, object[]args, bool evaluating):base(key, args, evaluating)
		{
		}
	}
}
