/*
 * Default base for classes that serve both label-dispatched stream calls and label-dispatched if
 * branches. Both defaults throw for every label, so a subclass must override each method that
 * GenericPromise, GenericInternalFunction or ifinternalfunction will reach.
 */
using System;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.primitives;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser;
using Zenletia.Kablok.Runtime.tokenizer;
using Zenletia.Kablok.Runtime.utils;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;

namespace Zenletia.Kablok.Runtime.utils
{
	public class FileBase : DelayedCallInterface, Ifable
	{
		/// <summary>
		/// Reached with a null aSexp from GenericPromise.force, or with the applied expression from
		/// GenericInternalFunction.apply.
		/// </summary>
		public virtual Flowable call(int label, Object[] state, Sexp aSexp)
		{
			throw new Exception("FileBase.call method should never be called!");
		}

        public virtual Flowable ifmethod(int label, Environment env, Globals globals)
        {
			throw new Exception("FileBase.ifmethod should not be called!");
		}

	}
}
