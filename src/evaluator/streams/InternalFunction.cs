/*
 * Base class for function objects that s-expressions and streams pass to map, flatmap and cross.
 * Each subclass overrides whichever one- or two-argument apply it supports; calling an apply that
 * was not overridden throws FatalErrorException.
 */
namespace Zenletia.Kablok.Runtime.evaluator.streams {
    using Zenletia.Kablok.Runtime.evaluator.environments;
    using Zenletia.Kablok.Runtime.exceptions;
    using Zenletia.Kablok.Runtime.parser.sexpressions;
    using System;
    using Environment = Zenletia.Kablok.Runtime.evaluator.environments.Environment;

    [Serializable]
    public abstract class InternalFunction {
        public static Environment addjoinresult = null;

        protected InternalFunction() {
        }

        public virtual Flowable apply(Sexp aSexp) {
            throw new FatalErrorException("The apply method of an InternalFunction must be overriden");
        }

        public virtual Flowable apply(Sexp aSexp, Sexp bSexp) {
            throw new FatalErrorException("The apply method of an InternalFunction with two arguments must be overriden");
        }
    }
}
