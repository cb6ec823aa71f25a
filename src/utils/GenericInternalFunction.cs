/*
 * Adapts label dispatch to the InternalFunction contract. It stores a DelayedCallInterface target,
 * a label and a state array, and each apply forwards the given expression to the target's call
 * together with that label and state.
 */
using System;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;

namespace Zenletia.Kablok.Runtime.utils
{
	public class GenericInternalFunction : InternalFunction
	{
		DelayedCallInterface codeLocation;
		int label;
		object[] state;

		public GenericInternalFunction(DelayedCallInterface codeLocation, int label, Object[] state)
		{
			this.codeLocation = codeLocation;
			this.label = label;
			this.state = state;
		}
		
		public override Flowable apply(Sexp aSexp)
		{
			return codeLocation.call(label, state, aSexp);
		}
	}
}
