/*
 * A value that bundles matcher formals, a body expression, captured arguments and an environment,
 * and evaluates expressions by substitution. keval replaces any subexpression that equals an entry
 * of toBeSubstituted with the entry at the same position in byArguments. It rebuilds applications
 * through kapplyingSchSymbol or KApplyingSch. listOfArguments evaluates each operand with keval
 * and returns SymbolTable.KABLOK_SYSTEM_INDICATOR when nothing changed, which lets callers keep
 * the original expression instead of building a new one.
 */
using System;
using System.IO;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.evaluator.streams.promises;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.parser;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;
namespace Zenletia.Kablok.Runtime.matcher
{
	
	public class Schemator : Sexp
	{
		private SchMatcherFuncList formals;
		private Sexp expression;
		private Compound arguments;
		private Environment environment;
		public Schemator(SchMatcherFuncList formals, Sexp expression, Compound arguments, Environment environment)
		{
			this.formals = formals;
			this.expression = expression;
			this.arguments = arguments;
			this.environment = environment;
		}
		public virtual SchMatcherFuncList getFormals()
		{
			return formals;
		}
		public override Sexp getExpression()
		{
			return expression;
		}
		public virtual Compound getArguments()
		{
			return arguments;
		}
		public virtual Environment getEnvironment()
		{
			return environment;
		}

		public override String ToString()
		{
			return "[SCHEMATOR]";
		}

		public override void printObject(TextWriter port)
		{
			port.Write("[SCHEMATOR]");
		}

		public override Atom typeOf()
		{
			return SS_SCHEMATOR;
		}

		public override bool typedExpressionp()
		{
			return false;
		}

		/*
		 keval
		   answer
		   x
		   - x is a constant
		   - lookup x in the argument list
		     - if x is in the argument list, return the corresponding
		       argument.
		     - if it isn't, then leave x unchanged.
		   - compute (keval (operator e) cl)) (keval (operand e) cl))
		*/
		public virtual Flowable keval(Sexp exp, Compound toBeSubstituted, Compound byArguments, Environment env, Globals globals)
		{
			//For da optimization
			Compound ta = byArguments;
			Compound fa = toBeSubstituted;
			// Both lists are walked in parallel until byArguments runs out, so toBeSubstituted
			// needs at least as many elements. The first equalp hit wins: with (x y) and (1 2),
			// exp y yields 2.
			while (ta != Compound.nil)
			{
				if (fa.getCar().equalp(exp))
					return ta.getCar();
				ta = ta.getCdr();
				fa = fa.getCdr();
			}
			if (exp is Atom || exp == Compound.nil)
			{

				// A symbol that is not among the substituted entries stays unchanged.
				if (exp is SymbolAtom)
				{
					return exp;
				}
				else if (exp.typedExpressionp())
				{
					ta = (Compound) exp.getExpression();
					Flowable aBody = keval(ta, toBeSubstituted, byArguments, env, globals);
					if (aBody == KStream.theEmptyStream){
						// this should not happen
						return KStream.theEmptyStream;
					}
					// If the inner expression came back as a single element identical to itself,
					// the typed wrapper is returned as is, so its type survives.
					if (aBody.isSingletonStream() && aBody.getHead().eq(ta))
					{
						return exp;
					}
					else
					{
						return aBody;
					}
				}
				else
				{
					return exp;
				}
			}
			else
			{
				Compound aSexp = (Compound) exp;

				// A symbol head goes to kapplyingSchSymbol; any other head is evaluated first, and
				// its value is applied by KApplyingSch.
				if (aSexp.getCar() is SymbolAtom)
					return kapplyingSchSymbol((SymbolAtom) aSexp.getCar(), aSexp, toBeSubstituted, byArguments, env, globals);
				return KApplyingSch(aSexp.getCar(), keval(aSexp.getCar(), toBeSubstituted, byArguments, env, globals), aSexp, toBeSubstituted, byArguments, env, globals);
			}
		}

		
		private Flowable kapplyingSchSymbol(SymbolAtom functor, Compound exp, Compound toBeSubstituted, Compound byArguments, Environment env, Globals globals)
		{
			Flowable newExp = null;
			//For micro optimizatios	
			Compound ta = byArguments;
			Compound fa = toBeSubstituted;
			while (ta != Compound.nil)
			{
				// If the head symbol is a substituted entry, the matching argument is applied to
				// the evaluated operands, or to the original operands when none changed.
				if (fa.getCar().equal(functor))
				{
					newExp = listOfArguments(exp.getCdr(), toBeSubstituted, byArguments, env, globals);
					Flowable newf1 =  null;
					if (newExp == SymbolTable.KABLOK_SYSTEM_INDICATOR)
					{
					    newf1 = ta.getCar().apply(exp.getCdr(), KStream.theEmptyStream , globals);
					}
					else
					{
						newf1 = ta.getCar().apply(newExp, KStream.theEmptyStream , globals);
					}
					return newf1;
				}
				ta = ta.getCdr();
				fa = fa.getCdr();
			}

			// Parameter shadowing:

			newExp = listOfArguments(exp.getCdr(), toBeSubstituted, byArguments, env, globals);
			// If no operand changed, the whole application is returned untouched, and the head is
			// never looked up.
			if (newExp == SymbolTable.KABLOK_SYSTEM_INDICATOR)
			{
				return exp;
			}
			Flowable funDef;
			// An unbound head symbol is applied as itself.
			if ((funDef = env.getValue(functor)) == null)
			{
				funDef = functor;
			}
			if (funDef == KStream.theEmptyStream)
			{
				return KStream.theEmptyStream;
			}
			else
			{
				return funDef.apply(newExp, exp , globals);
			}
		}


		public virtual Flowable KApplyingSch(Sexp functor, Flowable fset, Compound exp, Compound toBeSubstituted, Compound byArguments, Environment env, Globals globals)
		{

			if (fset == KStream.theEmptyStream)
			{ // Scheme NIL reference
				return KStream.theEmptyStream;
			}
			Flowable newExp = listOfArguments(exp.getCdr(), toBeSubstituted, byArguments, env, globals);
			if (newExp == SymbolTable.KABLOK_SYSTEM_INDICATOR)
			{
				// If no operand changed and the head evaluated to a single element identical to
				// the original head, the expression is kept. Otherwise the evaluated head is
				// applied to the original operands.
				if (fset.isSingletonStream() && fset.getHead().eq(functor))
				{
					return exp;
				}
				else
				{
					return fset.apply(exp.getCdr() , exp, globals);
				}
			}
			return fset.apply(newExp, exp, globals);
		}


		public Flowable listOfArguments(Compound l, Compound toBeSubstituted, Compound byArguments, Environment env, Globals globals)
		{
			bool changed = false;
			bool stop = false;
			System.Collections.Stack newArguments = new System.Collections.Stack();
			while (!stop)
			{
				if (l == Compound.nil)
				{
					stop = true;
				}
				else
				{
					// SymbolTable.AT in an argument position raises a MatcherException with code
					// 3105.
					if (l.getCar() == SymbolTable.AT)
					{
						String errorCode = "3105";
						object[] args = new object[]{l };
						throw new MatcherException(errorCode, args, true);
					}
					Flowable oneArg = keval(l.getCar(), toBeSubstituted, byArguments, env, globals);
					if (oneArg == KStream.theEmptyStream)
					{
						return KStream.theEmptyStream;
					}
					// An argument counts as changed if it evaluated to more than one element or to
					// a different object than the original, compared by reference.
					if (!oneArg.isSingletonStream() || l.getCar() != oneArg.getHead())
					{
						changed = true;
					}
					l = l.getCdr();
					newArguments.Push(oneArg);
				}
			}
			if (!changed)
			{
				return SymbolTable.KABLOK_SYSTEM_INDICATOR;
			}
			// Fold right over the evaluated arguments.
			Flowable sStream = Compound.nil.toStream();
			LOACons dt = new LOACons();
			while (newArguments.Count > 0)
			{
				sStream = ((Flowable) newArguments.Pop()).cross(dt, sStream);
			}
			return sStream;
		}

		/// <summary>
		/// Both equality tests reduce to identity for schemators; equal goes through eq.
		/// </summary>
		public override bool equal(Sexp eqto)
		{
			return eq(eqto);
		}

		public override bool equalp(Sexp eqto)
		{
			return (this == eqto);
		}



		/// <summary>
		/// Conses an argument onto the list built so far; a tail that is not a list is first
		/// wrapped in a one-element list.
		/// </summary>
		private class LOACons : InternalFunction
		{
			public override Flowable apply(Sexp aSexp, Sexp aCompound)
			{
				Compound aList;
				if (!(aCompound is Compound))
				{
					aList = new Compound(aCompound, Compound.nil);
				}
				else
				{
					aList = (Compound) aCompound;
				}
				return new Compound(aSexp, aList);
			}
		}
	}
	
}
