/*
 * Represents a value built by a type constructor from three parts: a type symbol, an environment
 * holding the value's slots, and the expression it was made from. Slot reads go through access,
 * which looks a symbol up in that environment. Printing strips the outer delimiters of the
 * expression and wraps the rest in brackets. Equality falls back to a structural comparison when
 * identity fails. The dummy subclass carries only an environment.
 */
using System;
using System.IO;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.primitives;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.streams;
using compounds = Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;
using System.Globalization;

namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
	[System.Serializable]
	public class TypedExpression:Atom
	{
		/// <summary>
		/// Holds the slots that access and getSlots read; evaluate uses its own environment
		/// parameter instead of this field.
		/// </summary>
		protected Environment env;
		protected SymbolAtom typeSymbol;
		protected Sexp expression;
		

		public TypedExpression(SymbolAtom typeSymbol, Environment env, Sexp expression)
		{
			this.env = env;
			this.typeSymbol = typeSymbol;
			this.expression = expression;
		}
		
		
		/// <summary>
		/// Returns the bound value of s in the slot environment. An unbound symbol raises error
		/// 3280, naming the symbol and the construction expression, which is what the test asking a
		/// point for z expects.
		/// </summary>
		public virtual Flowable access(SymbolAtom s)
		{
			Binding b = env.getBinding(s);
			if (b == null)
			{
				throw new SpecialFormException("3280",
				                               new Object[]{s.ToString(), expression.ToString()}, true);
			}
			return b.thevalue;
		}
		
		public virtual Environment getSlots()
		{
			return env;
		}
		

		public override Atom typeOf()
		{
			return typeSymbol;
		}
		

		public override Sexp expressionType()
		{
			// A compound whose head is a symbol reports the stored type symbol; any other head is
			// cast to a TypeConstructor and asked for its type. A non-compound expression ends in
			// a fatal error.
			if (expression is compounds.Compound)
			{
				if (((compounds.Compound)expression).getCar() is SymbolAtom)
					return typeSymbol;
				else
					return ((TypeConstructor) ((compounds.Compound) expression).getCar()).getType();
			
			}
			throw new FatalErrorException(string.Format(MessageStrings.getString("5090"),
			                                            new Object[]{"[expressionType]",
			                                            "[TypedExpression]"}));
		}


		public override Flowable evaluate(Environment env, Globals globals)
		{
			return expression.evaluate(env, globals);
		}


		public override bool typedExpressionp()
		{
			return true;
		}
		
		
		public override Sexp getExpression()
		{
			return expression;
		}
		

		public override String ToString()
		{
			String returnS;
			if (expression != null)
				returnS = expression.ToString();
			else
				returnS = "<no-exp>";
			// Drops the first and last characters of the printed expression, so (point 1 2) prints
			// as [point 1 2] and the missing-expression text prints as [no-exp]; printObject does
			// the same, which a test checks.
			if (returnS.Length > 1)
				return "[" + returnS.Substring(1, returnS.Length - 2) + "]";
			else
				return "[" + returnS + "]";
		}


		public override void  printObject(TextWriter port)
		{
			String result = expression != null ? expression.ToString() : "<no-exp>";
			port.Write('[');
			if (result.Length > 1)
				result = result.Substring(1, result.Length - 2);
			port.Write(result);
			port.Write(']');
		}


		public override bool equal(Sexp eqto)
		{
			return eq(eqto);
		}
		
		
		public override bool equalp(Sexp exp)
		{
			bool e = true;
			if (!eq(exp))
				{
					e = GeneralFunctions.compareTypedExpressionsP(this, exp);
				}
				return e;
		}


		public override int GetHashCode()
		{
			return expression != null ? expression.GetHashCode() : 0;
		}
	}

	[System.Serializable]
	public class DummyTypedExpression:TypedExpression
	{
		public DummyTypedExpression(Environment env):base(null, env, null)
		{ }


		public virtual void execbody(Globals tmpGlobals)
		{
			throw new Exception("Falta error");
		}
	}
}
