using System;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.exceptions;

namespace Zenletia.Kablok.Runtime.evaluator.primitives
{
	/// <summary> The FunctionGroup that defines Kablok functions on association lists.</summary>
	[Serializable]
	public class AssocFunctions:FunctionGroup
	{
		/// <summary> Create a FunctionGroup of Kablok association list procedures.</summary>
		public AssocFunctions()
		{
			functionTable = new PrimitiveFunction[]{new Assq(), new Assv(), new Assoc()};
		}
		
		/// <summary>
		/// The base class for assq, assv and assoc. Subclasses supply only the key comparison.
		/// </summary>
		[Serializable]
		private abstract class Association:PrimitiveFunction
		{
			public Association()
			{
				parameters = 2;
				opParameters = 0;
			}
			
			/// <summary>
			/// Returns the first element whose car matches the key under equal, or nil when none
			/// does. The walk stops at the first cdr that is not a ListAtom, so an improper tail
			/// ends the search without an error.
			/// </summary>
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
			
			/// <summary>
			/// This is the only point where the three procedures differ: assq uses eq, assv eql and
			/// assoc equalp.
			/// </summary>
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
}
