using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;

namespace Zenletia.Kablok.Runtime.evaluator
{
	/// <summary>
	/// Anything that can be evaluated against an environment and globals, yielding a result stream.
	/// </summary>
	public interface Evaluable
	{
		/**
		* 
		* @param env
		* 				Environment
		* @param globals
		* 				Global variables
		* @return returns the evaluation of the first element in the list or the
		*         environment in which is stored a definition
		*/
		Flowable evaluate(Environment env, Globals globals);
	}
}
