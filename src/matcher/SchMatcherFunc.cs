/*
 * Base type for pattern matchers. Subclasses implement match, which tests an expression against
 * the pattern under a frame and environment and returns a stream; the preorder search treats the
 * empty stream as no match.
 */
using System;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.utils;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;

namespace Zenletia.Kablok.Runtime.matcher
{
	
	/// <summary> Interface for matching functions
	/// </summary>
	public abstract class SchMatcherFunc : Ifable, DelayedCallInterface
	{
		public abstract Flowable match(Sexp exp, Frame cframe, Environment e, Globals g);


		/// <summary>
		/// Both inherited interface methods throw unconditionally, so a subclass reached through
		/// them must override them.
		/// </summary>
		public virtual Flowable ifmethod(int label, Environment env, Globals globals)
		{
			throw new Exception("This method should never be called: SchMatcherFunc.ifmethod");
		}

		public virtual Flowable call(int label, Object[] state, Sexp aSexp)
		{
			throw new Exception("This method shouldn't be called here");
		}
	}
	
}
