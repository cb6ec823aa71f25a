/*
 * Evaluator exception for macro errors, passing the message key, arguments and evaluating flag
 * unchanged to its base.
 */
using System;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.parser.sexpressions;

namespace Zenletia.Kablok.Runtime.exceptions
{
	public class MacroException : EvaluatorException
	{
		public MacroException(String key, Object[] args, bool evaluating)
			: base(key, args, evaluating)
		{
		}
	}
}
