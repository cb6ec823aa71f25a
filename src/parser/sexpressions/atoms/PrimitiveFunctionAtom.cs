/*
 * Wraps a built-in Primitive as a callable atom. It checks the argument count against the
 * primitive's declared required and optional counts, then hands the whole argument list to the
 * primitive. The sentinel value ALLARGS changes how those counts are read.
 */
using System;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.primitives;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
	[Serializable()]
	public class PrimitiveFunctionAtom:Atom
	{
		/// <summary>
		/// As the required count it means no count check at all; as the optional count it means at
		/// least the required number, with no upper limit.
		/// </summary>
		private const int ALLARGS = -5;

		private Primitive function;

		public PrimitiveFunctionAtom (FunctionGroup group, int index)
		{
			this.function = group.getFunction(index);
		}

		public PrimitiveFunctionAtom (Primitive function)
		{
			this.function = function;
		}


		public override Atom typeOf()
		{
			return Sexp.SS_PRIMITIVE;
		}

		public  override String ToString()
		{
			return "Primitive function: " + function.ToString();
		}

		public override void  printObject(System.IO.TextWriter port)
		{
			port.Write("Primitive function: ");
			port.Write(function.ToString());
		}

		public virtual int getNumberParameters()
		{
			return function.getNumberParameters();
		}

		public virtual int getNumberOptionalParameters()
		{
			return function.getNumberOptionalParameters();
		}

		[System.Diagnostics.DebuggerHidden()]
		public override Flowable apply(Compound c, Flowable exp, Globals globals)
		{
			int length = c.Length(); //number of parameters received
			int total;

			//only parameters, no optional parameters
			if (this.function.getNumberParameters() == ALLARGS)
				return this.function.apply(c, exp);

				//only optional parameters -> 
			else if (this.function.getNumberOptionalParameters() == ALLARGS)
			{
				if (this.function.getNumberParameters() > length)
					throw new InvalidNumberParametersException ("3010" , exp);

				return this.function.apply(c, exp);
			}

				//parameters + optional parameters
			else
			{
				// Example: with 1 required and 2 optional, total is 3. Zero arguments throws
				// "3010", four throws "3015", and two are passed on.
				total = this.function.getNumberParameters() + 
					this.function.getNumberOptionalParameters();

				if (length > total)
					throw new InvalidNumberParametersException ("3015" , exp);

				if (length < this.function.getNumberParameters())
					throw new InvalidNumberParametersException ( "3010" , exp);
                	
				return this.function.apply(c, exp);
			}
		}

		public override bool equal(Sexp eqto)
		{
			return eq(eqto);
		}

		public override bool equalp(Sexp eqto)
		{
			return this == eqto;
		}


	}
}
