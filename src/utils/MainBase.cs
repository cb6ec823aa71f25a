/*
 * Base for a program entry point. A subclass supplies mainmethod, and initialize runs it with an
 * empty SegmentAtom. The stored env and globals are what later evaluate calls use. The call and
 * ifmethod defaults throw unless a subclass overrides them.
 */
using System;
using System.IO;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.primitives;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser;
using Zenletia.Kablok.Runtime.tokenizer;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;

namespace Zenletia.Kablok.Runtime.utils
{
	public abstract class MainBase : MarshalByRefObject, DelayedCallInterface, Ifable
	{
		protected Environment env = null;
		protected Globals globals;
		
		public virtual Flowable call(int label, Object[] state, Sexp aSexp)
		{
			throw new Exception("This method should never be called!");
		}

		public virtual Flowable ifmethod(int label, Environment env, Globals globals)
		{
			throw new Exception("MainBase.ifmethod should not be called!");
		}
		
		public Globals getGlobals()
		{
			return globals;
		}
		
		public abstract Flowable mainmethod(SegmentAtom s);
		
		/// <summary>
		/// Leaves env (null by default) and globals as they are.
		/// </summary>
		public Flowable initialize()
		{
			return mainmethod(new SegmentAtom(Compound.nil, Compound.nil));
		}
		
		public Flowable initialize(Environment env, Globals g)
		{
			// Sets the fields before mainmethod runs, so evaluate calls reached from it see this
			// env and globals.
			this.env = env;
			this.globals = g;
			return mainmethod(new SegmentAtom(Compound.nil, Compound.nil));
		}
		
		public virtual Flowable evaluate(Sexp exp)
		{
			return exp.evaluate(env, globals);
		}
		
		public Flowable evaluate(String expression)
		{
			return evaluate(expression, globals);
		}
		
		public String evaluateToStr(String expression)
		{
			return evaluate(expression).ToString();
		}
		
		/// <summary>
		/// Calls parse() once, so only one top-level expression is read; a null result yields the
		/// empty stream. The globals argument goes to both the parser and the evaluator, but the
		/// environment is always the stored env field.
		/// </summary>
		public Flowable evaluate(String expression, Globals globals)
		{
			StringReader sr = new StringReader(expression);
			try
			{
				KTokenizer tok = new KTokenizer(sr);
				KParser parser = new KParser(tok, globals);
				Sexp exp = parser.parse();
				if (exp != null)
				{
					return exp.evaluate(env, globals);
				}
				else
					return KStream.theEmptyStream;
			}
			finally
			{
				// Closes the reader even when tokenizing, parsing or evaluation throws.
				sr.Close();
			}

		}
		
	}
}
