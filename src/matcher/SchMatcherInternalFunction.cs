/*
 * Function that, when applied to an argument list, gets a frame from MatchSchArgs.skipArguments
 * over the parameter matchers and that list. It then adds to the frame a binding of the schemator
 * name to a new Schemator, which captures the parameters, the body expression, the argument list
 * and the stored environment. The argument must be a Compound, or the casts fail.
 */
using System;
using Zenletia.Kablok.Runtime.evaluator.environments;
using Zenletia.Kablok.Runtime.evaluator.streams;
using Zenletia.Kablok.Runtime.parser.sexpressions;
using Zenletia.Kablok.Runtime.parser.sexpressions.atoms;
using Zenletia.Kablok.Runtime.exceptions;
using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;
using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;
namespace Zenletia.Kablok.Runtime.matcher
{
	
	public class SchMatcherInternalFunction : InternalFunction
	{
		private SymbolAtom schematorName;
		private SchMatcherFuncList parameters;
		private Sexp expression;
		private Environment env;
		public SchMatcherInternalFunction(SymbolAtom schematorName, SchMatcherFuncList parameters, Sexp expression, Environment env) : base()
		{
			this.schematorName = schematorName;
			this.parameters = parameters;
			this.expression = expression;
			this.env = env;
		}
		public override Flowable apply(Sexp aSexp)
		{
			Frame f = MatchSchArgs.skipArguments(parameters, (Compound) aSexp);
			return f.addBinding(new Binding(schematorName, new Schemator(parameters, expression, (Compound) aSexp, env)));
		}
	}
	
}
