/*
 * Wraps generateAllApplications as an InternalFunction so it can be handed to flatmap or map. Each
 * expression passed to apply becomes the tuple used against the captured fset and globals.
 */
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;

namespace Zenletia.Kablok.Runtime.utils
{
	public class GenerateAllAppsCall : InternalFunction
	{
		Flowable fset;
		Globals globals;
		
		public GenerateAllAppsCall(Flowable fset,Globals globals)
		{
			this.fset = fset;
			this.globals = globals;
		}

		public override Flowable apply(Sexp exp)
		{
			return fset.generateAllApplications(exp, globals);
		}
	}
}
