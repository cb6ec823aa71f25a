/*
 * Declares label-dispatched conditional branches; ifinternalfunction calls ifmethod with one of
 * its two labels to run the chosen branch in a given environment.
 */
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.evaluator;

namespace Zenletia.Kablok.Runtime.utils
{
	public interface Ifable
	{
		Flowable ifmethod(int label, Environment env, Globals globals);
	}
}
