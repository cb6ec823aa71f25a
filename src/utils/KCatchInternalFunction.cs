/*
 * Applies a handler to a caught user-thrown exception. The function expression passed to apply is
 * called with a one-element argument list holding the exception's contents and the empty stream as
 * its expression.
 */
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;

namespace Zenletia.Kablok.Runtime.utils
{
	public class KCatchInternalFunction : InternalFunction
	{
		UserThrownKablokException c;
		Globals globals;
		
		public KCatchInternalFunction(UserThrownKablokException c, Globals globals)
		{
			this.c = c;
			this.globals=globals;
		}

		public override Flowable apply(Sexp fun)
		{
			return fun.apply(new Compound(c.getContents(), Compound.nil),
					KStream.theEmptyStream, globals);
		}
	}
}
