using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.evaluator.streams;

namespace Zenletia.Kablok.Runtime.evaluator.primitives
{
	/// <summary>
	/// A built-in operation that takes its arguments as a Compound and returns a stream.
	/// </summary>
	public interface Primitive
	{
		/// <summary>
		/// Required parameter count; optional parameters are reported separately by the next
		/// method.
		/// </summary>
		int getNumberParameters();
		int getNumberOptionalParameters();
		/// <summary>
		/// This method receives a list of arguments and the following expression and returns the list of evaluated results.
		/// </summary>
		/// <param name="arguments"></param>
		/// <param name="expression"></param>
		/// <returns>Return a stream with the result of the evaluation</returns>
		Flowable apply(Compound arguments, Flowable expression);
		string ToString();
	}
}
