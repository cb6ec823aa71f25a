/*
 * Label dispatch packaged as a promise. Its force calls the target with the stored label and state
 * but passes null as the expression, and the Flowable returned becomes the forced tail. Any call
 * implementation reached this way must cope with a null aSexp.
 */
using System;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.evaluator.streams.promises;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;

namespace Zenletia.Kablok.Runtime.utils
{
	public class GenericPromise : Promise
	{
		DelayedCallInterface codeLocation;
		int label;
		object[] state;

		public GenericPromise(DelayedCallInterface codeLocation, int label, Object[] state)
		{
			this.codeLocation = codeLocation;
			this.label = label;
			this.state = state;
		}

		public override Flowable force()
		{
			return codeLocation.call(label, state, null);
		}
	}
}
