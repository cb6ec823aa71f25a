/*
 * Turns a test value into a branch choice for an Ifable. It runs label2's branch when the value is
 * Globals.FALSE and rejects a symbolic value with a SpecialFormException. Any other value runs
 * label1's branch. Both branches run in the env and globals captured at construction.
 */
using System;
using Zenletia.Kablok.Runtime.evaluator;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;

namespace Zenletia.Kablok.Runtime.utils
{
	public class ifinternalfunction : InternalFunction
	{
		int label1;
		int label2;
		Ifable ca;
		Environment env;
		Globals globals;
		
		public ifinternalfunction(int label1, int label2, Ifable ca, Environment env, Globals globals)
		{
			this.label1 = label1;
			this.label2 = label2;
			this.globals = globals;
			this.env = env;
			this.ca = ca;
		}

		[System.Diagnostics.DebuggerHidden]
		public override Flowable apply(Sexp exp)
		{
			// Compares by reference, so only the Globals.FALSE instance selects label2.
			if (exp == Globals.FALSE)
			{
				return ca.ifmethod(label2, env, globals);
			}
			else if (exp.symbolicP())
			{
                String kablokExceptionNumber = "3180";
                Object[] kablokParams = new Object[] { exp};
                // The offending expression goes in the parameter array so the exception can report
                // it.
                throw new SpecialFormException(kablokExceptionNumber,
                        kablokParams, true);
			}
			else
			{
				return ca.ifmethod(label1, env, globals);
			}
		}
		
	}
}
