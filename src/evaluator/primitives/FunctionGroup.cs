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
			// Any index outside the table, including a negative one, yields null instead of
			// throwing, so callers must check for null.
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
	
	/// <summary>
	/// Base for built-in functions. Each subclass sets parameters and opParameters in its
	/// constructor, and both stay 0 otherwise.
	/// </summary>
	[Serializable]
	public abstract class PrimitiveFunction : Zenletia.Kablok.Runtime.evaluator.primitives.Primitive
	{
		/// <summary>
		/// Count of required arguments. For example, throw sets 1 here and 1 in opParameters, so it
		/// takes one or two.
		/// </summary>
		protected int parameters = 0;
		/// <summary>
		/// Count of optional arguments allowed beyond the required ones.
		/// </summary>
		protected int opParameters = 0;
		/// <summary>
		/// Arguments arrive as a Compound list. exp is the calling expression, which is passed on
		/// to exceptions for error reporting.
		/// </summary>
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
