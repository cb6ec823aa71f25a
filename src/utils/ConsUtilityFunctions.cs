using System;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.parser;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;

namespace Zenletia.Kablok.Runtime.utils
{
	/// <summary>
	/// Static helpers that rewrite list forms into cons-shaped Compounds.
	/// </summary>
	public class ConsUtilityFunctions
	{
		/// <summary>
		/// Mutates list in place and returns the same head. If the last element is a FunctionAtom,
		/// it is replaced by its funcall result. Otherwise a nil element is appended, so (a b)
		/// becomes (a b nil). A nil list comes back unchanged.
		/// </summary>
		public static Compound getListContent(Compound list)
		{
			for (Compound ptr = list;
				ptr != Compound.nil;
				ptr = ptr.getCdr())
			{
				if (ptr.getCdr().getCar() is FunctionAtom && (ptr.getCdr().getCdr() == Compound.nil))
				{
					// Ejecutar el segmento
					ptr.setCdr(new Compound((Sexp)((FunctionAtom)
						ptr.getCdr().getCar()).funcall(), Compound.nil));
					return list;
				}
				else if (ptr.getCdr() == Compound.nil)
				{
					ptr.setCdr(new Compound(Compound.nil, Compound.nil));
					return list;
				}
			}
			return list;
		}

		public static Sexp listToCons(Compound l, Globals globals)
		{
			// Skips the head. (list x) gives (x), and (list x y z) gives (x (list y z)).
			if ((l.getCdr().getCdr() == Compound.nil))
				return new Compound(l.getCdr().getCar(), Compound.nil);
			return new Compound(l.getCdr().getCar(),
				new Compound(new Compound(SymbolTable.LIST, l.getCdr().getCdr()),
					Compound.nil));
		}

		public static Sexp listTToCons(Compound l)
		{
			Compound ret = Compound.nil;
			l = l.getCdr();
			// Needs at least two arguments after the head. Otherwise the result is the no-match
			// marker.
			if (l == Compound.nil || l.getCdr() == Compound.nil)
				return SymbolTable.KABLOK_NO_LIST_MATCH;
			for (; l != Compound.nil; l = l.getCdr())
			{
				ret = new Compound(l.getCar(), ret);
			}
			// Cells were pushed in reverse order. They are fresh, so the destructive nreverse
			// restores the order without touching l.
			return ret.nreverse();
		}

		/// <summary>
		/// Wraps every atom in a QuotedAtom and recurses into sublists, keeping the original order.
		/// </summary>
		private static Sexp innerQuote(Compound param, Globals globals)
		{
			Sexp ret = Compound.nil;
			for (; param != Compound.nil; param = param.getCdr())
			{
				if (param.getCar() is Compound)
				{
					ret = new ListAtom(innerQuote((Compound)param.getCar(), globals), ret);
				}
				else
				{
					ret = new ListAtom(
                        new QuotedAtom(param.getCar()), ret);
				}
			}
			// With no elements, ret is still nil, which is not a ListAtom, so nothing is reversed.
			if (ret is ListAtom) 
			    return ((ListAtom)ret).reverse();
	        return ret;
		}

		/**
		 * This method is a little tricky, actually, it will prepare the entire list
		 * before it that depending on what whe have we can prepare or not the list.
		 * <p>
		 * if the cons sentense has the car atom as primitive, specifically "quote",
		 * "cons", "list" or "list-tail", it will parse the list and do diferents
		 * calculus depending on the primitive. For instance, in cons he only will
		 * return the cdr of the list, in list will evaluate the cadr and return it,
		 * in result-list will evaluate more predicates and return it. B y the other
		 * hand, in the primitive quote it will do a lot of work
		 * 
		 * @param exp
		 *            Sexperssion which we'll need prepare, like a Compound
		 * @param globals
		 * @return Sexp prepared like a Compound or Primoitve or any another Sexp.
		 */
		public static Sexp prepareList(Compound exp, Globals globals)
		{
			Sexp ret;
			// "quote" and "cons" are matched through the car's Equals. The list forms are matched
			// by identity with the SymbolTable symbols.
			if (exp.getCar().Equals("quote"))
			{
				ret = quoteToCons(exp, globals);
			}
			else if (exp.getCar().Equals("cons"))
			{
				ret = exp.getCdr();
			}
			else if (exp.getCar() == SymbolTable.LIST)
			{
				ret = listToCons(exp, globals);
			}
			else if (exp.getCar() == SymbolTable.LISTT)
			{
				ret = listTToCons(exp);
			}
			else
			{
				// Any other head keeps its arguments as one list: (f a b) becomes (f (a b)).
				ret = new Compound(exp.getCar(), new Compound(exp.getCdr(), Compound.nil));
			}
			return ret;
		}

		public static Sexp quoteToCons(Compound q, Globals globals)
		{
			// Only a non-empty list after quote is rewritten. Anything else gives the no-match
			// marker.
			if (q.getCdr().getCar() is Compound && q.getCdr().getCar() != Compound.nil)
			{
				if (((Compound)q.getCdr().getCar()).getCar() is Compound)
				{
					return new Compound(innerQuote((Compound)((Compound)q.getCdr().getCar()).getCar(), globals),
						new Compound(innerQuote(((Compound)q.getCdr().getCar())
							.getCdr(), globals), Compound.nil));
				}
				return new Compound(new Compound(SymbolTable.QUOTE,
					new Compound(((Compound)q.getCdr().getCar())
						.getCar(), Compound.nil)),
					new Compound(innerQuote(((Compound)q.getCdr().getCar()).getCdr(), globals),
						Compound.nil));

			}
			return SymbolTable.KABLOK_NO_LIST_MATCH;
		}
	}
}
