/*
 * Provides two inverse primitives, disquote and make-quote, that convert between code built from
 * quoted atoms and plain s-expressions. Disquote walks a list atom, strips each QuotedAtom wrapper
 * and recurses into nested list atoms. It rebuilds a two-element list that begins with the quote
 * symbol as a single QuotedAtom. Make-quote wraps atoms and nil in QuotedAtom and turns compounds
 * into list atoms of quoted elements through the shared static quoteCompound. quotedp separately
 * recognises a compound whose head is the quote symbol.
 */
using System;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.parser;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
namespace Zenletia.Kablok.Runtime.evaluator.primitives
{
	[Serializable]
	public class QuoteFunctions : FunctionGroup
	{

		[Serializable]
		private class Disquote : PrimitiveFunction
		{

			public Disquote()
			{
				parameters = 1;
				opParameters = 0;
			}

			/// <summary>
			/// Elements are consed onto ret, so it holds them in reverse order until the final
			/// nreverse. A list element that is neither a QuotedAtom nor a ListAtom aborts with
			/// error "3220".
			/// </summary>
			private Sexp innerDisquote(Sexp param)
			{
				Compound ret = Compound.nil;
				Sexp unreversedList = param;
				while (unreversedList != Compound.nil)
				{
					if (unreversedList is ListAtom)
					{
						ListAtom list = (ListAtom) unreversedList;
						if (list.getCar() is QuotedAtom)
						{
							ret = new Compound(((QuotedAtom) list.getCar()).getQuotedSexp(), ret);
						}
						else
						{
							if (list.getCar() is ListAtom)
							{
								ret = new Compound(innerDisquote((ListAtom) list.getCar()), ret);
							}
							else
							{
								throw new PrimitiveFunctionException("3220", (new System.Object[]{list.getCar()}), true);
							}
						}
						unreversedList = list.getCdr();
					}
					else
					{
						// A non-list tail ends the walk. It is appended as one more element,
						// unwrapped if quoted, rather than kept as a dotted tail.
						if (unreversedList is QuotedAtom)
						{
							ret = new Compound(((QuotedAtom) unreversedList).getQuotedSexp(), ret);
						}
						else
						{
							ret = new Compound(unreversedList, ret);
						}
						unreversedList = Compound.nil;
					}
				}
				// With the reversed list (x quote), taken from the input 'quote 'x, the cadr is
				// the quote symbol, so the result is the QuotedAtom of x instead of the list
				// (quote x).
				if (ret != Compound.nil && ret.getCdr() != Compound.nil && ret.getCdr().getCdr() == Compound.nil)
				{
					if (ret.getCdr().getCar() == SymbolTable.QUOTE)
					{
						return new QuotedAtom(ret.getCar());
					}
				}
				return ret.nreverse();
			}

			/// <summary>
			/// Exactly one argument is required: none raises "3010" and more than one raises
			/// "3015". A value that is neither a list atom nor a quoted atom is returned unchanged.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				if (args == Compound.nil)
				{
					throw new InvalidNumberParametersException("3010", exp);
				}
				else if (args.getCdr() != Compound.nil)
				{
					throw new InvalidNumberParametersException("3015", exp);
				}

				if (args.getCar() is ListAtom)
				{
					return innerDisquote((ListAtom) args.getCar());
				}
				else
				{
					if (args.getCar() is QuotedAtom)
					{
						return ((QuotedAtom) args.getCar()).getQuotedSexp();
					}
					else
					{
						return args.getCar();
					}
				}
			}

			public override System.String ToString()
			{
				return "disquote";
			}
		}

		[Serializable]
		private class MakeQuote : PrimitiveFunction
		{
			private Globals globals;



			public MakeQuote(Globals globals)
			{
				this.globals = globals;
				parameters = 1;
				opParameters = 0;
			}

			/// <summary>
			/// If every element is already quoted, the list is wrapped as ('quote list) rather than
			/// quoted element by element.
			/// </summary>
			public Sexp quoteListAtom(ListAtom la)
			{
				if (la.checkAllQuoted())
				{
					return new ListAtom(new QuotedAtom(SymbolTable.QUOTE), new ListAtom(la, Compound.nil));
				}
				return quoteCompound((Compound) la.getExpression(), globals);
			}


			public override Flowable apply(Compound args, Flowable exp)
			{
				if (args == Compound.nil)
				{
					throw new InvalidNumberParametersException("3010", exp);
				}
				else if (args.getCdr() != Compound.nil)
				{
					throw new InvalidNumberParametersException("3015", exp);
				}

				Sexp arg = args.getCar();
				if (arg is ListAtom)
				{
					return quoteListAtom((ListAtom) arg);
				}
				else if (arg.typedExpressionp())
				{
					arg = arg.getExpression();
				}

				if (arg is QuotedAtom)
				{
					return new ListAtom(new QuotedAtom(SymbolTable.QUOTE), new ListAtom(arg, Compound.nil));
				}
				else if (arg is Atom || arg == Compound.nil)
				{
					return new QuotedAtom(arg);
				}
				else
				{
					return quoteCompound((Compound) arg, globals);
				}
			}

			public override System.String ToString()
			{
				return "make-quote";
			}
		}

		/// <summary>
		/// For (a (b)) the result is a list atom of 'a and a list atom of 'b. Nested non-nil
		/// compounds are recursed into, and every other element, nil included, becomes a
		/// QuotedAtom. The list is built backwards and reversed at the end. An empty input leaves
		/// retThing as nil, which is not a ListAtom, hence the separate Compound cast.
		/// </summary>
		public static Sexp quoteCompound(Compound param, Globals globals)
		{
			Sexp retThing = Compound.nil;

			while (param != Compound.nil)
			{
				if (param.getCar() is Compound && param.getCar() != Compound.nil)
				{
					retThing = new ListAtom(quoteCompound((Compound) param.getCar(), globals), retThing);
				}
				else
				{
					retThing = new ListAtom(new QuotedAtom(param.getCar()), retThing);
				}
				param = param.getCdr();
			}

			if (retThing == Compound.nil)
			{
				return ((Compound) retThing).reverse();
			}
			else
			{
				return ((ListAtom) retThing).reverse();
			}
		}

		public QuoteFunctions(Globals globals)
		{
			this.functionTable = new PrimitiveFunction[]{new Disquote(), new MakeQuote(globals)};
			this.globals = globals;
		}

		/// <summary>
		/// Matches by comparing the head against the SymbolTable.QUOTE instance, not by name. Nil
		/// and atoms answer false.
		/// </summary>
		public static bool quotedp(Sexp x, Globals globals)
		{
			if (x is Compound && x != Compound.nil && ((Compound) x).getCar() == SymbolTable.QUOTE)
			{
				return true;
			}
			return false;
		}
	}
}
