/*
 * Wraps a stream of operators under a name, so that applying it applies each wrapped element to
 * the same arguments and merges the results into one stream. A stream of argument lists is fanned
 * out element by element, while a single argument list goes to the compound overload.
 */
using System;
using System.IO;
using System.Text;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.primitives;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;

namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms {
	/// <summary>
	/// <b>Title</b> XectorAtom<p>
	/// </summary>
	[System.Serializable]
	public class XectorAtom : Atom
	{
		/// <summary>
		/// Carries one argument list and the globals, so flatmap can hand each wrapped operator to
		/// callXOperator with them.
		/// </summary>
		class CallXLambda : InternalFunction {
			Compound args;
			Globals globals;
			public CallXLambda(Compound args, Globals globals) {
				this.args = args;
				this.globals = globals;
			}
			public override Flowable apply(Sexp func) {
				return func.callXOperator(args,globals);
			}
		}
		private Flowable thevalue;
		private SymbolAtom name;

		public XectorAtom(Flowable thevalue, SymbolAtom name) {
			this.thevalue = thevalue;
			this.name = name;
		}
		public override Flowable apply(Flowable args, Flowable exp, Globals globals)
		{
			// An empty argument stream yields an empty result without touching the wrapped value;
			// anything other than a stream or compound raises error 5100.
			if (args == KStream.theEmptyStream)
			{
				return KStream.theEmptyStream;
			}
			else if (args is KStream)
			{
				return args.flatmap(new ApplyLambda(this, exp, globals) );
			}
			else if (args is Compound)
			{
				return apply((Compound) args, exp, globals);
			}
			
			throw new SpecialFormException("5100", new Object[]{args,"Compound/KStream", this.GetType().FullName,"[apply]"},true);
		}

		// To solve the double dispatching problem.
		public override Flowable apply(Compound args, Flowable exp, Globals globals) {
			// With double and negate wrapped, (both 3) yields 6 and then -3.
			return this.thevalue.flatmap( new CallXLambda(args,globals));
		}
		public virtual Flowable getValue() {
			return this.thevalue;
		}
		public override String ToString() {
			return "[Xector " + this.name.ToString() + "]";
		}
		public override void printObject( TextWriter port) {
			port.Write("[Xector! ");
			this.name.printObject(port);
			port.Write(']');
		}
		public override Atom typeOf() {
			return Sexp.SS_XECTOR;
		}
		public override bool equal(Sexp eqto)
		{
			return this == eqto;
		}
		public override bool equalp(Sexp eqto)
		{
			return this == eqto;
		}
	}
}
