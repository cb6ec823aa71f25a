/*
 * Supplies a group of one- and two-argument predicate primitives. The constructor registers one
 * instance of each nested class in the group's function table. Each class's apply reads its
 * operands from the front of the argument list and answers Globals.TRUE or Globals.FALSE. ToString
 * supplies the name each predicate is known by.
 */
using System;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
namespace Zenletia.Kablok.Runtime.evaluator.primitives
{
	[Serializable]
	public class PredicateFunctions : FunctionGroup
	{

		[Serializable]
		private class EqualP : PrimitiveFunction
		{

			/// <summary>
			/// Two operands, read as the car and the cadr of args, with no optional ones.
			/// </summary>
			public EqualP()
			{
				parameters = 2;
				opParameters = 0;
			}

			/// <summary>
			/// Structural equality: the answer comes from the first operand's equalp against the
			/// second.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				if (!args.getCar().equalp(args.getCdr().getCar()))
					return Globals.FALSE;
				return Globals.TRUE;
			}

			public override System.String ToString()
			{
				return "equal?";
			}
		}

		[Serializable]
		private class EqP : PrimitiveFunction
		{

			public EqP()
			{
				parameters = 2;
				opParameters = 0;
			}

			/// <summary>
			/// Identity-style comparison through the first operand's eq.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				if (!args.getCar().eq(args.getCdr().getCar()))
					return Globals.FALSE;
				return Globals.TRUE;
			}

			public override System.String ToString()
			{
				return "eq?";
			}
		}

		[Serializable]
		private class EqvP : PrimitiveFunction
		{

			public EqvP()
			{
				parameters = 2;
				opParameters = 0;
			}

			/// <summary>
			/// Although named eqv?, this predicate delegates to eql on the first operand, so its
			/// behaviour follows that method rather than eq or equalp.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				if (!args.getCar().eql(args.getCdr().getCar()))
					return Globals.FALSE;
				return Globals.TRUE;
			}

			public override System.String ToString()
			{
				return "eqv?";
			}
		}

		[Serializable]
		private class TypedP : PrimitiveFunction
		{

			public TypedP()
			{
				parameters = 1;
				opParameters = 0;
			}

			/// <summary>
			/// True exactly when the single operand reports itself as a typed expression.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				if (!args.getCar().typedExpressionp())
					return Globals.FALSE;
				return Globals.TRUE;
			}

			public override System.String ToString()
			{
				return "typed?";
			}
		}

		[Serializable]
		private class SymbolicP : PrimitiveFunction
		{

			public SymbolicP()
			{
				parameters = 1;
				opParameters = 0;
			}

			/// <summary>
			/// Any non-nil compound answers true at once. A symbol answers true unless its name is
			/// a special form, so (symbolic? 'if) is false when "if" is registered as one. Other
			/// atoms and nil answer true only when they are typed expressions.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				Sexp car = args.getCar();
				if (car is Atom || car == Compound.nil)
				{
					if (car is SymbolAtom)
					{
						if (!Globals.isSpecialForm(((SymbolAtom) args.getCar()).getName()))
							return Globals.TRUE;
						return Globals.FALSE;
					}
					if (!car.typedExpressionp())
						return Globals.FALSE;
					return Globals.TRUE;
				}
				else
					return Globals.TRUE;
			}

			public override System.String ToString()
			{
				return "symbolic?";
			}
		}

		[Serializable]
		private class ClausuraP : PrimitiveFunction
		{

			public ClausuraP()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Flowable apply(Compound args, Flowable exp)
			{
				if (!(args.getCar() is ClosureAtom))
					return Globals.FALSE;
				return Globals.TRUE;
			}

			public override System.String ToString()
			{
				return "clausura?";
			}
		}

		[Serializable]
		private class PrimitiveP : PrimitiveFunction
		{

			public PrimitiveP()
			{
				parameters = 1;
				opParameters = 0;
			}

			/// <summary>
			/// Unlike procedure?, this also accepts a bare symbol that names a special form,
			/// treating special forms as primitives.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				if (args.getCar() is PrimitiveFunctionAtom || (args.getCar() is SymbolAtom && Globals.isSpecialForm(((SymbolAtom) args.getCar()).getName())))
					return Globals.TRUE;
				return Globals.FALSE;
			}

			public override System.String ToString()
			{
				return "primitive?";
			}
		}

		[Serializable]
		private class ProcedureP : PrimitiveFunction
		{

			public ProcedureP()
			{
				parameters = 1;
				opParameters = 0;
			}

			/// <summary>
			/// Closures and primitive function atoms both count as procedures. A symbol naming a
			/// special form does not, even though primitive? accepts it.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				Sexp arg = args.getCar();
				if (!(arg is PrimitiveFunctionAtom) && !(arg is ClosureAtom))
					return Globals.FALSE;
				return Globals.TRUE;
			}

			public override System.String ToString()
			{
				return "procedure?";
			}
		}

		[Serializable]
		private class SpecialformP : PrimitiveFunction
		{

			public SpecialformP()
			{
				parameters = 1;
				opParameters = 0;
			}

			/// <summary>
			/// Only symbols are checked against the special-form table, so any other value,
			/// including a primitive function atom, answers false.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				if (args.getCar() is SymbolAtom && Globals.isSpecialForm(((SymbolAtom) args.getCar()).getName()))
					return Globals.TRUE;
				return Globals.FALSE;
			}

			public override System.String ToString()
			{
				return "specialform?";
			}
		}

		[Serializable]
		private class BooleanP : PrimitiveFunction
		{

			public BooleanP()
			{
				parameters = 1;
				opParameters = 0;
			}

			public override Flowable apply(Compound args, Flowable exp)
			{
				if (!(args.getCar() is BooleanAtom))
					return Globals.FALSE;
				return Globals.TRUE;
			}

			public override System.String ToString()
			{
				return "boolean?";
			}
		}

		[Serializable]
		private class XectorP : PrimitiveFunction
		{

			public XectorP()
			{
				parameters = 1;
				opParameters = 0;
			}

			/// <summary>
			/// Membership is decided purely by the runtime type XectorAtom.
			/// </summary>
			public override Flowable apply(Compound args, Flowable exp)
			{
				if (args.getCar() is XectorAtom)
					return Globals.TRUE;
				return Globals.FALSE;
			}

			public override System.String ToString()
			{
				return "xector?";
			}
		}

		public PredicateFunctions(Globals globals)
		{
			// The table holds one instance of each of the eleven predicates. Each instance carries
			// no per-call state, so the same objects serve every call.
			this.functionTable = new PrimitiveFunction[]{new EqualP(), new EqP(), new EqvP(), new TypedP(), new SymbolicP(), new ClausuraP(), new PrimitiveP(), new ProcedureP(), new SpecialformP(), new BooleanP(), new XectorP()};
			this.globals = globals;
		}
	}
}
