/*
 * Closure that takes no arguments and yields a fixed expression captured at construction, along
 * with the environment passed to ClosureAtom.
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
	public class ConstantClosureAtom : ClosureAtom
	{
		private Sexp data;
		
		public ConstantClosureAtom(Sexp data, Environment env):base(env)
		{
			this.data = data;
		}


		/// <summary>
		/// A call with the empty argument list returns the stored data. Any argument at all yields
		/// the empty stream instead of an error.
		/// </summary>
		public override Flowable apply(compounds.Compound args, Flowable exp, Globals globals)
		{
			
			if (args == compounds.Compound.nil)
				return data;
			else
				return KStream.theEmptyStream;
		}
	}
}
