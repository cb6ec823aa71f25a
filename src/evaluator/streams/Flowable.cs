/*
 * Declares the lazy stream of results that evaluation produces. A stream is a head expression plus
 * a tail reached through tail(). Promises in this document drive it by calling tail(), getHead()
 * and isSingletonStream() and comparing the result with KStream.theEmptyStream.
 */
using System.IO;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;

namespace Zenletia.Kablok.Runtime.evaluator.streams
{
	public interface Flowable
	{
		Sexp getHead();
		/// <summary>
		/// Each call advances one element. KCatchPromise and GenerateAllApplicationsPromise both
		/// step through a stream this way, one element per force.
		/// </summary>
		Flowable tail();
		Flowable interleave(Forzable other);
		Forzable prom();
		Flowable flatmap(InternalFunction myfunc);
		Flowable flatmap(Flowable temp, InternalFunction mifunc);
		Flowable map(InternalFunction isf);
		bool isSingletonStream();
		Flowable Append(Forzable other);
		Flowable cross(InternalFunction function, Flowable s2);
		Flowable crossCons(Flowable right);
		Flowable crossAppend(Flowable right);
		Flowable apply(Flowable arguments, Flowable expression, Globals globals);
		Flowable apply(Compound arguments, Flowable expression, Globals globals);
		Flowable forceAllSolutions();
		Sexp toKons();
		void printObject(TextWriter port);
		Flowable generateAllApplications(Sexp tuple, Globals globals);
		Flowable applyCallXFunctor(Flowable functor, Globals globals);
	}
}
