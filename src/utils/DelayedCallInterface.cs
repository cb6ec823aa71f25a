/*
 * Declares one entry point that runs deferred code chosen by an integer label, with captured state
 * and an expression; GenericPromise and GenericInternalFunction route their work through it.
 */
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;

namespace Zenletia.Kablok.Runtime.utils
{
	public interface DelayedCallInterface
	{
		Flowable call(int label, object[] state, Sexp aSexp);
	}
}
