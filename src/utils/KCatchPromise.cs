/*
 * Rebuilds a stream lazily so that every tail step is taken inside this promise's force. Each
 * force advances val by one element. Unless the result is empty or a singleton, it returns a new
 * KStream with that head and a fresh KCatchPromise over the remainder. env and globals are only
 * carried along to the next promise.
 */
using System;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.evaluator.streams.promises;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;

namespace Zenletia.Kablok.Runtime.utils
{
	public class KCatchPromise : Promise
	{
		Flowable val;
		Environment env;
		Globals globals;
		
		public KCatchPromise(Flowable val, evaluator.environments.Environment env, Globals globals)
		{
			this.val = val;
			this.env = env;
			this.globals = globals;
		}
		
		public override Flowable force()
		{
			Flowable tail = null;
			try
			{
				tail = val.tail();
			}
			catch (KablokException ex)
			{
				throw ex;
			}
				
			// An empty or singleton tail has nothing after it to wrap, so returning it unchanged
			// ends the chain of promises.
			if (tail == KStream.theEmptyStream || tail.isSingletonStream())
			{
				return tail;
			}
			else
			{
                return new KStream(tail.getHead(), new KCatchPromise(tail, env, globals));
			}
		}

	}
}
