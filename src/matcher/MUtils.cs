/*
 * Helper routines that bind a symbol to a single argument and follow a chain of field names
 * through typed expressions held in streams. theexecuting walks the field list while the stream
 * holds one element, replacing that element with the result of accessing the current field on it.
 * When the stream holds several elements, it hands the remaining fields to ExecuteF1 through
 * flatmap, which calls theexecuting again on each element. the_sexecuting does the same for
 * exactly one field.
 */
using System;
using Stack = System.Collections.Stack;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.evaluator.streams.promises;
using Zenletia.Kablok.Runtime.evaluator.primitives;
using Zenletia.Kablok.Runtime.parser;
using Zenletia.Kablok.Runtime.utils;
using Zenletia.Kablok.Runtime.exceptions;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;

namespace Zenletia.Kablok.Runtime.matcher
{
	public class MUtils
	{
		public static Environment mmpat(SymbolAtom s, Compound args, Environment env)
		{
			// Binds s only when args is a one-element list; an empty list or a longer list falls
			// through to the exception.
			if (args != Compound.nil)
			{
				if (args.getCdr() == Compound.nil)
				{
					return env.adjoin(PairFrame.nil.addBinding(s, args.getCar()));
				}
			}
			throw new System.Exception("Map out of the language with: " + args);
		}

		public static Flowable theexecuting(Compound fields, Flowable os)
		{
			while (fields != Compound.nil)
			{
				// An empty stream ends the walk at once with the empty stream, however many fields
				// remain.
				if (os == KStream.theEmptyStream)
					return KStream.theEmptyStream;
				if (os.isSingletonStream())
				{
					if (os.getHead() is TypedExpression)
					{
						os = ((TypedExpression) os.getHead()).access((SymbolAtom) fields.getCar());
						fields = fields.getCdr();
					}
					else
					{
						object[] args = new object[]{os.getHead(), "No expression available after compilation" };
						throw new SpecialFormException("3190", args, true);
					}
				}
				else
				{
					// With several elements, the fields not yet consumed are applied to each
					// element separately, and the per-element results are joined by flatmap.
					ExecuteF1 dt = new ExecuteF1(fields, new Environment());
					return os.flatmap(dt);
				}
			}
			// Reached once every field has been consumed; os then holds the value of the last
			// access.
			return os;
		}

		public static Flowable the_sexecuting(SymbolAtom field, Flowable os)
		{
			if (os.isSingletonStream())
			{
				if (os.getHead() is TypedExpression)
				{
					return ((TypedExpression) os.getHead()).access(field);
				}
				else
				{
					object[] args = new object[]{os.getHead(), "No expression available after compilation" };
					throw new SpecialFormException("3190", args, true);
				}
			}
			else
			{
				// The single field is wrapped in a one-element list so the shared ExecuteF1 path
				// can process it.
				ExecuteF1 dt = new ExecuteF1(new Compound(field, Compound.nil), new Environment());
				return os.flatmap(dt);
			}
		}
	
		

		/// <summary>
		/// Flatmap callback that resumes theexecuting on one stream element with the stored field
		/// list.
		/// </summary>
		public class ExecuteF1 : InternalFunction
		{
			private Environment env;
			private Compound fields;
			public ExecuteF1(Compound fields, Environment env) : base()
			{
				this.env = env;
				this.fields = fields;
			}

			public override Flowable apply(Sexp exp)
			{
				return theexecuting(fields, exp);
			}
		}
	}
	
}
