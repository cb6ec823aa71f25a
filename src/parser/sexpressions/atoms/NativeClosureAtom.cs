/*
 * NativeClosureAtom is the abstract base for closures implemented in native code. It prints as a
 * fixed placeholder and compares only by reference identity. Subclasses must implement
 * `checkParameters` and override `apply`, since the inherited `apply` just throws.
 */
namespace Zenletia.Kablok.Runtime.parser.sexpressions.atoms
{
    using System;

    using evaluator.environments;
    using Zenletia.Kablok.Runtime.exceptions;
    using compounds;
    using evaluator;
    using evaluator.streams;

    [Serializable]
    public abstract class NativeClosureAtom : Atom
    {
        public NativeClosureAtom()
        {
        }
        public override void printObject(System.IO.TextWriter port)
        {
            port.Write("[native closure]");
        }
        public override System.String ToString()
        {
            return "[native closure]";
        }
        //Children are responsible for overriding this method
        public override Flowable apply(Compound args, Flowable exp, Globals globals)
        {
            // Throwing a fatal error here makes a subclass that forgot to override `apply` fail
            // loudly instead of silently doing nothing.
            throw new FatalErrorException("NativeClosureAtom children should override apply(Compound, Flowable, Globals)");
        }

        public abstract void checkParameters(Compound comp);

        public override Atom typeOf()
        {
            return SS_NATIVE_CLOSURE;
        }
        public override bool eq(Sexp eqto)
        {
            return this == eqto;
        }
        /// <summary>
        /// Native closures have no structure to compare, so all three equality levels reduce to
        /// reference identity.
        /// </summary>
        public override bool equal(Sexp eqto)
        {
            return this.eq(eqto);
        }
        public override bool equalp(Sexp eqto)
        {
            return this == eqto;
        }
    }
}
