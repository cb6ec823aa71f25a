/*
 * Defers the rest of an all-applications stream. Forcing it moves one element down fset and runs
 * generateAllApplications again with the same tuple and globals.
 */
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.streams.promises;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;

namespace Zenletia.Kablok.Runtime.utils
{
	public class GenerateAllApplicationsPromise : Promise
	{
		Flowable fset;
		Sexp tuple;
		Globals globals;
		
		public GenerateAllApplicationsPromise(Flowable fset, Sexp tuple, Globals globals)
		{
			this.fset = fset;
			this.tuple = tuple;
			this.globals = globals;
		}

		public override Flowable force()
		{
			// Uses fset.tail(), so each force advances by one element; the stored fset field
			// itself is never reassigned.
			return fset.tail().generateAllApplications(tuple, globals);
		}
	}
}
