/*
 * Evaluator error for special forms that forwards its key, arguments and evaluating flag
 * unchanged.
 */
using System;
namespace Zenletia.Kablok.Runtime.exceptions
{
	public class SpecialFormException:EvaluatorException
	{
		public SpecialFormException(System.String key, object[]args, bool evaluating):base(key, args, evaluating)
		{
		}
	}
}
