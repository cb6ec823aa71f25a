using System;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.exceptions;

namespace Zenletia.Kablok.Runtime.evaluator.primitives
{
	/// <summary> An interface for a group of related functions that together
	/// define a moderately cohesive module that an interpreter can use to integrate
	/// various functions on a named things into the base environment. For example, 
	/// the crc.cr.AssocFunctions group is the set of functions that operate with
	/// Kablok association lists. Such functions include assq, assv, and assoc.
	/// 
	/// </summary>
	[Serializable]
	public abstract class FunctionGroup
	{
		/// <summary> Pass in an argument to methods which deal with number of parameters
		/// to a const for Zero_OR_MORE
		/// </summary>
		public const int ZERO_OR_MORE = -5;
		
		/// <summary> The table of functions.
		/// </summary>
		protected Primitive[] functionTable;
		
		/// <summary> The interpreter's globals.
		/// </summary>
		protected Globals globals;
		
		/// <summary> Return the Primitive structure for a function indexed in the list by
		/// the given index, null if no such index.
		/// </summary>
		public virtual Primitive getFunction(int index)
		{
			if ((index < 0) || (index >= functionTable.Length))
				return null;
			else
				return functionTable[index];
		}
		
		/// <summary> Return the number of function describers set into the
		/// list of functions in the group. This is not the same as the
		/// number of Kablok functions in the group, because some of the
		/// elements in the list might share a parameter structure with
		/// its predecessors on the list.
		/// </summary>
		public virtual int getNumberOfFunctions()
		{
			return functionTable.Length;
		}
	}
	
	/// <summary> The FunctionGroup that defines Kablok functions on association lists.</summary>
	[Serializable]
	public class AssocFunctions:FunctionGroup
	{
		/// <summary> Create a FunctionGroup of Kablok association list procedures.</summary>
		public AssocFunctions()
		{
			functionTable = new PrimitiveFunction[]{new Assq(), new Assv(), new Assoc()};
		}
		
		[Serializable]
		private abstract class Association:PrimitiveFunction
		{
			public Association()
			{
				parameters = 2;
				opParameters = 0;
			}
			
			public override Flowable apply(Compound args, Flowable exp)
			{
				Sexp key = args.getCar();
				Sexp alist = args.getCdr().getCar();
				// iterate over the association list
				while (alist is ListAtom)
				{
					ListAtom kons = (ListAtom) alist;
					// Are the elements of the alist themselves Pairs?  Also, does the key match the alist car?
					if(kons.getCar() is ListAtom) { 
						if (equal(((ListAtom) kons.getCar()).getCar(), key)) {
							// yes!  spot on.  return the alist car that was tested 
							// to contain a mercriting 'first'
							return kons.getCar();
						}
					}
					else
						throw new InvalidParameterTypeException(exp,kons.getCar());
					alist = kons.getCdr();
				}
				// none found
				return Compound.nil;
			}
			
			public abstract bool equal(Sexp a, Sexp b);
		}
		
		[Serializable]
		private sealed class Assq:Association
		{
			public override bool equal(Sexp a, Sexp b)
			{
				return a.eq(b);
			}
			
			public override String ToString()
			{
				return "assq";
			}
		}
		
		[Serializable]
		private sealed class Assv:Association
		{
			public override bool equal(Sexp a, Sexp b)
			{
				return a.eql(b);
			}
			
			public override String ToString()
			{
				return "assv";
			}
		}
		
		[Serializable]
		private sealed class Assoc:Association
		{
			public override bool equal(Sexp a, Sexp b)
			{
				return a.equalp(b);
			}
			
			public override String ToString()
			{
				return "assoc";
			}
		}
	}

	[Serializable]
	public abstract class PrimitiveFunction : Zenletia.Kablok.Runtime.evaluator.primitives.Primitive
	{
		protected int parameters = 0;
		protected int opParameters = 0;
		public abstract Flowable apply(Zenletia.Kablok.Runtime.parser.sexpressions.compounds.Compound arguments, Flowable expression);
		public virtual int getNumberParameters()
		{
			return parameters;
		}

		public virtual int getNumberOptionalParameters()
		{
			return opParameters;
		}
		
		public abstract override String ToString();
	}
}
